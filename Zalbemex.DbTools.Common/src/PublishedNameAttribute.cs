using System;

namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// The name under which a setting is shown to the user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PublishedNameAttribute : Attribute
    {
        private string _name;

        public PublishedNameAttribute(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
