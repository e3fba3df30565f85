/*
 * Drives the running game through the shared GameFixture with real key presses, mouse moves and
 * clicks, then reads Core, the HUD fields and the dot array on the game's thread to check each
 * feature. xUnit builds a new JobTests for every test, so the constructor's Reset gives each test
 * one grabbed Attractive control over fresh dots. Whatever Reset leaves alone, such as slider
 * values, pause, blur and black-and-white, a test that changes it puts back in a finally block.
 * Screen checks count dark pixels in the play area or the panel, and dot checks compare copies
 * taken a few frames apart.
 */
using System;
using System.Linq;
using System.Reflection;
using BlackAndWhiteBalance.CustomControls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TomShane.Neoforce.Controls;
using Xunit;

namespace BlackAndWhiteBalance.Tests
{
    /// <summary>One test a job, driven as a player would: keys, clicks and the mouse.</summary>
    [Collection("game")]
    public class JobTests
    {
        static readonly Rectangle PlayArea = Const.PlayAreaRenderRectangle;
        /// <summary>
        /// The strip left of the play area where the HUD panel is drawn. In the mouse tests below,
        /// play x 0 falls at screen x 256.
        /// </summary>
        static readonly Rectangle Panel = new Rectangle(0, 0, 256, 768);
        readonly GameFixture game;
        readonly Core core;

        public JobTests(GameFixture game)
        {
            this.game = game;
            core = game.Core;
            game.Reset();
        }

        /// <summary>
        /// Averages over the first numDots entries only, so slots beyond the dots in use never
        /// count.
        /// </summary>
        static float MeanDistance(Dot[] dots, Vector2 point) =>
            dots.Take(DotSystem.numDots).Average(d => Vector2.Distance(d.position, point));

        /// <summary>
        /// Counts the dots in use whose position differs between the two copies; 0 means nothing
        /// moved.
        /// </summary>
        static int Moved(Dot[] before, Dot[] after) =>
            Enumerable.Range(0, DotSystem.numDots).Count(i => before[i].position != after[i].position);

        /// <summary>
        /// Reads the values the fixture stored from its first frames. By the time this runs, the
        /// constructor's Reset has already replaced the dots.
        /// </summary>
        [Fact]
        public void StartShowsThePanelTheDotsAndOneAttractiveControlAtTheCentreFollowingTheMouse()
        {
            Assert.Equal(new Point(1024, 768), game.Get(() => new Point(core.GraphicsDevice.PresentationParameters.BackBufferWidth, core.GraphicsDevice.PresentationParameters.BackBufferHeight)));
            // 73728 is half of the 147456 that the dot-count label gives as its maximum.
            Assert.Equal(73728, game.StartNumDots);
            Assert.True(GameFixture.CountDark(game.StartScreen, PlayArea) > 40000, "the dots are drawn into the play area");
            Assert.True(GameFixture.CountDark(game.StartScreen, Panel) > 1000, "the panel is drawn on the left");
            Assert.Equal(1u, game.StartNumControls);
            Assert.Equal(Control.ControlType.Attractive, game.StartType);
            // The mouse at screen (640, 384) maps to play point (192, 192). Play x is (screen x −
            // 256) / 2 and play y is screen y / 2, as the click test's other points bear out.
            Assert.Equal(new Vector2(192, 192), game.StartPosition);
            Assert.True(game.StartGrabbed);
        }

