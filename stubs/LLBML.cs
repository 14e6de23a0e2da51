// Stand-in for LLBML, the Lethal League Blaze modding library, and for ModMenu, to which it
// registers plugins: the mod menu's list of plugins and the game state events.
using System;
using System.Collections.Generic;
using BepInEx;

namespace LLBML.Utils
{
    public static class ModDependenciesUtils
    {
        // The plugins that show in the mod menu.
        public static readonly List<PluginInfo> modMenuPlugins = new List<PluginInfo>();

        public static void RegisterToModMenu(PluginInfo pluginInfo, List<string> text)
        {
            modMenuPlugins.Add(pluginInfo);
        }
    }
}

namespace LLBML.GameEvents
{
    public class OnStateChangeArgs : EventArgs { }

    public static class GameStateEvents
    {
        public static event EventHandler<OnStateChangeArgs> OnStateChange;

        // Raised by the game when its state changes, such as when a match starts.
        public static void RaiseStateChange()
        {
            OnStateChange?.Invoke(null, new OnStateChangeArgs());
        }
    }
}
