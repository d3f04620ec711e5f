/*
 * Enumerates three kinds of discoverable object: cubes, dimensions and server properties.
 */
namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
  public enum DiscoverObjectType
  {
    Cube,
    Dimension,
    ServerProperties
  }
}