        [Fact]
        public void EachTypeOfControlMovesTheDotsItsOwnWay()
        {
            // Puts the grabbed control at the centre of the play area, (192, 192) in play units.
            game.MoveMouse(640, 384);
            Vector2 centre = new Vector2(192, 192);
            foreach (Control.ControlType type in Enum.GetValues<Control.ControlType>())
            {
                // Fresh dots for each type, so no type starts from where the previous one left
                // them.
                game.Run(() => { core.Controls[0].Type = type; core.RandomizeDots(); });
                Dot[] before = game.CopyOfDots();
                game.Frames(3);
                Dot[] after = game.CopyOfDots();
                // Mean of X + Y over the dots in use; PushDown must raise it and PushUp must lower
                // it.
                float sumBefore = before.Take(DotSystem.numDots).Average(d => d.position.X + d.position.Y);
                float sumAfter = after.Take(DotSystem.numDots).Average(d => d.position.X + d.position.Y);
                switch (type)
                {
                    case Control.ControlType.Attractive: Assert.True(MeanDistance(after, centre) < MeanDistance(before, centre)); break;
                    case Control.ControlType.Repulsive: Assert.True(MeanDistance(after, centre) > MeanDistance(before, centre)); break;
                    case Control.ControlType.PushDown: Assert.True(sumAfter > sumBefore); break;
                    case Control.ControlType.PushUp: Assert.True(sumAfter < sumBefore); break;
                }
                // Whatever the type, no dot leaves the play area's 0..383 across.
                Assert.All(after.Take(DotSystem.numDots), d => Assert.InRange(d.position.X, 0, 383));
            }
        }

        [Fact]
        public void ClickingTheIconDropsAndGrabsTheControlAndClickingAnotherSelectsIt()
        {
            // (400, 300) maps to ((400 − 256) / 2, 300 / 2) = (72, 150), and the grabbed control
            // follows it there.
            game.MoveMouse(400, 300);
            Assert.Equal(new Vector2(72, 150), game.Get(() => core.Controls[0].Position));

            // The click lands on the control's own icon, which lets go of it, so the next move
            // must leave it at (72, 150).
            game.Click(new Point(400, 300));
            Assert.False(game.Get(() => core.IsCurrentControlGrabbed));
            game.MoveMouse(700, 500);
            Assert.Equal(new Vector2(72, 150), game.Get(() => core.Controls[0].Position));

            // Clicking the icon again grabs it; (500, 600) then maps to (122, 300).
            game.Click(new Point(400, 300));
            Assert.True(game.Get(() => core.IsCurrentControlGrabbed));
            game.MoveMouse(500, 600);
            Assert.Equal(new Vector2(122, 300), game.Get(() => core.Controls[0].Position));

            // The new control appears grabbed at the centre, and this click drops it there. The
            // next click lands on control 0 at (122, 300), which selects it without grabbing it.
            game.Run(() => core.AddControl());
            game.Click(new Point(640, 384));
            Assert.False(game.Get(() => core.IsCurrentControlGrabbed));
            game.Click(new Point(500, 600));
            Assert.Equal(0, game.Get(() => core.CurrentControl));
            Assert.False(game.Get(() => core.IsCurrentControlGrabbed));
            Assert.True(core.Controls[0].IsSelected);
            Assert.False(core.Controls[1].IsSelected);
        }

        [Fact]
        public void AddControlPutsANewControlAtTheCentreSelectedAndGrabbed()
        {
            // One control after Reset, one from the button and one from the A key make three. The
            // newest is at index 2 and is current.
            game.ClickHud("btnAddControl");
            game.Press(Keys.A);
            Assert.Equal(3u, game.Get(() => core.NumControls));
            Assert.Equal(2, core.CurrentControl);
            Assert.True(core.IsCurrentControlGrabbed);
            Assert.Equal(new Vector2(192, 192), game.Get(() => core.Controls[2].Position));
            // Only the current control shows the Selected icon; the control before it loses that
            // mark.
            Assert.Same(Control.AttractiveIconEnabledSelected, game.IconImage(2));
            Assert.Same(Control.AttractiveIconEnabled, game.IconImage(1));
        }

