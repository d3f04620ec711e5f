// Stand-in for DevExpress' XtraForm and RibbonControl, which no registry serves: a plain Form
// and a plain Control, nothing more.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    public class RibbonControl : Control
    {
    }
}
