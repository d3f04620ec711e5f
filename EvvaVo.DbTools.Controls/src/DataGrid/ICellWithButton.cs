namespace EvvaVo.DbTools.Controls.DataGrid
{
    /// <summary>
    /// The state of a group row's expand mark; None marks a row inside a group.
    /// </summary>
    public enum CellExpandMark
    {
        None,
        Expanded,
        Collapsed,
    }

    /// <summary>
    /// A cell with a button and an expand mark, as the grouping services read it.
    /// </summary>
    public interface ICellWithButton
    {
        CellExpandMark ExpandMark { get; set; }
    }
}
