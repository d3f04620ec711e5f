// Stand-in for SQL Server: the in-memory catalog (databases, their tables and rows) that the
// statements the suite sends work on.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    class Column
    {
        public string Name;
        /// <summary>Lower-case type name: int, bigint, bit, float, datetime, nvarchar, varchar,
        /// ntext, text, varbinary, binary, image, uniqueidentifier.</summary>
        public string Type;
        /// <summary>Declared length; -1 for max (and the text and image types).</summary>
        public int Length;
        public bool Identity;
    }

    class Table
    {
        public string Owner;
        public string Name;
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();

        public int IndexOf(string column)
        {
            return Columns.FindIndex(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase));
        }
    }

    class Database
    {
        public int Id;
        public string Name;
        public bool BrokerEnabled;
        public Dictionary<string, Table> Tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
    }

    static class Catalog
    {
        public static readonly object Lock = new object();
        static readonly Dictionary<string, Database> Databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        static readonly List<Database> Ordered = new List<Database>();

        public static Database Find(string name)
        {
            Database db;
            return name != null && Databases.TryGetValue(name, out db) ? db : null;
        }

        public static IEnumerable<Database> All
        {
            get { return Ordered; }
        }

        public static Database Create(string name)
        {
            Database db = new Database { Id = Ordered.Count + 1, Name = name };
            Databases.Add(name, db);
            Ordered.Add(db);
            return db;
        }
    }
}
