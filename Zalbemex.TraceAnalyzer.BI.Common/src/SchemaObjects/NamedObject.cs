using System;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
	[Serializable]
	public class NamedObject
	{
		private string _name = string.Empty;
		private string _id = string.Empty;

		public NamedObject(string name, string id)
		{
			_name = name;
			_id = id;
		}

        /// <summary>
        /// Gets value of name
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets value of id
        /// </summary>
        public string ID
        {
            get { return _id; }
        }
	}
}
