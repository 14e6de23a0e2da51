/*
 * Binds configuration and turns four per-team RGB settings into Colors. It also builds four sets
 * of recolored effect textures, which the Harmony patches read through the static instance. Awake
 * binds the settings and installs the patches. Start registers with the mod menu, subscribes to
 * setting and game-state events and does the first build, colors before sprites because recoloring
 * uses them. A setting change only raises a flag, and the next game-state change rebuilds both.
 * Sprites copies game textures into readable ones and tints them in Multiply or Screen mode.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using LLBML;
using LLBML.GameEvents;
using LLBML.Utils;
using System;
using UnityEngine;

namespace ColorSwap
{
    [BepInDependency("fr.glomzubuk.plugins.llb.llbml", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("no.mrgentle.plugins.llb.modmenu", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(PluginInfos.PLUGIN_ID, PluginInfos.PLUGIN_NAME, PluginInfos.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Toggles are read through .Value on every patched call. The RGB entries, spriteDarkness,
        /// spriteMultiply and spriteColoring only take effect at the next rebuild.
        /// </summary>
        public ConfigEntry<bool> alwaysOutlines;
        public ConfigEntry<bool> noFlicker;
        public ConfigEntry<bool> replaceSprites;
        public ConfigEntry<bool> spriteMultiply;
        public ConfigEntry<int> spriteDarkness;
        public ConfigEntry<string> spriteColoring;

        public ConfigEntry<bool> p1Enabled;
        public ConfigEntry<int> p1R;
        public ConfigEntry<int> p1G;
        public ConfigEntry<int> p1B;

        public ConfigEntry<bool> p2Enabled;
        public ConfigEntry<int> p2R;
        public ConfigEntry<int> p2G;
        public ConfigEntry<int> p2B;

        public ConfigEntry<bool> p3Enabled;
        public ConfigEntry<int> p3R;
        public ConfigEntry<int> p3G;
        public ConfigEntry<int> p3B;

        public ConfigEntry<bool> p4Enabled;
        public ConfigEntry<int> p4R;
        public ConfigEntry<int> p4G;
        public ConfigEntry<int> p4B;

        /// <summary>
        /// Set by SettingChanged and cleared by StateChanged once colors and sprites have been
        /// rebuilt.
        /// </summary>
        private bool hasChanges = false;

        /// <summary>
        /// Set in Awake. The patches and Sprites reach settings, colors and textures only through
        /// this static reference.
        /// </summary>
        public static Plugin instance;

        /// <summary>
        /// Team colors with components in 0..1. They are numbered 1 to 4 here, but the color and
        /// ball patches select them with team indexes 0 to 3.
        /// </summary>
        public Color p1, p2, p3, p4;
        /// <summary>
        /// Recolored texture sets, replaced wholesale by LoadSprites and null until Start has run.
        /// </summary>
        public Sprites p1Sprites, p2Sprites, p3Sprites, p4Sprites;

        private void Awake()
        {
            // Assigned before patching because every patch dereferences Plugin.instance.
            instance = this;

            InitConfig();

            var harmony = new Harmony(PluginInfos.PLUGIN_ID);
            // PatchAll installs every [HarmonyPatch] class in this assembly.
            harmony.PatchAll();

        }

        private void Start()
        {
            ModDependenciesUtils.RegisterToModMenu(base.Info, null);
            base.Config.SettingChanged += SettingChanged;

            GameStateEvents.OnStateChange += StateChanged;

            // LoadColors must run first because LoadSprites passes p1..p4 to setColors.
            LoadColors();
            LoadSprites();
        }

        private void SettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Only records that something changed, so new values appear at the next game state
            // change.
            hasChanges = true;
        }

        private void StateChanged(object sender, OnStateChangeArgs e)
        {
            // Rebuilds once per batch of pending changes; with nothing pending, a state change
            // does no work here.
            if (hasChanges)
            {
                base.Logger.LogInfo("Making changes");
                LoadColors();
                LoadSprites();
                hasChanges = false;
            }
        }

        private void LoadColors()
        {
            // Each 0..255 entry is divided by 255, so P1's defaults 255, 63, 25 give roughly (1.0,
            // 0.247, 0.098). Alpha stays at Color's default of 1.
            p1 = new Color(instance.p1R.Value/255.0f, instance.p1G.Value / 255.0f, instance.p1B.Value / 255.0f);
            p2 = new Color(instance.p2R.Value / 255.0f, instance.p2G.Value / 255.0f, instance.p2B.Value / 255.0f);
            p3 = new Color(instance.p3R.Value / 255.0f, instance.p3G.Value / 255.0f, instance.p3B.Value / 255.0f);
            p4 = new Color(instance.p4R.Value / 255.0f, instance.p4G.Value / 255.0f, instance.p4B.Value / 255.0f);
        }

        private void LoadSprites()
        {
            // Fresh Sprites objects copy the game textures again, so each recolor starts from the
            // untinted pixels rather than tinting an already tinted texture.
            p1Sprites = new Sprites();
            p2Sprites = new Sprites();
            p3Sprites = new Sprites();
            p4Sprites = new Sprites();

            p1Sprites.setColors(p1);
            p2Sprites.setColors(p2);
            p3Sprites.setColors(p3);
            p4Sprites.setColors(p4);
        }

        /// <summary>
        /// Maps a game sprite name to a recolored texture, or to null so the game uses its own.
        /// Only the final character is read as the slot. Names starting with "aura_" use 0 to 3 for
        /// P1 to P4, and every other name uses 1 to 4. Example: "aura_2" returns p3Sprites.aura
        /// when p3Enabled is on, and "smashBlast_3" returns p3Sprites.smashBlast.
        /// </summary>
        public static Texture2D GetSpriteReplacement(string spriteName)
        {
            if (spriteName.StartsWith("aura_"))
            {
                string num = spriteName[spriteName.Length - 1].ToString();
                if (num == "0" && instance.p1Enabled.Value) return instance.p1Sprites.aura;
                if (num == "1" && instance.p2Enabled.Value) return instance.p2Sprites.aura;
                if (num == "2" && instance.p3Enabled.Value) return instance.p3Sprites.aura;
                if (num == "3" && instance.p4Enabled.Value) return instance.p4Sprites.aura;
                return null;
            }

            string index = spriteName[spriteName.Length - 1].ToString();

            // A disabled slot returns null before any prefix is compared, so the game's texture is
            // kept.
            if (index == "1" && instance.p1Enabled.Value == false) return null;
            if (index == "2" && instance.p2Enabled.Value == false) return null;
            if (index == "3" && instance.p3Enabled.Value == false) return null;
            if (index == "4" && instance.p4Enabled.Value == false) return null;

            if (index == "0") return null;

            // Prefixes are compared with their trailing underscore, so "smashBlastSmall_1" does
            // not match "smashBlast_" and the order of these checks does not matter. Names with no
            // listed prefix return null.
            if (spriteName.StartsWith("serveGlowEffect_")) return GetSprites(index).serveGlowEffect;
            if (spriteName.StartsWith("smashBlast_")) return GetSprites(index).smashBlast;
            if (spriteName.StartsWith("smashBlastSmall_")) return GetSprites(index).smashBlastSmall;
            if (spriteName.StartsWith("deflectHitEffect_")) return GetSprites(index).deflectHitEffect;
            if (spriteName.StartsWith("bite_")) return GetSprites(index).bite;
            if (spriteName.StartsWith("ballAppear_")) return GetSprites(index).ballAppear;
            if (spriteName.StartsWith("getDrawIn_")) return GetSprites(index).getDrawIn;
            if (spriteName.StartsWith("hitEffect_")) return GetSprites(index).hitEffect;

            return null;
        }

        /// <summary>
        /// Returns the set for slot "1" to "4" and null for anything else. It is called only from
        /// GetSpriteReplacement with its 1-based index.
        /// </summary>
        private static Sprites GetSprites(string index)
        {
            if (index == "1") return instance.p1Sprites;
            if (index == "2") return instance.p2Sprites;
            if (index == "3") return instance.p3Sprites;
            if (index == "4") return instance.p4Sprites;
            return null;
        }

        /// <summary>
        /// Binds every setting. The "mm_header_" entries tagged "modmenu_header" or "modmenu_gap"
        /// are layout markers for the mod menu and are never read by this code.
        /// </summary>
        private void InitConfig()
        {
            base.Config.Bind("Outlines", "mm_header_Outlines", "Outlines", new ConfigDescription("", null, new object[]
            {
                "modmenu_header"
            }));
            alwaysOutlines = base.Config.Bind<bool>("Toggles", "alwaysOutlines", false, "Outlines are on all the time.");
            noFlicker = base.Config.Bind<bool>("Toggles", "noFlicker", false, "Stops outline flickering effect during hitlag.");
            base.Config.Bind("gap", "mm_header_gap", 20, new ConfigDescription("", null, new object[]
            {
                "modmenu_gap"
            }));

            base.Config.Bind("Sprite Settings", "mm_header_sprites", "Sprite Settings", new ConfigDescription("", null, new object[]
            {
                "modmenu_header"
            }));

            replaceSprites = base.Config.Bind<bool>("Toggles", "Recolor Sprites", true, "Replace sprites in-game for recoloring");
            // Both this entry and spriteColoring are checked in setColor. Multiply applies if
            // either is set, so Screen requires spriteMultiply false and spriteColoring "Screen".
            spriteMultiply = base.Config.Bind<bool>("Toggles", "Multiply (Enabled), Screen (Disabled)", false, "True for Multiply, False for Screen.");
            spriteColoring = base.Config.Bind<string>("Toggles", "Sprite Coloring", "Screen", new ConfigDescription("Screen", new AcceptableValueList<string>(new string[] { "Screen", "Multiply" })));

            // Limited to 1..10; setColor divides it by 10, giving a weight d from 0.1 to 1.0.
            spriteDarkness = base.Config.Bind<int>("Tuning", "spriteDarkness", 10, new ConfigDescription("Darkness of sprites", new AcceptableValueRange<int>(1, 10), new object[0]));

            base.Config.Bind("gap", "mm_header_gap", 20, new ConfigDescription("", null, new object[]
            {
                "modmenu_gap"
            }));

            base.Config.Bind("P1Color", "mm_header_P1", "P1 Color", new ConfigDescription("", null, new object[]
            {
                "modmenu_header"
            }));
            // The four pN groups differ only in their defaults. Each channel is limited to 0..255
            // to match the divide by 255 in LoadColors.
            p1Enabled = base.Config.Bind<bool>("Toggles", "p1Enabled", false, "Enables custom P1 color");
            p1R = base.Config.Bind<int>("Tuning", "p1R", 255, new ConfigDescription("P1 Red Value", new AcceptableValueRange<int>(0, 255), new object[0]));
            p1G = base.Config.Bind<int>("Tuning", "p1G", 63, new ConfigDescription("P1 Green Value", new AcceptableValueRange<int>(0, 255), new object[0]));
            p1B = base.Config.Bind<int>("Tuning", "p1B", 25, new ConfigDescription("P1 Blue Value", new AcceptableValueRange<int>(0, 255), new object[0]));

            base.Config.Bind("P2Color", "mm_header_P2", "P2 Color", new ConfigDescription("", null, new object[]
            {
                "modmenu_header"
            }));
            p2Enabled = base.Config.Bind<bool>("Toggles", "p2Enabled", false, "Enables custom p2 color");
            p2R = base.Config.Bind<int>("Tuning", "p2R", 12, new ConfigDescription("P2 Red Value", new AcceptableValueRange<int>(0, 255), new object[0]));
            p2G = base.Config.Bind<int>("Tuning", "p2G", 136, new ConfigDescription("P2 Green Value", new AcceptableValueRange<int>(0, 255), new object[0]));
            p2B = base.Config.Bind<int>("Tuning", "p2B", 255, new ConfigDescription("P2 Blue Value", new AcceptableValueRange<int>(0, 255), new object[0]));

            base.Config.Bind("P3Color", "mm_header_P3", "P3 Color", new ConfigDescription("", null, new object[]
            {
                "modmenu_header"
            }));
            p3Enabled = base.Config.Bind<bool>("Toggles", "p3Enabled", false, "Enables custom p3 color");
            p3R = base.Config.Bind<int>("Tuning", "p3R", 255, new ConfigDescription("P3 Red Value", new AcceptableValueRange<int>(0, 255), new object[0]));
            p3G = base.Config.Bind<int>("Tuning", "p3G", 255, new ConfigDescription("P3 Green Value", new AcceptableValueRange<int>(0, 255), new object[0]));
            p3B = base.Config.Bind<int>("Tuning", "p3B", 61, new ConfigDescription("P3 Blue Value", new AcceptableValueRange<int>(0, 255), new object[0]));

            base.Config.Bind("P4Color", "mm_header_P4", "P4 Color", new ConfigDescription("", null, new object[]
            {
                "modmenu_header"
            }));
            p4Enabled = base.Config.Bind<bool>("Toggles", "p4Enabled", false, "Enables custom p4 color");
            p4R = base.Config.Bind<int>("Tuning", "p4R", 90, new ConfigDescription("P4 Red Value", new AcceptableValueRange<int>(0, 255), new object[0]));
            p4G = base.Config.Bind<int>("Tuning", "p4G", 244, new ConfigDescription("P4 Green Value", new AcceptableValueRange<int>(0, 255), new object[0]));
            p4B = base.Config.Bind<int>("Tuning", "p4B", 90, new ConfigDescription("P4 Blue Value", new AcceptableValueRange<int>(0, 255), new object[0]));
        }
    }

    /// <summary>
    /// One team's set of effect textures. Each field is its own copy of a game texture, and
    /// setColors recolors those copies in place.
    /// </summary>
    public class Sprites
    {
        public Texture2D serveGlowEffect;
        public Texture2D smashBlast;
        public Texture2D smashBlastSmall;
        public Texture2D deflectHitEffect;
        public Texture2D bite;
        public Texture2D ballAppear;
        public Texture2D getDrawIn;
        public Texture2D hitEffect;
        public Texture2D serveIndicator;
        public Texture2D aura;

        /// <summary>
        /// setCopy gives each field a new texture holding the pixels returned by
        /// JPLELOFJOOH.DJILOODDJDC, so recoloring never alters the texture that call returned. aura
        /// uses a different overload with the name "aura_0".
        /// </summary>
        public Sprites()
        {
            setCopy(ref serveGlowEffect, JPLELOFJOOH.DJILOODDJDC("serveGlowEffect", default(BGHNEHPFHGC), false));
            setCopy(ref smashBlast, JPLELOFJOOH.DJILOODDJDC("smashBlast", default(BGHNEHPFHGC), false));
            setCopy(ref smashBlastSmall, JPLELOFJOOH.DJILOODDJDC("smashBlastSmall", default(BGHNEHPFHGC), false));
            setCopy(ref deflectHitEffect, JPLELOFJOOH.DJILOODDJDC("deflectHitEffect", default(BGHNEHPFHGC), false));
            setCopy(ref bite, JPLELOFJOOH.DJILOODDJDC("bite", default(BGHNEHPFHGC), false));
            setCopy(ref ballAppear, JPLELOFJOOH.DJILOODDJDC("ballAppear", default(BGHNEHPFHGC), false));
            setCopy(ref getDrawIn, JPLELOFJOOH.DJILOODDJDC("getDrawIn", default(BGHNEHPFHGC), false));
            setCopy(ref hitEffect, JPLELOFJOOH.DJILOODDJDC("hitEffect", default(BGHNEHPFHGC), false));
            setCopy(ref serveIndicator, JPLELOFJOOH.DJILOODDJDC("serveIndicator", default(BGHNEHPFHGC), false));
            setCopy(ref aura, JPLELOFJOOH.DJILOODDJDC("aura_0", false));
        }

        /// <summary>
        /// Renders source into a temporary float RenderTexture and reads it back, which gives a
        /// texture GetPixels can read whatever the source's readability. Restoring the previous
        /// active RenderTexture and releasing the temporary leave later rendering and the temporary
        /// pool unaffected. dst is passed by ref so the caller's field receives the new texture.
        /// </summary>
        private void setCopy(ref Texture2D dst, Texture2D source)
        {
            RenderTexture temp = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
            Graphics.Blit(source, temp);
            RenderTexture previous = RenderTexture.active;
            // ReadPixels reads from RenderTexture.active, so temp has to be active before the
            // copy. Apply then uploads the read pixels.
            RenderTexture.active = temp;
            dst = new Texture2D(source.width, source.height);
            dst.ReadPixels(new Rect(0, 0, temp.width, temp.height), 0, 0);
            dst.Apply();
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(temp);
        }

        /// <summary>
        /// Replaces every pixel with the team color scaled or screened by a brightness value,
        /// keeping the original alpha.
        /// </summary>
        private void setColor(ref Texture2D tex, Color color)
        {
            Color[] colors = tex.GetPixels();
            for (int i = 0; i < colors.Length; i++)
            {
                float d = Plugin.instance.spriteDarkness.Value / 10.0f;
                // Red is weighted by 1 - d, and green and blue by d/2 each. With d = 1 (the
                // default 10) brightness is 0.5g + 0.5b and red is ignored; with d = 0.1 it is
                // 0.9r + 0.05g + 0.05b.
                float brightness = ((1-d) * colors[i].r + d/2 * colors[i].g + d/2 * colors[i].b);
                // Multiply darkens the color by brightness, while Screen lightens it toward white.
                // With color (1, 0.247, 0.098) and brightness 0.5, Multiply gives (0.5, 0.124,
                // 0.049) and Screen gives (1, 0.624, 0.549). A brightness of 0 gives black in
                // Multiply and the plain color in Screen.
                if (Plugin.instance.spriteMultiply.Value || Plugin.instance.spriteColoring.Value == "Multiply")
                {
                    colors[i] = new Color(color.r*brightness, color.g*brightness, color.b*brightness, colors[i].a);
                }
                else // Screen
                {
                    colors[i] = new Color(1 - (1-color.r)*(1 - brightness), 1 - (1-color.g) * (1 - brightness), 1 - (1-color.b) * (1 - brightness), colors[i].a);
                }
            }
            // SetPixels changes only the CPU copy; Apply uploads it so rendering shows the tint.
            tex.SetPixels(colors);
            tex.Apply();
        }

        /// <summary>
        /// Called once per Sprites from LoadSprites. It tints nine of the copied textures with one
        /// team color, and serveIndicator keeps its copied pixels.
        /// </summary>
        public void setColors(Color color)
        {
            setColor(ref serveGlowEffect, color);
            setColor(ref smashBlast, color);
            setColor(ref smashBlastSmall, color);
            setColor(ref deflectHitEffect, color);
            setColor(ref bite, color);
            setColor(ref ballAppear, color);
            setColor(ref getDrawIn, color);
            setColor(ref hitEffect, color);
            setColor(ref aura, color);
        }

    }
}
