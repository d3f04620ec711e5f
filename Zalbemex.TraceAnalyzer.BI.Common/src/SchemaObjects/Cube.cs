/*
 * Cube and Dimension are serializable named schema objects, each built from a display name and an
 * ID.
 */
using System;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
	[Serializable]
	public class Cube : NamedObject
	{
		public Cube(string name, string id)
			: base(name, id)
		{
		}
	}

	[Serializable]
	public class Dimension : NamedObject
	{
		public Dimension(string name, string id)
			: base(name, id)
		{
		}
	}
}
