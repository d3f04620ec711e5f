using System.Configuration;

namespace Zalbemex.DbTools.Common.AppSettings
{
    /// <summary>
    /// Base of the plugins' settings classes.
    /// </summary>
    public abstract class CustomAppSettingsBase : ApplicationSettingsBase
    {
    }
}
