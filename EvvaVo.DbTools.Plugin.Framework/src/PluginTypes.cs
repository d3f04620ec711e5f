/*
 * Enumerates plugin kinds, returned by IPlugin.PluginType and stored in PluginAttribute.
 */
using System;

namespace EvvaVo.DbTools.Plugin.Framework
{
    [Flags]
    public enum PluginTypes
    {
        NoConnection,
        ServerAnalysis,
        DatabaseAnalysis,
        DataAnalysis,
        ModalWindow,
        External,
    }
}
