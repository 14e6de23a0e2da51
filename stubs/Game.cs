// Stand-in for Lethal League Blaze's own assembly (its obfuscated names kept): the teams, the
// team-colour lookups, sprite loading and the gameplay entities that ColorSwap patches.
// The game's art is missing: a sprite is a small blank placeholder filled with its team's colour.
// Patched methods are not inlined, so that callers compiled before patching go through the patch.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

// Team
public enum BGHNEHPFHGC { RED, BLUE, YELLOW, GREEN, NONE }

// Pixel size or offset of a sprite frame
public struct JKMAAHELEMF { }

public enum Layer { }

public static class JPLELOFJOOH
{
    private static readonly Color[] teamColors =
    {
        new Color(1f, 63 / 255f, 25 / 255f), new Color(12 / 255f, 136 / 255f, 1f),
        new Color(1f, 1f, 61 / 255f), new Color(90 / 255f, 244 / 255f, 90 / 255f), new Color(1f, 1f, 1f)
    };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Color FJOIEBBLMMI(BGHNEHPFHGC HEOKEMBMDIJ) { return teamColors[(int)HEOKEMBMDIJ]; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Color FCAAOAPLCMI(BGHNEHPFHGC HEOKEMBMDIJ) { return teamColors[(int)HEOKEMBMDIJ]; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Color EGJAKCLDCGB(BGHNEHPFHGC HEOKEMBMDIJ) { return teamColors[(int)HEOKEMBMDIJ]; }

    // Loads a team's version of a sprite.
    public static Texture2D DJILOODDJDC(string name, BGHNEHPFHGC team, bool flip)
    {
        var texture = new Texture2D(4, 4);
        var pixels = texture.GetPixels();
        System.Array.Fill(pixels, teamColors[(int)team]);
        texture.SetPixels(pixels);
        return texture;
    }

    // Loads a sprite by its full name: aura_N is team N's, other names' _N is player N's, _0 no team's.
    public static Texture2D DJILOODDJDC(string name, bool flip)
    {
        int n = name[name.Length - 1] - '0';
        if (!name.StartsWith("aura_")) n = n == 0 ? (int)BGHNEHPFHGC.NONE : n - 1;
        return DJILOODDJDC(name, (BGHNEHPFHGC)n, flip);
    }
}

namespace GameplayEntities
{
    public class VisualData
    {
        public Renderer mainRenderer = new Renderer();
    }

    public class VisualEntity
    {
        private readonly Dictionary<string, VisualData> visuals = new Dictionary<string, VisualData>();

        public VisualData GetVisual(string name)
        {
            if (!visuals.ContainsKey(name)) visuals[name] = new VisualData();
            return visuals[name];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Texture2D SetVisualSprite(string visualName, string spriteName, bool withShadow, bool withOutline, JKMAAHELEMF frameSizePixels, JKMAAHELEMF offsetPixels, float ZPosOffset, bool shadowMovesY, float shadowZOffset, Layer pLayer, Color32 tint)
        {
            Texture2D texture = JPLELOFJOOH.DJILOODDJDC(spriteName, false);
            SetVisualSprite(visualName, texture, withShadow, withOutline, frameSizePixels, offsetPixels, ZPosOffset, shadowMovesY, shadowZOffset, pLayer, tint);
            return texture;
        }

        public void SetVisualSprite(string visualName, Texture2D texture, bool withShadow, bool withOutline, JKMAAHELEMF frameSizePixels, JKMAAHELEMF offsetPixels, float ZPosOffset, bool shadowMovesY, float shadowZOffset, Layer pLayer, Color32 tint)
        {
            GetVisual(visualName).mainRenderer.material.mainTexture = texture;
        }
    }

    public class AbilityState
    {
        public bool blinkColorOutline;
    }

    public class PlayerData
    {
        public BGHNEHPFHGC team;
    }

    public class PlayerEntity : VisualEntity
    {
        public PlayerData playerData = new PlayerData();
        public AbilityState abilityState = new AbilityState();
        public bool colorOutlines;
        public Color colorOutlinesColor;
        private bool blinkOn;

        public AbilityState GetCurrentAbilityState() { return abilityState; }

        public void SetColorOutlines(bool on) { colorOutlines = on; }

        public void SetColorOutlinesColor(BGHNEHPFHGC team) { colorOutlinesColor = JPLELOFJOOH.FJOIEBBLMMI(team); }

        // While the ability state blinks (hitlag), the outline flickers between white and the team colour.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateState()
        {
            if (!abilityState.blinkColorOutline) return;
            blinkOn = !blinkOn;
            SetColorOutlinesColor(blinkOn ? BGHNEHPFHGC.NONE : playerData.team);
        }
    }

    public class BouncableEntity : VisualEntity
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetToTeam(BGHNEHPFHGC team)
        {
            GetVisual("glowVisual").mainRenderer.material.mainTexture = JPLELOFJOOH.DJILOODDJDC("serveGlowEffect", team, false);
        }
    }
}
