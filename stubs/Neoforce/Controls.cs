// Stand-in for the Neoforce Controls UI library (TomShane.Neoforce.Controls), which no package
// registry serves. It holds only the members that the game calls, written from how it calls them,
// and hands on to Myra for the widgets, their drawing, text and mouse input.
using System.Collections.Generic;
using FontStashSharp;
using FontStashSharp.RichText;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Myra;
using Myra.Graphics2D;
using Myra.Graphics2D.Brushes;
using Myra.Graphics2D.TextureAtlases;
using MyraUI = Myra.Graphics2D.UI;

namespace TomShane.Neoforce.Controls
{
    public class EventArgs : System.EventArgs { }

    public delegate void EventHandler(object sender, EventArgs e);

    public enum Alignment { TopLeft, MiddleCenter }

    public class SkinStates
    {
        public Color Enabled, Hovered, Pressed, Focused, Disabled;
    }

    public class SkinText
    {
        public SkinStates Colors = new SkinStates();
    }

    public class SkinLayer
    {
        public SkinText Text = new SkinText();
    }

    public class SkinControl
    {
        public Dictionary<string, SkinLayer> Layers = new Dictionary<string, SkinLayer> { { "Control", new SkinLayer() } };
    }

    /// <summary>
    /// Joins itself to the game's components, so it handles the mouse and draws every control each
    /// frame, over what the game itself drew and under components with a higher draw order.
    /// </summary>
    public class Manager : DrawableGameComponent
    {
        readonly MyraUI.Panel root;
        readonly MyraUI.Desktop desktop;
        internal readonly List<Control> Controls = new List<Control>();
        internal readonly SpriteFontBase Font;

        public Manager(Game game, GraphicsDeviceManager graphics) : base(game)
        {
            MyraEnvironment.Game = game;
            root = new MyraUI.Panel();
            desktop = new MyraUI.Desktop { Root = root };
            Font = ((DynamicSpriteFont)MyraUI.Styles.Stylesheet.Current.Fonts["default-font"]).FontSystem.GetFont(13);
            DrawOrder = 2000;
            game.Components.Add(this);
        }

        public void Add(Control control)
        {
            root.Widgets.Add(control.Widget);
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (Control control in Controls)
            {
                control.ShowStateColour();
            }
            desktop.Render();
        }
    }

    public class Control
    {
        internal readonly MyraUI.Widget Widget;
        /// <summary>The Myra label that draws Text, for the controls that have one.</summary>
        readonly MyraUI.Label caption;
        Control parent;
        string text = "";

        public SkinControl Skin = new SkinControl();
        public bool Passive { get; set; }
        public event EventHandler Click;

        internal Control(Manager manager, MyraUI.Widget widget, MyraUI.Label caption, int height, Color textColour)
        {
            Widget = widget;
            this.caption = caption;
            if (caption != null) caption.Font = manager.Font;
            widget.HorizontalAlignment = MyraUI.HorizontalAlignment.Left;
            widget.VerticalAlignment = MyraUI.VerticalAlignment.Top;
            Width = 64;
            Height = height;
            SkinStates colours = Skin.Layers["Control"].Text.Colors;
            colours.Enabled = colours.Hovered = colours.Pressed = colours.Focused = textColour;
            colours.Disabled = Color.Gray;
            if (widget is MyraUI.ButtonBase2 button)
            {
                button.Click += (sender, e) => { if (!Passive) OnClick(new EventArgs()); };
            }
            manager.Controls.Add(this);
        }

        /// <summary>
        /// Does nothing in this stub. In Neoforce, Init prepares the control, such as its skin,
        /// before use.
        /// </summary>
        public void Init() { }

