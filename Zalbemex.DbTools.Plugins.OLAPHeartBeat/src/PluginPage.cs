namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat
{
	/// <summary>
	/// The plugin's pages: its status before a connection, its charts after.
	/// </summary>
	internal enum PluginPage
	{
		Status,
		Chart,
	}
}
