using System.Data;

namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// A sortable view over a table; grids bound to it reach the table through Table.
    /// </summary>
    public class CustomSortDataView : DataView
    {
        public CustomSortDataView(DataTable table) : base(table)
        {
        }
    }
}
