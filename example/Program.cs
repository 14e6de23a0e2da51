// The host's part for ColorSwap: BepInEx loads the plugin, the mod menu applies the user's settings
// (Key=Value arguments), a match starts, and the game plays each team once.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using ColorSwap;
using GameplayEntities;
using LLBML.GameEvents;
using UnityEngine;

class Program
{
    /// <summary>
    /// Scales each 0–1 channel to a rounded 0–255 integer, so the game's 63/255 prints as 63.
    /// </summary>
    static string Rgb(Color c)
    {
        return (int)Math.Round(c.r * 255) + "," + (int)Math.Round(c.g * 255) + "," + (int)Math.Round(c.b * 255);
    }

    /// <summary>
    /// Reads only the first pixel. The cast throws for a texture that is not a Texture2D.
    /// </summary>
    static string Pixel(Texture texture)
    {
        return Rgb(((Texture2D)texture).GetPixels()[0]);
    }

    /// <summary>
    /// Loads by name through SetVisualSprite, so a patch on it decides which texture is returned.
    /// </summary>
    static Texture Sprite(string spriteName)
    {
        return new VisualEntity().SetVisualSprite("visual", spriteName, false, false, default, default, 0f, false, 0f, default, default);
    }

    /// <summary>
    /// A fresh player gets exactly one UpdateState, so the output shows the outline after one
    /// update.
    /// </summary>
    static string Outline(BGHNEHPFHGC team, bool blinking)
    {
        var player = new PlayerEntity();
        player.playerData.team = team;
        player.abilityState.blinkColorOutline = blinking;
        player.UpdateState();
        return (player.colorOutlines ? "on " : "off ") + Rgb(player.colorOutlinesColor);
    }

    static void Main(string[] args)
    {
        Plugin plugin = Chainloader.LoadPlugin<Plugin>();
        foreach (string arg in args)
        {
            // Splitting at the first '=' keeps further '=' signs in the value. An argument without
            // '=' yields one part and is skipped.
            string[] pair = arg.Split('=', 2);
            // Keys are matched without their section, and the first entry found wins.
            var entry = plugin.Config.Values.FirstOrDefault(e => e.Definition.Key == pair[0]);
            if (entry == null || pair.Length < 2) Console.WriteLine("Unknown setting " + arg + ", skipped");
            else entry.SetSerializedValue(pair[1]);
        }
        // Settings take effect at a state change, so this comes after all arguments are set.
        GameStateEvents.RaiseStateChange();

        for (int i = 0; i < 4; i++)
        {
            var team = (BGHNEHPFHGC)i;
            var ball = new BouncableEntity();
            ball.SetToTeam(team);
            // smashBlast sprites are numbered from 1, while aura sprites use the team index
            // itself.
            Console.WriteLine("team " + i + ": colours " + Rgb(JPLELOFJOOH.FJOIEBBLMMI(team)) + " " + Rgb(JPLELOFJOOH.FCAAOAPLCMI(team)) + " " + Rgb(JPLELOFJOOH.EGJAKCLDCGB(team))
                + " | smashBlast_" + (i + 1) + " " + Pixel(Sprite("smashBlast_" + (i + 1))) + " | aura_" + i + " " + Pixel(Sprite("aura_" + i))
                + " | glow " + Pixel(ball.GetVisual("glowVisual").mainRenderer.material.mainTexture)
                + " | outline steady " + Outline(team, false) + ", blinking " + Outline(team, true));
        }
    }
}
