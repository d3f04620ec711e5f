/*
 * Declares a sealed class with no members, so it holds no state.
 */
namespace EvvaVo.DbTools.Plugin.Framework
{
    public sealed class IntrusionBag
    {
    }
}
