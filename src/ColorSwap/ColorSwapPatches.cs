/*
 * Recolors game visuals per team index through Harmony patches that read settings, colors and
 * textures from Plugin.instance. PlayerPatch adjusts player outlines after each state update.
 * Three prefixes replace the Color results of JPLELOFJOOH methods for indexes 0 to 3. SpritePatch
 * swaps textures by sprite name, and BallPatch swaps the ball's glow texture after a team change.
 * A per-team override applies only while that team's pN Enabled toggle is on, and both sprite
 * patches also require replaceSprites.
 */
using GameplayEntities;
using HarmonyLib;
using System;
using UnityEngine;

namespace ColorSwap
{
    [HarmonyPatch(typeof(PlayerEntity), "UpdateState")]
    public class PlayerPatch
    {
        /// <summary>
        /// Runs after every PlayerEntity.UpdateState. With alwaysOutlines on, outlines are switched
        /// on and set to the team color, except in ability states where blinkColorOutline is true.
        /// noFlicker is checked afterwards and sets the team color unconditionally, so with both
        /// toggles on the blink check no longer matters.
        /// </summary>
        public static void Postfix (PlayerEntity __instance)
        {
            if (Plugin.instance.alwaysOutlines.Value == true)
            {
                __instance.SetColorOutlines(true);
                if (__instance.GetCurrentAbilityState().blinkColorOutline == false)
                {
                    __instance.SetColorOutlinesColor(__instance.playerData.team);
                }
            }
            if (Plugin.instance.noFlicker.Value == true)
            {
                __instance.SetColorOutlinesColor(__instance.playerData.team);
            }
        }
    }

