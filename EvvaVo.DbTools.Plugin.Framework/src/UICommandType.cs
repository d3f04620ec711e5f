/*
 * Enumerates command kinds; Static is zero, so it is the default value.
 */
using System.Windows.Forms;

namespace EvvaVo.DbTools.Plugin.Framework
{
    public enum UICommandType
    {
        Static = 0,
        Dynamic,
    }
}