        [Fact]
        public void RemoveTakesTheSelectedControlAwayMovesLaterOnesDownAndSelectsTheFirst()
        {
            // Leaves controls 0 (Repulsive), 1 and 2, with 1 selected, so Delete removes a middle
            // one.
            game.Run(() => { core.Controls[0].Type = Control.ControlType.Repulsive; core.AddControl(); core.AddControl(); core.SelectControl(1); });
            Control third = core.Controls[2];

            game.Press(Keys.Delete);
            Assert.Equal(2u, game.Get(() => core.NumControls));
            // The third control moves down into slot 1, and every slot of the whole Controls array
            // has its Id renumbered to its index.
            Assert.Same(third, core.Controls[1]);
            Assert.All(Enumerable.Range(0, core.Controls.Length), i => Assert.Equal(i, core.Controls[i].Id));
            Assert.Equal(0, core.CurrentControl);
            Assert.True(core.Controls[0].IsSelected);

            // Backspace also removes the selected control, here the Repulsive control 0, so the
            // label shows the remaining Attractive one.
            game.Press(Keys.Back);
            Assert.Equal(1u, game.Get(() => core.NumControls));
            Assert.Equal("Type: Attractive", game.Hud<LANDENEXLabel>("lblControlType").Text);
            // The array keeps Const.MaxControls slots, and the last, unused slot must not be
            // visible.
            Assert.False(core.Controls[Const.MaxControls - 1].Visible);

            // The second Delete meets no controls and the count stays at 0; A then adds one again.
            game.Press(Keys.Delete);
            game.Press(Keys.Delete);
            Assert.Equal(0u, game.Get(() => core.NumControls));
            game.Press(Keys.A);
            Assert.Equal(1u, game.Get(() => core.NumControls));
        }

        [Fact]
        public void GrabNextSelectsAndGrabsTheNextControlWrappingToTheFirst()
        {
            // AddControl makes control 1 current, so N wraps back to 0 and the button then goes on
            // to 1.
            game.Run(() => core.AddControl());
            game.Press(Keys.N);
            Assert.Equal(0, game.Get(() => core.CurrentControl));
            Assert.True(core.IsCurrentControlGrabbed);
            game.ClickHud("btnNextControl");
            Assert.Equal(1, game.Get(() => core.CurrentControl));
            Assert.True(core.IsCurrentControlGrabbed);
        }

        [Fact]
        public void ChangeTypeCyclesTheTypeItsLabelAndItsIcon()
        {
            // The cycle order starting from Attractive; the fourth click comes back round to it.
            var expected = new[]
            {
                (Control.ControlType.Repulsive, Control.RepulsiveIconEnabledSelected),
                (Control.ControlType.PushDown, Control.PushDownIconEnabledSelected),
                (Control.ControlType.PushUp, Control.PushUpIconEnabledSelected),
                (Control.ControlType.Attractive, Control.AttractiveIconEnabledSelected),
            };
            foreach ((Control.ControlType type, Texture2D icon) in expected)
            {
                game.ClickHud("btnChangeControlType");
                Assert.Equal(type, game.Get(() => core.Controls[0].Type));
                Assert.Equal("Type: " + type, game.Hud<LANDENEXLabel>("lblControlType").Text);
                Assert.Same(icon, game.IconImage(0));
            }
            // The T key steps the cycle as the button does, from Attractive to Repulsive.
            game.Press(Keys.T);
            Assert.Equal(Control.ControlType.Repulsive, game.Get(() => core.Controls[0].Type));
        }

        [Fact]
        public void TheStrengthSliderSetsTheSelectedControlsStrengthAndFollowsTheSelection()
        {
            var bar = game.Hud<TrackBar>("controlStrengthBar");
            // A click half way along lands only near the middle, so the value is checked within a
            // range. Strength is the value over 100, and the label shows it out of 10.
            game.ClickHud("controlStrengthBar", 0.5f);
            int value = game.Get(() => bar.Value);
            Assert.InRange(value, 300, 700);
            Assert.Equal(value / 100f, core.Controls[0].strength);
            Assert.Equal(value / 100f + "/10", game.Hud<LANDENEXLabel>("lblControlStrengthValue").Text);

            // A new control comes with strength 1, so the bar moves to 100 as the selection passes
            // to it. N then wraps back to control 0, and the bar shows that control's value again.
            game.Run(() => core.AddControl());
            Assert.Equal(100, game.Get(() => bar.Value));
            game.Press(Keys.N);
            Assert.Equal(value, game.Get(() => bar.Value));
        }

