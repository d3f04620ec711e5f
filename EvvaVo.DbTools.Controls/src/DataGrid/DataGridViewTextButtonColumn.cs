using System.Windows.Forms;

namespace EvvaVo.DbTools.Controls.DataGrid
{
    /// <summary>
    /// A text column whose cells carry a button (DataGridViewTextButtonCell).
    /// </summary>
    public class DataGridViewTextButtonColumn : DataGridViewTextBoxColumn
    {
        private string _buttonText = "...";
        private DockStyle _buttonDock = DockStyle.Right;
        private int _buttonWidth = 20;

        public DataGridViewTextButtonColumn()
        {
            CellTemplate = new DataGridViewTextButtonCell();
        }

        /// <summary>
        /// The text of every button whose cell sets none.
        /// </summary>
        public string ButtonText
        {
            get { return _buttonText; }
            set { _buttonText = value; }
        }

        public DockStyle ButtonDock
        {
            get { return _buttonDock; }
            set { _buttonDock = value; }
        }

        public int ButtonWidth
        {
            get { return _buttonWidth; }
            set { _buttonWidth = value; }
        }
    }
}
