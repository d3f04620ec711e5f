/*
 * Declares a page contract with show and hide notification methods.
 */
using System.Windows.Forms;

namespace EvvaVo.DbTools.Plugin.Framework
{
    public interface IPluginPage
    {
        void OnShow();

        void OnHide();
    }
}
