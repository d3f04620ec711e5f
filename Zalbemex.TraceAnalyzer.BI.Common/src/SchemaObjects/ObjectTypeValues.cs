/*
 * Numeric object-type codes for cube, dimension, attribute, hierarchy, measure group and
 * partition, exposed as static readonly ints.
 */
using System;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
	public class ObjectTypeValues
	{
		public static readonly int Cube = 100010;
		public static readonly int Dimension = 100006;
		public static readonly int Attribute = 100007;
		public static readonly int Hierarchy = 100008;
		public static readonly int MeasureGroup = 100016;
		public static readonly int Partition = 100021;
	}
}
