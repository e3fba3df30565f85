/*
 * Tests rules of the dot game by running each change on the game's own loop through the shared
 * fixture, then reading state back with Get or a copy of the dots. The constructor resets the game
 * before each test, so every test starts from the same controls and dots.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace BlackAndWhiteBalance.Tests
{
    /// <summary>The rules that the jobs rest on, where a fault would hide.</summary>
    [Collection("game")]
    public class RuleTests
    {
        readonly GameFixture game;
        readonly Core core;

        public RuleTests(GameFixture game)
        {
            this.game = game;
            core = game.Core;
            game.Reset();
        }

        [Fact]
        public void TheNumberOfDotsIsClampedToZeroAndTheMaximum()
        {
            try
            {
                // Setting the NumDots property clamps the stored numDots field into 0..MaxDots.
                game.Run(() => DotSystem.NumDots = -1);
                Assert.Equal(0, DotSystem.numDots);
                game.Run(() => DotSystem.NumDots = DotSystem.MaxDots + 1);
                Assert.Equal(DotSystem.MaxDots, DotSystem.numDots);
            }
            finally
            {
                // Restores the dot count so tests that follow see the full set even if an
                // assertion failed.
                game.Run(() => DotSystem.NumDots = 73728);
            }
        }

        [Fact]
        public void AddControlAddsNothingPastOneHundredControls()
        {
            // The loop starts at 1 because the reset game already holds one control.
            game.Run(() => { for (int i = 1; i < Const.MaxControls; i++) core.AddControl(); });
            Assert.Equal(Const.MaxControls, game.Get(() => core.NumControls));
            // Once full, adding with control 0 selected changes neither the count nor the current
            // control.
            game.Run(() => { core.SelectControl(0); core.AddControl(); });
            Assert.Equal(Const.MaxControls, game.Get(() => core.NumControls));
            Assert.Equal(0, core.CurrentControl);
        }

        [Fact]
        public void DotsAreClampedToThePlayAreaAndADotOnAControlIsSkipped()
        {
            // This point maps to (192, 192), the same cell as dot 0, so the control sits on that
            // dot.
            game.MoveMouse(640, 384);
            game.Run(() =>
            {
                core.IsCurrentControlGrabbed = false;
                core.Controls[0].Type = Control.ControlType.Repulsive;
                core.Controls[0].strength = 10;
                game.Dots()[0].position = new Vector2(192, 192);
            });
            // A few frames let the strong repulsion push the other dots out until they reach the
            // clamped edges 0 and 383.
            game.Frames(5);
            Dot[] dots = game.CopyOfDots().Take(DotSystem.numDots).ToArray();
            Assert.Equal(new Vector2(192, 192), dots[0].position);
            Assert.All(dots, d => Assert.True(d.position.X >= 0 && d.position.X <= 383 && d.position.Y >= 0 && d.position.Y <= 383));
            Assert.Contains(dots, d => d.position.X == 0);
            Assert.Contains(dots, d => d.position.X == 383);
            Assert.Contains(dots, d => d.position.Y == 0);
            Assert.Contains(dots, d => d.position.Y == 383);
        }

        [Fact]
        public void TheMouseMapsTwoScreenPixelsToOneDotCellClampedToThePlayArea()
        {
            game.MoveMouse(601, 101);
            // The expected cells fit X = (x − 256) / 2 and Y = y / 2, truncated and clamped to
            // 0..383. For example, 601 gives 172.5, stored as 172.
            Assert.Equal(new Vector2(172, 50), game.Get(() => core.Controls[0].Position));
            game.MoveMouse(100, 767);
            Assert.Equal(new Vector2(0, 383), game.Get(() => core.Controls[0].Position));
            game.MoveMouse(1023, 0);
            Assert.Equal(new Vector2(383, 0), game.Get(() => core.Controls[0].Position));
        }
    }
}
