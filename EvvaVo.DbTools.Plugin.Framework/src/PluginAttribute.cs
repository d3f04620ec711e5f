/*
 * Defines an assembly-level attribute carrying a plugin's name, type and version, each set once by
 * the constructor and exposed read-only.
 */
using System;

namespace EvvaVo.DbTools.Plugin.Framework
{
    [Serializable]
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class PluginAttribute : Attribute
    {
        /// <summary>
        /// The empty-string defaults never survive, because the constructor always overwrites every
        /// field.
        /// </summary>
        string name = string.Empty;
        PluginTypes type;
        string version = string.Empty;

        public PluginAttribute(string name, PluginTypes type, string version)
        {
            this.name = name;
            this.type = type;
            this.version = version;
        }

        public string Name
        {
            get { return name; }
        }

        public PluginTypes Type
        {
            get { return type; }
        }

        public string Version
        {
            get { return version; }
        }
    }
}
