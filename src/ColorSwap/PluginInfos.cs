/*
 * Constants naming the plugin, used by the BepInPlugin attribute and the Harmony instance ID.
 */
namespace ColorSwap
{
    internal static class PluginInfos
    {
        public const string PLUGIN_ID = "com.gitlab.alletro.llb-colorswap";
        public const string PLUGIN_NAME = "ColorSwap";
        public const string PLUGIN_VERSION = "1.0.3";
    }
}
