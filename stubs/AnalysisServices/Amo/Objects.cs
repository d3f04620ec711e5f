// Stand-in for the AMO client library (Microsoft.AnalysisServices): databases, cubes and
// dimensions as the server's catalog lists them.
using System.Collections.Generic;

namespace Microsoft.AnalysisServices
{
    public class Database
    {
        private CubeCollection _cubes = new CubeCollection();
        private DimensionCollection _dimensions = new DimensionCollection();

        public string ID { get; set; }
        public string Name { get; set; }

        public CubeCollection Cubes
        {
            get { return _cubes; }
        }

        public DimensionCollection Dimensions
        {
            get { return _dimensions; }
        }
    }

    public class Cube
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class Dimension
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class DatabaseCollection : List<Database>
    {
        public Database Find(string id)
        {
            return Find(d => d.ID == id);
        }
    }

    public class CubeCollection : List<Cube>
    {
        public Cube Find(string id)
        {
            return Find(c => c.ID == id);
        }
    }

    public class DimensionCollection : List<Dimension>
    {
        public Dimension Find(string id)
        {
            return Find(d => d.ID == id);
        }
    }
}