        [Fact]
        public void DisableStopsTheControlMovingDotsAndEnableBringsItBack()
        {
            // With its only control disabled, no dot moves over three frames. The icon switches to
            // the Disabled variant, and the button offers Enable.
            game.Press(Keys.D);
            Assert.False(game.Get(() => core.Controls[0].Enabled));
            Assert.Same(Control.AttractiveIconDisabledSelected, game.IconImage(0));
            Assert.Equal("Enable [D]", game.Hud<TextChangeButton>("btnDisableControl").Text);
            Dot[] before = game.CopyOfDots();
            game.Frames(3);
            Assert.Equal(0, Moved(before, game.CopyOfDots()));

            game.ClickHud("btnDisableControl");
            Assert.True(game.Get(() => core.Controls[0].Enabled));
            Assert.Equal("Disable [D]", game.Hud<TextChangeButton>("btnDisableControl").Text);
            // The click left the mouse over the panel; moving back puts the grabbed control at the
            // centre, where it has dots to move.
            game.MoveMouse(640, 384);
            before = game.CopyOfDots();
            game.Frames(3);
            Assert.True(Moved(before, game.CopyOfDots()) > 1000);
        }

        [Fact]
        public void HideControlsHidesEveryIconAndShowControlsBringsThemBack()
        {
            // After AddControl, control 1 is the current one, so once shown again only its icon is
            // the Selected variant.
            game.Run(() => core.AddControl());
            game.ClickHud("btnHideControls");
            Assert.Same(Control.InvisbleIcon, game.IconImage(0));
            Assert.Same(Control.InvisbleIcon, game.IconImage(1));
            Assert.Equal("Show Controls [H]", game.Hud<TextChangeButton>("btnHideControls").Text);

            game.Press(Keys.H);
            Assert.Same(Control.AttractiveIconEnabled, game.IconImage(0));
            Assert.Same(Control.AttractiveIconEnabledSelected, game.IconImage(1));
            Assert.Equal("Hide Controls [H]", game.Hud<TextChangeButton>("btnHideControls").Text);
        }

        [Fact]
        public void PauseStopsTheDotsAndResumeStartsThem()
        {
            // The control sits at the centre, so any motion while paused would show.
            game.MoveMouse(640, 384);
            game.Press(Keys.P);
            Assert.True(game.Get(() => core.IsPaused));
            Assert.Equal("Resume [P]", game.Hud<TextChangeButton>("btnPause").Text);
            Dot[] before = game.CopyOfDots();
            game.Frames(3);
            Assert.Equal(0, Moved(before, game.CopyOfDots()));

            game.ClickHud("btnPause");
            game.MoveMouse(640, 384);
            Assert.False(game.Get(() => core.IsPaused));
            Assert.Equal("Pause [P]", game.Hud<TextChangeButton>("btnPause").Text);
            before = game.CopyOfDots();
            game.Frames(3);
            Assert.True(Moved(before, game.CopyOfDots()) > 1000);

            // A frame shorter than a millisecond still moves them.
            Assert.True(game.Get(() =>
            {
                // Runs on the game's thread inside Get, so calling Core's Update by reflection
                // cannot race the game's own frame. The GameTime has zero total time and 0.5 ms
                // elapsed.
                before = (Dot[])game.Dots().Clone();
                typeof(Core).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(core, new object[] { new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(0.5)) });
                return Moved(before, game.Dots());
            }) > 1000);
        }

