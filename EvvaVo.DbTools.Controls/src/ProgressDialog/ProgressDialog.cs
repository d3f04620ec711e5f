/*
 * A class with only an empty parameterless constructor and no state.
 */
namespace EvvaVo.DbTools.Controls.ProgressDialog
{
    public class ProgressDialog
    {
        public ProgressDialog()
        {
        }
    }
}
