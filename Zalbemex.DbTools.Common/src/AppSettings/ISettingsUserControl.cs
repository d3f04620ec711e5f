namespace Zalbemex.DbTools.Common.AppSettings
{
    /// <summary>
    /// A control that edits a plugin's settings.
    /// </summary>
    public interface ISettingsUserControl
    {
    }
}
