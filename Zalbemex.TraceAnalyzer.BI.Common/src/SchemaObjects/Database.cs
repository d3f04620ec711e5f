/*
 * A named database holding lists of its cubes and dimensions, created empty and returned directly
 * so callers fill them in place.
 */
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
	public class Database : NamedObject
	{
		List<Cube> _cubes = new List<Cube>();

		List<Dimension> _dimensions = new List<Dimension>();

		public Database(string name, string id)
			: base(name, id)
		{

		}

        public List<Cube> Cubes
        {
            get { return _cubes; }
        }

        public List<Dimension> Dimensions
        {
            get { return _dimensions; }
        }
	}
}
