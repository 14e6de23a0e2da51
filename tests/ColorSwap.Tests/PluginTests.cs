/*
 * Each test gets a freshly loaded plugin with default settings. It changes config values and
 * raises a game state change so the plugin applies them, then checks the patched colour lookups,
 * sprite loading, outline updates and ball glow. Dispose removes that plugin's Harmony patches, so
 * the next test's plugin patches the game's methods again from scratch. Expected colours are
 * rounded 0–255 triples, so a result can be compared as plain text.
 */
using System;
using BepInEx.Bootstrap;
using GameplayEntities;
using HarmonyLib;
using LLBML.GameEvents;
using LLBML.Utils;
using UnityEngine;
using Xunit;

// The plugin, its patches and the game's events are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ColorSwap.Tests
{
    // Each test loads the plugin as BepInEx does; its patches are removed after it.
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so this initializer loads a new plugin
        /// each time with a fresh config.
        /// </summary>
        private readonly Plugin plugin = Chainloader.LoadPlugin<Plugin>();

        public void Dispose()
        {
            // Removes only patches registered under the plugin's GUID. Without this, each test
            // would stack its patches on those of earlier tests.
            new Harmony(plugin.Info.Metadata.GUID).UnpatchAll(plugin.Info.Metadata.GUID);
        }

        private static string Rgb(Color c)
        {
            // Rounding keeps exact channel values: 63/255 prints as 63.
            return (int)Math.Round(c.r * 255) + "," + (int)Math.Round(c.g * 255) + "," + (int)Math.Round(c.b * 255);
        }

        private static string Rgb(Texture texture)
        {
            // Only the first pixel is read. The assertions therefore expect a sprite in a single
            // colour.
            return Rgb(((Texture2D)texture).GetPixels()[0]);
        }

        private static Texture2D Sprite(string spriteName, VisualEntity visual = null)
        {
            // Passing a visual lets a test see which texture the call set on it, as well as the
            // texture it returned.
            return (visual ?? new VisualEntity()).SetVisualSprite("visual", spriteName, false, false, default, default, 0f, false, 0f, default, default);
        }

        // Player 2 (team BLUE) plays in green from the next match on. Its game sprite is red (255,63,25),
        // whose brightness at the default darkness is 44/255.
        private void GreenPlayer2()
        {
            plugin.p2Enabled.Value = true;
            plugin.p2R.Value = 0;
            plugin.p2G.Value = 255;
            plugin.p2B.Value = 0;
            // Without this state change the new values are set but not yet applied.
            GameStateEvents.RaiseStateChange();
        }

        [Fact]
        public void LoadRegistersToModMenuAndRecoloursSpritesInDefaultColours()
        {
            Assert.Contains(plugin.Info, ModDependenciesUtils.modMenuPlugins);
            Assert.Equal("255,96,65", Rgb(plugin.p1Sprites.smashBlast));
            Assert.Equal("54,157,255", Rgb(plugin.p2Sprites.smashBlast));
            Assert.Equal("255,255,94", Rgb(plugin.p3Sprites.smashBlast));
            Assert.Equal("118,246,118", Rgb(plugin.p4Sprites.smashBlast));
        }

        [Fact]
        public void EnabledPlayerColourAnswersAllLookupsDisabledKeepsGames()
        {
            // Player 1's red changes, but player 1 is never enabled, so RED below still gives the
            // game's own 255,63,25.
            plugin.p1R.Value = 0;
            GreenPlayer2();
            foreach (Func<BGHNEHPFHGC, Color> lookup in new Func<BGHNEHPFHGC, Color>[] { JPLELOFJOOH.FJOIEBBLMMI, JPLELOFJOOH.FCAAOAPLCMI, JPLELOFJOOH.EGJAKCLDCGB })
            {
                Assert.Equal("0,255,0", Rgb(lookup(BGHNEHPFHGC.BLUE)));
                Assert.Equal("255,63,25", Rgb(lookup(BGHNEHPFHGC.RED)));
            }
        }

        private static PlayerEntity UpdatedPlayer(bool blinking)
        {
            var player = new PlayerEntity();
            player.playerData.team = BGHNEHPFHGC.BLUE;
            player.abilityState.blinkColorOutline = blinking;
            player.UpdateState();
            return player;
        }

        [Fact]
        public void AlwaysOutlinesInTeamColourAndNoFlickerHoldsItWhileBlinking()
        {
            GreenPlayer2();
            Assert.False(UpdatedPlayer(false).colorOutlines);
            plugin.alwaysOutlines.Value = true;
            Assert.True(UpdatedPlayer(false).colorOutlines);
            // The outline is forced on and takes player 2's green, even though no blink is
            // running.
            Assert.Equal("0,255,0", Rgb(UpdatedPlayer(false).colorOutlinesColor));
            // While blinking, the single update on a fresh player lands on the white phase of the
            // flicker.
            Assert.Equal("255,255,255", Rgb(UpdatedPlayer(true).colorOutlinesColor));
            plugin.noFlicker.Value = true;
            Assert.Equal("0,255,0", Rgb(UpdatedPlayer(true).colorOutlinesColor));
        }

        [Fact]
        public void EnabledPlayersEffectSpriteIsSetAsItsScreenedCopy()
        {
            GreenPlayer2();
            var visual = new VisualEntity();
            Texture2D sprite = Sprite("smashBlast_2", visual);
            Assert.Same(plugin.p2Sprites.smashBlast, sprite);
            Assert.Same(sprite, visual.GetVisual("visual").mainRenderer.material.mainTexture);
            // Screening the 44-brightness sprite with 0,255,0 gives 44 where green is 0, since
            // 1-(1-44/255)(1-0) is 44/255. It gives 255 where green is full.
            Assert.Equal("44,255,44", Rgb(sprite));
        }

        [Fact]
        public void GameKeepsItsOwnSpriteOutsideTheRules()
        {
            GreenPlayer2();
            Assert.Equal("255,255,61", Rgb(Sprite("smashBlast_3")));
            // The _0 sprite belongs to no team, so it stays white.
            Assert.Equal("255,255,255", Rgb(Sprite("smashBlast_0")));
            // Only certain sprite names are replaced. serveIndicator keeps the game's blue even
            // for the enabled player.
            Assert.Equal("12,136,255", Rgb(Sprite("serveIndicator_2")));
            plugin.replaceSprites.Value = false;
            // Turning replacement off takes effect here without another state change.
            Assert.Equal("12,136,255", Rgb(Sprite("smashBlast_2")));
        }

        [Fact]
        public void MultiplyToggleAndDarknessChangeTheRecolour()
        {
            GreenPlayer2();
            plugin.spriteMultiply.Value = true;
            GameStateEvents.RaiseStateChange();
            // Multiplying instead scales each channel by green: 44×0 = 0 and 44×255/255 = 44.
            Assert.Equal("0,44,0", Rgb(Sprite("smashBlast_2")));
            plugin.spriteMultiply.Value = false;
            plugin.spriteDarkness.Value = 5;
            GameStateEvents.RaiseStateChange();
            // With darkness raised to 5, the screened channels where green is 0 rise to 150.
            Assert.Equal("150,255,150", Rgb(Sprite("smashBlast_2")));
        }

        [Fact]
        public void SpriteColoringMultiplyMultipliesTheRecolour()
        {
            GreenPlayer2();
            plugin.spriteColoring.Value = "Multiply";
            GameStateEvents.RaiseStateChange();
            Assert.Equal("0,44,0", Rgb(Sprite("smashBlast_2")));
        }

        [Fact]
        public void AuraIsRecolouredInItsPlayersColourOnlyWhenEnabled()
        {
            GreenPlayer2();
            // aura_1 is team BLUE's aura, so it takes player 2's colour. aura_0, team RED's, is
            // left alone.
            Assert.Equal("44,255,44", Rgb(Sprite("aura_1")));
            Assert.Equal("255,63,25", Rgb(Sprite("aura_0")));
        }

        [Fact]
        public void BallGlowIsEnabledPlayersRecolouredGlow()
        {
            GreenPlayer2();
            var ball = new BouncableEntity();
            ball.SetToTeam(BGHNEHPFHGC.BLUE);
            // Same checks that the ball reuses the plugin's prepared glow texture rather than a
            // new copy.
            Assert.Same(plugin.p2Sprites.serveGlowEffect, ball.GetVisual("glowVisual").mainRenderer.material.mainTexture);
            ball.SetToTeam(BGHNEHPFHGC.RED);
            Assert.Equal("255,63,25", Rgb(ball.GetVisual("glowVisual").mainRenderer.material.mainTexture));
        }

        [Fact]
        public void ChangesApplyAtTheNextStateChangeOnly()
        {
            GreenPlayer2();
            Sprites sprites = plugin.p2Sprites;
            GameStateEvents.RaiseStateChange();
            // A state change with no setting changed keeps the same Sprites object rather than
            // rebuilding it.
            Assert.Same(sprites, plugin.p2Sprites);
            plugin.p2R.Value = 255;
            // Changing red alone does not reach the lookup until the next state change.
            Assert.Equal("0,255,0", Rgb(JPLELOFJOOH.FJOIEBBLMMI(BGHNEHPFHGC.BLUE)));
            GameStateEvents.RaiseStateChange();
            Assert.Equal("255,255,0", Rgb(JPLELOFJOOH.FJOIEBBLMMI(BGHNEHPFHGC.BLUE)));
        }
    }
}
