/*
 * Directs HeartBeatSettings to its own registry subkey by appending the SubKey name to a shared
 * OLAP base path, adding no separator between them.
 */
using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.AppSettings
{
    public class HeartBeatSettingsProvider : DbTools.Common.AppSettings.DbToolsRegistrySettingsProvider
    {
        public override string SubKey() { return "OLAPHeartBeat"; }
        protected override string GetSubKeyPath() { return CommonConst.strOLAPDefaultRegPath + SubKey(); }
        #region Constructors
        public HeartBeatSettingsProvider(): base() { }
        #endregion
    }
}
