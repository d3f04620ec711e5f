/*
 * Enumerates the results IPluginFactory.IsPluginInstalledWithPrivileges can return.
 */
namespace EvvaVo.DbTools.Plugin.Framework
{
    public enum PluginInstalledStatus
    {
        NotInstalled,
        Installed,
        NoPrivileges
    }
}
