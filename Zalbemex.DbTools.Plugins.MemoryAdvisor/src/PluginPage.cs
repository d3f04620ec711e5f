/*
 * Defines four page states, numbered zero to three, visible only inside this assembly.
 */
namespace Zalbemex.DbTools.Plugins.MemoryAdvisor
{
	internal enum PluginPage
	{
		/// <summary>
		/// As value zero, this is the default for any unassigned field.
		/// </summary>
		NotConnected,
		Connected,
		Working,
		Chart,
	}
}