    [HarmonyPatch(typeof(JPLELOFJOOH), "FJOIEBBLMMI")]
    public class ColorPatch
    {
        /// <summary>
        /// Harmony prefix: returning false skips the original and hands back __result, while
        /// returning true lets the original compute the color. HEOKEMBMDIJ cast to int selects the
        /// slot, with 0 giving p1 up to 3 giving p4. Other values, or a slot whose toggle is off,
        /// fall through to the original. Example: index 1 with p2Enabled on returns
        /// Plugin.instance.p2.
        /// </summary>
        public static bool Prefix (BGHNEHPFHGC HEOKEMBMDIJ, ref Color __result)
        {
            if ((int)HEOKEMBMDIJ == 0 && Plugin.instance.p1Enabled.Value == true)
            {
                __result = Plugin.instance.p1;
                return false;
            }
            else if ((int)HEOKEMBMDIJ == 1 && Plugin.instance.p2Enabled.Value == true)
            {
                __result = Plugin.instance.p2;
                return false;
            }
            else if ((int)HEOKEMBMDIJ == 2 && Plugin.instance.p3Enabled.Value == true)
            {
                __result = Plugin.instance.p3;
                return false;
            }
            else if ((int)HEOKEMBMDIJ == 3 && Plugin.instance.p4Enabled.Value == true)
            {
                __result = Plugin.instance.p4;
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(JPLELOFJOOH), "FCAAOAPLCMI")]
    public class Color2Patch
    {
        /// <summary>
        /// Same index-to-color rule as ColorPatch, applied to FCAAOAPLCMI; the three prefixes must
        /// be changed together to stay consistent.
        /// </summary>
        public static bool Prefix(BGHNEHPFHGC HEOKEMBMDIJ, ref Color __result)
        {
            if ((int)HEOKEMBMDIJ == 0 && Plugin.instance.p1Enabled.Value == true)
            {
                __result = Plugin.instance.p1;
                return false;
            }
            else if ((int)HEOKEMBMDIJ == 1 && Plugin.instance.p2Enabled.Value == true)
            {
                __result = Plugin.instance.p2;
                return false;
            }
            else if ((int)HEOKEMBMDIJ == 2 && Plugin.instance.p3Enabled.Value == true)
            {
                __result = Plugin.instance.p3;
                return false;
            }
            else if ((int)HEOKEMBMDIJ == 3 && Plugin.instance.p4Enabled.Value == true)
            {
                __result = Plugin.instance.p4;
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(JPLELOFJOOH), "EGJAKCLDCGB")]
    public class Color3Patch
    {
        /// <summary>
        /// Same rule again for EGJAKCLDCGB; keep it in step with ColorPatch and Color2Patch.
        /// </summary>
        public static bool Prefix(BGHNEHPFHGC HEOKEMBMDIJ, ref Color __result)
        {
            if ((int)HEOKEMBMDIJ == 0 && Plugin.instance.p1Enabled.Value == true)
            {
                __result = Plugin.instance.p1;
                return false;
            }
            else if ((int)HEOKEMBMDIJ == 1 && Plugin.instance.p2Enabled.Value == true)
            {
                __result = Plugin.instance.p2;
                return false;
            }
            else if ((int)HEOKEMBMDIJ == 2 && Plugin.instance.p3Enabled.Value == true)
            {
                __result = Plugin.instance.p3;
                return false;
            }
            else if ((int)HEOKEMBMDIJ == 3 && Plugin.instance.p4Enabled.Value == true)
            {
                __result = Plugin.instance.p4;
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// The type list selects the SetVisualSprite overload that takes the sprite as a string name.
    /// The call inside the prefix passes a Texture2D, so it resolves to another overload and does
    /// not re-enter this patch.
    /// </summary>
    [HarmonyPatch(typeof(VisualEntity), "SetVisualSprite")]
    [HarmonyPatch(new Type[] { typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(JKMAAHELEMF), typeof(JKMAAHELEMF), typeof(float), typeof(bool), typeof(float), typeof(Layer), typeof(Color32)})]
    public class SpritePatch
    {
        // When spriteName has a replacement, the prefix installs it with every other argument
        // passed through unchanged, returns it as the result and skips the original. With
        // replaceSprites off or no replacement, the game loads the sprite itself.
        public static bool Prefix (VisualEntity __instance, ref Texture2D __result, string visualName, string spriteName, bool withShadow, bool withOutline, JKMAAHELEMF frameSizePixels, JKMAAHELEMF offsetPixels, float ZPosOffset, bool shadowMovesY, float shadowZOffset, Layer pLayer, Color32 tint)
        {
            if (Plugin.instance.replaceSprites.Value == false) return true;
            Texture2D replacement = Plugin.GetSpriteReplacement(spriteName);
            if (replacement != null)
            {
                __instance.SetVisualSprite(visualName, replacement, withShadow, withOutline, frameSizePixels, offsetPixels, ZPosOffset, shadowMovesY, shadowZOffset, pLayer, tint);
                __result = replacement;
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(BouncableEntity), "SetToTeam")]
    public class BallPatch
    {
        /// <summary>
        /// As a postfix, this overrides whatever texture SetToTeam put on the "glowVisual" visual.
        /// Team 0 maps to p1Sprites up to team 3 to p4Sprites, the same 0-based scheme as the color
        /// prefixes. Disabled slots and other indexes keep the game's texture.
        /// </summary>
        public static void Postfix(BouncableEntity __instance, BGHNEHPFHGC team)
        {
            if (Plugin.instance.replaceSprites.Value == false) return;
            if ((int)team == 0 && Plugin.instance.p1Enabled.Value == true)
            {
                __instance.GetVisual("glowVisual").mainRenderer.material.mainTexture = Plugin.instance.p1Sprites.serveGlowEffect;
            }
            else if ((int)team == 1 && Plugin.instance.p2Enabled.Value == true)
            {
                __instance.GetVisual("glowVisual").mainRenderer.material.mainTexture = Plugin.instance.p2Sprites.serveGlowEffect;
            }
            else if ((int)team == 2 && Plugin.instance.p3Enabled.Value == true)
            {
                __instance.GetVisual("glowVisual").mainRenderer.material.mainTexture = Plugin.instance.p3Sprites.serveGlowEffect;
            }
            else if ((int)team == 3 && Plugin.instance.p4Enabled.Value == true)
            {
                __instance.GetVisual("glowVisual").mainRenderer.material.mainTexture = Plugin.instance.p4Sprites.serveGlowEffect;
            }
        }
    }
}