        [Fact]
        public void ResetScattersTheDotsAtRandomAgain()
        {
            // Ten frames with the Attractive control at the centre pull the dots toward it, so the
            // scatter is measured against a gathered state.
            game.MoveMouse(640, 384);
            game.Frames(10);
            // While paused, only the reset moves dots; the finally block unpauses for the tests
            // that follow.
            game.Run(() => core.IsPaused = true);
            try
            {
                Dot[] before = game.CopyOfDots();
                game.Press(Keys.R);
                Dot[] after = game.CopyOfDots();
                // More than 70000 of the 73728 dots in use must land somewhere new.
                Assert.True(Moved(before, after) > 70000);
                // Checks every slot of the array, not only those in use: each position must be
                // whole numbers inside the 384 by 384 area.
                Assert.All(after, d => Assert.True(d.position.X == (int)d.position.X && d.position.Y == (int)d.position.Y
                    && d.position.X >= 0 && d.position.X < 384 && d.position.Y >= 0 && d.position.Y < 384));
                // Uniform points in a square lie on average about 0.383 of its side from its
                // centre. That gives 0.383 × 384 ≈ 147, inside 140..155.
                Assert.InRange(MeanDistance(after, new Vector2(191.5f, 191.5f)), 140, 155);
            }
            finally
            {
                game.Run(() => core.IsPaused = false);
            }
        }

        [Fact]
        public void TheTimeScaleSliderSetsTheSpeedFactor()
        {
            game.MoveMouse(640, 384);
            try
            {
                // At the left end the bar gives 0, so time stops and the label reads 0/10.
                game.ClickHud("timeScaleBar", 0f);
                // Brings the grabbed control back to the centre, so dots standing still can only
                // be due to the time scale.
                game.MoveMouse(640, 384);
                Assert.Equal(0f, game.Get(() => core.TimeScale));
                Assert.Equal("0/10", game.Hud<LANDENEXLabel>("lblTimeScaleValue").Text);
                Dot[] before = game.CopyOfDots();
                game.Frames(3);
                Assert.Equal(0, Moved(before, game.CopyOfDots()));

                game.ClickHud("timeScaleBar", 0.5f);
                int value = game.Get(() => game.Hud<TrackBar>("timeScaleBar").Value);
                Assert.Equal(value / 100f, core.TimeScale);
                Assert.Equal(value / 100f + "/10", game.Hud<LANDENEXLabel>("lblTimeScaleValue").Text);
            }
            finally
            {
                // Puts the bar back to 100 for the tests that follow, since they share this game.
                game.Run(() => game.Hud<TrackBar>("timeScaleBar").Value = 100);
            }
        }

        [Fact]
        public void TheNumberOfDotsSliderSetsHowManyDotsAreSimulatedAndDrawn()
        {
            try
            {
                int darkBefore = game.Get(() => GameFixture.CountDark(game.Screen(), PlayArea));
                // A tenth of the way along gives a value from 1 to 30000, which becomes numDots
                // directly; the label shows it out of 147456.
                game.ClickHud("numDotsBar", 0.1f);
                int value = game.Get(() => game.Hud<TrackBar>("numDotsBar").Value);
                Assert.InRange(value, 1, 30000);
                Assert.Equal(value, DotSystem.numDots);
                Assert.Equal(value + "/147456", game.Hud<LANDENEXLabel>("lblNumDotsValue").Text);
                // Two frames let the smaller count be drawn; fewer dots must give under half the
                // dark pixels seen before.
                game.Frames(2);
                Assert.True(game.Get(() => GameFixture.CountDark(game.Screen(), PlayArea)) < darkBefore / 2);
            }
            finally
            {
                // Restores the starting count of 73728 for the tests that follow.
                game.Run(() => game.Hud<TrackBar>("numDotsBar").Value = 73728);
            }
        }

        [Fact]
        public void TheFullScreenCheckboxTogglesFullScreen()
        {
            game.ClickHud("cbxFullScreen");
            Assert.True(game.Get(() => core.Graphics.IsFullScreen));
            game.ClickHud("cbxFullScreen");
            Assert.False(game.Get(() => core.Graphics.IsFullScreen));
        }

