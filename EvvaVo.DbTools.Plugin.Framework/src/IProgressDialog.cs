/*
 * Declares a modal progress dialog that takes message and progress updates, then closes.
 */
namespace EvvaVo.DbTools.Plugin.Framework
{
    public interface IProgressDialog
    {       
        void ShowModal(string caption);

        void CloseDialog();        

        void UpdateProgress(string message, int progress);
       
    }
}
