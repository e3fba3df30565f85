using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using BlackAndWhiteBalance;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlackAndWhiteBalance.Tests
{
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>
    /// Starts Core as Program.Main does, on a thread of its own, under the display that DISPLAY names.
    /// Tests hand it work that runs between frames, after everything is drawn, and drive it with
    /// real key presses and mouse clicks through xdotool.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
        readonly Thread thread;
        public Core Core;
        /// <summary>What the first frames showed, before any test ran.</summary>
        public uint[] StartScreen;
        public uint StartNumControls;
        public int StartNumDots;
        public Control.ControlType StartType;
        public Vector2 StartPosition;
        public bool StartGrabbed;

        public GameFixture()
        {
            var started = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                using (Core = new Core())
                {
                    Core.Components.Add(new Hook(Core, work));
                    started.Set();
                    Core.Run();
                }
            });
            thread.Start();
            started.Wait();
            // The player holds the mouse at the centre of the play area once the window is open.
            Frames(1);
            MoveMouse(640, 384);
            Run(() =>
            {
                StartScreen = Screen();
                StartNumControls = Core.NumControls;
                StartNumDots = DotSystem.numDots;
                StartType = Core.Controls[0].Type;
                StartPosition = Core.Controls[0].Position;
                StartGrabbed = Core.IsCurrentControlGrabbed;
            });
        }

        class Hook : DrawableGameComponent
        {
            readonly ConcurrentQueue<Action> work;

            public Hook(Game game, ConcurrentQueue<Action> work) : base(game)
            {
                this.work = work;
                DrawOrder = int.MaxValue;
            }

            public override void Draw(GameTime gameTime)
            {
                // Only what was handed in before this frame, so each hand-over waits for a frame of its own.
                for (int count = work.Count; count > 0 && work.TryDequeue(out Action action); count--) action();
            }
        }

        /// <summary>Runs the action on the game's thread after the next frame is drawn.</summary>
        public void Run(Action action)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Enqueue(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the game stopped drawing frames");
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public T Get<T>(Func<T> read)
        {
            T value = default;
            Run(() => value = read());
            return value;
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Run(() => { });
        }

        /// <summary>The frame as drawn, packed ABGR, row by row; call it on the game's thread.</summary>
        public uint[] Screen()
        {
            var pixels = new uint[Const.WindowWidth * Const.WindowHeight];
            Core.GraphicsDevice.GetBackBufferData(pixels);
            return pixels;
        }

        public static int CountDark(uint[] pixels, Rectangle area)
        {
            int count = 0;
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if ((pixels[x + y * Const.WindowWidth] & 0xff) < 64) count++;
            return count;
        }

        public Dot[] Dots()
        {
            return (Dot[])typeof(Core).GetField("dots", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        public Dot[] CopyOfDots() => Get(() => (Dot[])Dots().Clone());

        public T Hud<T>(string field)
        {
            object hud = typeof(Core).GetField("hud", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Core);
            return (T)typeof(HUD).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud);
        }

        public object IconImage(int control)
        {
            object icon = typeof(Control).GetField("icon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Core.Controls[control]);
            return icon.GetType().GetProperty("Image").GetValue(icon);
        }

        /// <summary>The screen point at a fraction of the way across a panel control, half way down.</summary>
        public Point ScreenPoint(object control, float across = 0.5f)
        {
            var widget = (Myra.Graphics2D.UI.Widget)control.GetType().GetField("Widget", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
            return Get(() => widget.ToGlobal(new Point((int)(widget.Bounds.Width * across), widget.Bounds.Height / 2)));
        }

        /// <summary>
        /// Waits until the game sees what the player did, then two frames more, so that every
        /// reader of the input in a frame has had it.
        /// </summary>
        void WaitFor(Func<bool> seen, string what)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!Get(seen)) Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "the game never saw " + what);
            Frames(2);
        }

        static readonly Dictionary<Keys, string> KeyNames = new Dictionary<Keys, string>
        {
            [Keys.Delete] = "Delete", [Keys.Back] = "BackSpace", [Keys.OemTilde] = "grave", [Keys.D0] = "0",
        };

        public void Press(params Keys[] keys)
        {
            string names = string.Join(" ", keys.Select(key => KeyNames.TryGetValue(key, out string name) ? name : key.ToString().ToLowerInvariant()));
            Xdotool("keydown " + names);
            WaitFor(() => keys.All(Keyboard.GetState().IsKeyDown), "the keys go down");
            Xdotool("keyup " + names);
            WaitFor(() => keys.All(Keyboard.GetState().IsKeyUp), "the keys come up");
        }

        public void MoveMouse(int x, int y)
        {
            Xdotool($"mousemove {x} {y}");
            WaitFor(() => Mouse.GetState().Position == new Point(x, y), "the mouse move");
        }

        public void Click(Point point)
        {
            MoveMouse(point.X, point.Y);
            Xdotool("mousedown 1");
            WaitFor(() => Mouse.GetState().LeftButton == ButtonState.Pressed, "the button go down");
            Xdotool("mouseup 1");
            WaitFor(() => Mouse.GetState().LeftButton == ButtonState.Released, "the button come up");
        }

        public void ClickHud(string field, float across = 0.5f) => Click(ScreenPoint(Hud<object>(field), across));

        /// <summary>Back to one Attractive, enabled control of strength 1, selected and grabbed, over fresh dots.</summary>
        public void Reset()
        {
            Run(() =>
            {
                while (Core.NumControls > 1) Core.RemoveControl((int)Core.NumControls - 1);
                Control control = Core.Controls[0];
                control.Type = Control.ControlType.Attractive;
                control.Enabled = true;
                control.strength = 1;
                Core.SelectControl(0);
                Core.GrabControl(0);
                Core.RandomizeDots();
            });
            Frames(2);
        }

        static void Xdotool(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments)))
            {
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            work.Enqueue(() => Core.Exit());
            thread.Join(TimeSpan.FromSeconds(30));
        }
    }
}