        [Fact]
        public void BlurRunsBothPassesWithGaussianWeightsFromTheSlider()
        {
            // ContentManager caches loaded assets, so this returns the same Effect object whose
            // parameters the game sets.
            Effect blur = game.Get(() => core.Content.Load<Effect>("Effects\\GaussianBlur"));
            game.Press(Keys.B);
            try
            {
                Assert.True(game.Get(() => core.BlurEnabled));
                float[] weights = game.Get(() => blur.Parameters["SampleWeights"].GetValueSingleArray());
                float[] offsets = game.Get(() => blur.Parameters["SampleOffsets"].GetValueSingleArray());
                // There are 15 samples whose weights sum to 1. The centre weight is largest, and
                // the rest come in equal pairs, such as samples 1 and 2, falling off outward.
                Assert.Equal(15, weights.Length);
                Assert.Equal(1f, weights.Sum(), 4);
                Assert.True(weights[0] > weights[1] && weights[1] == weights[2] && weights[1] > weights[3]);
                // The vertical pass runs last: its offsets step down the screen only.
                Assert.Equal(0f, offsets[2]);
                // SampleOffsets reads back flat, two floats per sample, so [2] and [3] are sample
                // 1: 1.5 over the 768-pixel height.
                Assert.Equal(1.5f / 768, offsets[3], 6);

                // The left end gives BlurAmount 0.01 rather than 0, and then the centre sample
                // carries the whole weight.
                game.ClickHud("BlurBar", 0f);
                Assert.Equal(0.01f, game.Get(() => core.BlurAmount));
                Assert.Equal("0/10", game.Hud<LANDENEXLabel>("lblBlurValue").Text);
                Assert.Equal(1f, game.Get(() => blur.Parameters["SampleWeights"].GetValueSingleArray())[0], 4);
            }
            finally
            {
                // Restores the bar, then B turns blur off again, which is checked after the
                // finally.
                game.Run(() => game.Hud<TrackBar>("BlurBar").Value = 100);
                game.Press(Keys.B);
            }
            Assert.False(game.Get(() => core.BlurEnabled));
        }

        [Fact]
        public void BlackAndWhiteThresholdsThePlayAreaAtTheSlidersValue()
        {
            Effect blackAndWhite = game.Get(() => core.Content.Load<Effect>("Effects\\BlackAndWhite"));
            // The checkbox turns the effect on; W, pressed in the finally block, turns it off
            // again.
            game.ClickHud("cbxBlackWhite");
            try
            {
                Assert.True(game.Get(() => core.BlackAndWhiteEnabled));
                // With the bar at its default of 50, the threshold is 0.5, shown out of a maximum
                // of 0.99.
                Assert.Equal(0.5f, game.Get(() => blackAndWhite.Parameters["Threshold"].GetValueSingle()));
                Assert.Equal("0.5/0.99", game.Hud<LANDENEXLabel>("lblBlackWhiteValue").Text);

                // Near the right end the bar gives its top value, 0.99, which must reach the
                // effect's Threshold parameter.
                game.ClickHud("BlackWhiteBar", 0.99f);
                Assert.Equal(0.99f, game.Get(() => core.BlackAndWhiteThreshold));
                Assert.Equal("0.99/0.99", game.Hud<LANDENEXLabel>("lblBlackWhiteValue").Text);
                Assert.Equal(0.99f, game.Get(() => blackAndWhite.Parameters["Threshold"].GetValueSingle()));
            }
            finally
            {
                game.Run(() => game.Hud<TrackBar>("BlackWhiteBar").Value = 50);
                game.Press(Keys.W);
            }
            Assert.False(game.Get(() => core.BlackAndWhiteEnabled));
        }

        [Fact]
        public void TildeAndZeroTogetherShowAndHideTheFrameCounter()
        {
            // The corner where the frame counter is drawn; it has no dark pixel while the counter
            // is hidden.
            var corner = new Rectangle(10, 10, 50, 20);
            Assert.Equal(0, game.Get(() => GameFixture.CountDark(game.Screen(), corner)));
            // Press holds both keys down together before releasing them; a second press hides the
            // counter again.
            game.Press(Keys.OemTilde, Keys.D0);
            Assert.True(game.Get(() => GameFixture.CountDark(game.Screen(), corner)) > 10);
            game.Press(Keys.OemTilde, Keys.D0);
            Assert.Equal(0, game.Get(() => GameFixture.CountDark(game.Screen(), corner)));
        }
    }
}
