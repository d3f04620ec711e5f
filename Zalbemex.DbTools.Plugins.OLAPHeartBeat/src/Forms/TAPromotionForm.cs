/*
 * A form type with no members of its own beyond Form.
 */
using System.Windows.Forms;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.Forms
{
    public class TAPromotionForm : Form
    {
    }
}