        public Control Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                ((MyraUI.Panel)value.Widget).Widgets.Add(Widget);
            }
        }

        public int Left { get { return Widget.Left; } set { Widget.Left = value; } }
        public int Top { get { return Widget.Top; } set { Widget.Top = value; } }
        public int Width { get { return Widget.Width ?? 0; } set { Widget.Width = value; } }
        public int Height { get { return Widget.Height ?? 0; } set { Widget.Height = value; } }

        /// <summary>The width inside the border and padding, where children stand.</summary>
        public int ClientWidth { get { return Width - Widget.MBPWidth; } }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                if (caption != null) caption.Text = value;
            }
        }

        public virtual Color TextColor
        {
            get { return Skin.Layers["Control"].Text.Colors.Enabled; }
            set { Skin.Layers["Control"].Text.Colors.Enabled = value; }
        }

        public bool CanFocus { get { return Widget.AcceptsKeyboardFocus; } set { Widget.AcceptsKeyboardFocus = value; } }

        public bool StayOnBack { get { return Widget.ZIndex < 0; } set { Widget.ZIndex = value ? -1 : 0; } }

        protected virtual void OnClick(EventArgs e)
        {
            Click?.Invoke(this, e);
        }

        /// <summary>Draws the text in the skin's colour for the control's state.</summary>
        internal void ShowStateColour()
        {
            if (caption == null) return;
            SkinStates colours = Skin.Layers["Control"].Text.Colors;
            caption.TextColor = !Widget.Enabled ? colours.Disabled
                : Widget.IsTouchInside ? colours.Pressed
                : Widget.IsMouseInside ? colours.Hovered
                : Widget.IsKeyboardFocused ? colours.Focused
                : colours.Enabled;
        }

        internal static MyraUI.Label NewCaption()
        {
            return new MyraUI.Label { HorizontalAlignment = MyraUI.HorizontalAlignment.Center, VerticalAlignment = MyraUI.VerticalAlignment.Center };
        }
    }

    public class ImageBox : Control
    {
        Texture2D image;

        public ImageBox(Manager manager)
            : base(manager, new MyraUI.Button
            {
                Content = new MyraUI.Image { ResizeMode = MyraUI.ImageResizeMode.Stretch, HorizontalAlignment = MyraUI.HorizontalAlignment.Stretch, VerticalAlignment = MyraUI.VerticalAlignment.Stretch },
                Background = null, OverBackground = null, PressedBackground = null, FocusedBackground = null, Padding = new Thickness(0)
            }, null, 24, Color.Black) { }

        public Texture2D Image
        {
            get { return image; }
            set
            {
                image = value;
                ((MyraUI.Image)((MyraUI.Button)Widget).Content).Renderable = value == null ? null : new TextureRegion(value);
            }
        }
    }

    public class Button : Control
    {
        public Button(Manager manager) : this(manager, NewCaption()) { }

        Button(Manager manager, MyraUI.Label caption)
            : base(manager, new MyraUI.Button { Content = caption }, caption, 24, Color.White) { }
    }

    public class CheckBox : Control
    {
        public event EventHandler CheckedChanged;

        public CheckBox(Manager manager) : this(manager, NewCaption()) { }

        CheckBox(Manager manager, MyraUI.Label caption)
            : base(manager, new MyraUI.CheckButton { Content = caption }, caption, 20, Color.Black)
        {
            ((MyraUI.CheckButton)Widget).IsCheckedChanged += (sender, e) => CheckedChanged?.Invoke(this, new EventArgs());
        }

        public bool Checked
        {
            get { return ((MyraUI.CheckButton)Widget).IsChecked; }
            set { ((MyraUI.CheckButton)Widget).IsChecked = value; }
        }
    }

    public class Label : Control
    {
        public Label(Manager manager) : this(manager, new MyraUI.Label()) { }

        Label(Manager manager, MyraUI.Label label) : base(manager, label, label, 16, Color.Black) { }

        public Alignment Alignment
        {
            get { return ((MyraUI.Label)Widget).TextAlign == TextHorizontalAlignment.Center ? Alignment.MiddleCenter : Alignment.TopLeft; }
            set { ((MyraUI.Label)Widget).TextAlign = value == Alignment.MiddleCenter ? TextHorizontalAlignment.Center : TextHorizontalAlignment.Left; }
        }
    }

    /// <summary>A bordered box with its caption at the top, holding its children.</summary>
    public class GroupBox : Control
    {
        public GroupBox(Manager manager) : this(manager, new MyraUI.Label { Left = 4 }) { }

        GroupBox(Manager manager, MyraUI.Label caption)
            : base(manager, new MyraUI.Panel { Border = new SolidBrush(Color.Gray), BorderThickness = new Thickness(1), Padding = new Thickness(1) }, caption, 24, Color.Black)
        {
            ((MyraUI.Panel)Widget).Widgets.Add(caption);
        }
    }

    /// <summary>A slider over whole values from 0 to Range.</summary>
    public class TrackBar : Control
    {
        int value;
        public event EventHandler ValueChanged;

        public TrackBar(Manager manager) : base(manager, new MyraUI.HorizontalSlider { Minimum = 0, Maximum = 100 }, null, 20, Color.Black)
        {
            Slider.ValueChanged += (sender, e) => Value = (int)System.Math.Round(Slider.Value);
        }

        MyraUI.HorizontalSlider Slider { get { return (MyraUI.HorizontalSlider)Widget; } }

        public int Range
        {
            get { return (int)Slider.Maximum; }
            set
            {
                Slider.Maximum = value;
                if (this.value > value) Value = value;
            }
        }

        /// <summary>Kept within 0..Range; a change, by code or by the player, raises ValueChanged.</summary>
        public int Value
        {
            get { return value; }
            set
            {
                int clamped = System.Math.Max(0, System.Math.Min(Range, value));
                if (clamped == this.value) return;
                this.value = clamped;
                Slider.Value = clamped;
                ValueChanged?.Invoke(this, new EventArgs());
            }
        }
    }
}
