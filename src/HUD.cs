/*
 * Builds a fixed-width side panel of Neoforce controls and relays every edit to the Core object or
 * to the static DotSystem. The constructor stacks the controls top to bottom: each control's Top
 * is taken from the Top and Height of the one above it, and each group box gets its Height only
 * after its last child is placed. Button clicks, check box changes and track bar moves go to
 * handlers that write settings into core. Many of these handlers index core.Controls with
 * core.CurrentControl, so that index must point at an existing entry whenever they run. Update
 * watches the keyboard for key releases and calls the same handlers, and SetupCurrentControl pulls
 * the selected control's settings back into the panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TomShane.Neoforce.Controls;
using BlackAndWhiteBalance.CustomControls;

namespace BlackAndWhiteBalance {
    /// <summary>
    /// Being a GameComponent, its Update runs only while it is registered with the game's
    /// components; the constructor builds the controls but does not register the component itself.
    /// </summary>
    public class HUD : GameComponent {
        #region Magic Numbers
        /// <summary>
        /// Each top-level group box is hudWidth minus sideSpace on both sides, so 256 - 5 - 5 = 246
        /// pixels wide.
        /// </summary>
        const int hudWidth = 256;
        const int sideSpace = 5;
        /// <summary>
        /// Vertical offset of the first child inside a group box, which leaves room for the box
        /// caption.
        /// </summary>
        const int insideContainerTopSpace = 15;
        /// <summary>
        /// Also used as the width reduction for children: a child is ClientWidth - 10 wide at Left
        /// 5, which leaves a 5 pixel margin on the right.
        /// </summary>
        const int insideContainerBottomSpace = 10;
        const int insideContainerLeftSpace = 5;
        /// <summary>
        /// Two buttons share a row: 5 + 114 + 5 + 114 = 238 pixels from the container's left edge.
        /// </summary>
        const int btnWidth = 114;
        const int smallSpace = 5;
        #endregion // Magic Numbers

        /// <summary>
        /// Supplies the GUI manager, the content loader and the graphics device, and receives every
        /// setting the handlers change.
        /// </summary>
        Core core;
        /// <summary>
        /// Keyboard snapshot from the previous Update; comparing it with the current one finds key
        /// releases, so a held key fires its shortcut once rather than every frame.
        /// </summary>
        KeyboardState previousKeyState;

        #region Controls
        Manager manager;
        ImageBox imgTitle;
        GroupBox SystemContainer;
        /// <summary>
        /// Pause, hide and disable use two-caption buttons; Update flips IsFirstText when the
        /// matching shortcut key is used, so the caption follows the state changed by the key.
        /// </summary>
        TextChangeButton btnPause;
        GroupBox timeScaleContainer;
        TrackBar timeScaleBar;
        LANDENEXLabel lblTimeScaleValue;
        GroupBox numDotsContainer;
        TrackBar numDotsBar;
        LANDENEXLabel lblNumDotsValue;
        Button btnReset;
        Button btnAddControl;
        TextChangeButton btnHideControls;
        GroupBox SelectedControlContainer;
        Button btnNextControl;
        LANDENEXLabel lblControlType;
        Button btnChangeControlType;
        GroupBox controlStrengthContainer;
        TrackBar controlStrengthBar;
        LANDENEXLabel lblControlStrengthValue;
        Button btnRemoveControl;
        TextChangeButton btnDisableControl;
        GroupBox RenderingContainer;
        GroupBox BlurContainer;
        LANDENEXCheckBox cbxBlur;
        TrackBar BlurBar;
        LANDENEXLabel lblBlurValue;
        GroupBox BlackWhiteContainer;
        LANDENEXCheckBox cbxBlackWhite;
        TrackBar BlackWhiteBar;
        LANDENEXLabel lblBlackWhiteValue;
        LANDENEXCheckBox cbxFullScreen;
        #endregion // Controls

        /// <summary>
        /// The order of construction matters: positions and container heights are read from
        /// controls built earlier, and each track bar's Value is set only after its value label
        /// exists.
        /// </summary>
        public HUD(Core core) : base(core) {
            this.core = core;
            manager = core.GUIManager;

            // Gives the first Update a real snapshot to compare against.
            previousKeyState = Keyboard.GetState();

            imgTitle = new ImageBox(manager);
            imgTitle.Init();
            manager.Add(imgTitle);
            imgTitle.Top = 0;
            imgTitle.Left = 0;
            // The image is sized from the loaded texture, so the texture must load before Width
            // and Height are read.
            imgTitle.Image = core.Content.Load<Texture2D>("TitleImage");
            imgTitle.Width = imgTitle.Image.Width;
            imgTitle.Height = imgTitle.Image.Height;
            // Not focusable, kept at the back and passive, so the title image is a backdrop rather
            // than an input target.
            imgTitle.CanFocus = false;
            imgTitle.StayOnBack = true;
            imgTitle.Passive = true;

            SystemContainer = new GroupBox(manager);
            SystemContainer.Init();
            manager.Add(SystemContainer);
            SystemContainer.Text = "System";
            SystemContainer.Top = 121;
            SystemContainer.Left = sideSpace;
            // 256 - 5 - 5 = 246 pixels.
            SystemContainer.Width = hudWidth - sideSpace - sideSpace;

            cbxFullScreen = new LANDENEXCheckBox(manager);
            cbxFullScreen.Init();
            cbxFullScreen.Parent = SystemContainer;
            cbxFullScreen.Width = btnWidth;
            cbxFullScreen.Text = "Full Screen";
            cbxFullScreen.Left = insideContainerLeftSpace;
            cbxFullScreen.Top = insideContainerTopSpace;
            // The handler toggles full screen on every change instead of reading Checked, so each
            // click flips the current mode.
            cbxFullScreen.CheckedChanged += new TomShane.Neoforce.Controls.EventHandler(cbxFullScreen_CheckedChanged);

            timeScaleContainer = new GroupBox(manager);
            timeScaleContainer.Init();
            timeScaleContainer.Parent = SystemContainer;
            timeScaleContainer.Left = insideContainerLeftSpace;
            // Placed smallSpace below the bottom of the check box; the boxes that follow stack in
            // the same way.
            timeScaleContainer.Top = cbxFullScreen.Top + cbxFullScreen.Height + smallSpace;
            timeScaleContainer.Width = timeScaleContainer.Parent.ClientWidth - insideContainerBottomSpace;
            timeScaleContainer.Text = "Time Scale";

            timeScaleBar = new TrackBar(manager);
            timeScaleBar.Init();
            timeScaleBar.Parent = timeScaleContainer;
            timeScaleBar.Width = timeScaleBar.Parent.ClientWidth - insideContainerBottomSpace;
            timeScaleBar.Left = insideContainerLeftSpace;
            timeScaleBar.Top = insideContainerTopSpace;
            timeScaleBar.ValueChanged += new TomShane.Neoforce.Controls.EventHandler(timeScaleBar_ValueChanged);
            // The handler divides the bar value by 100, so a Range of 1000 gives a top of 10.
            timeScaleBar.Range = 1000;

            lblTimeScaleValue = new LANDENEXLabel(manager);
            lblTimeScaleValue.Init();
            lblTimeScaleValue.Parent = timeScaleContainer;
            lblTimeScaleValue.Width = timeScaleBar.Width;
            lblTimeScaleValue.Top = timeScaleBar.Top + timeScaleBar.Height;
            lblTimeScaleValue.Left = timeScaleBar.Left;
            lblTimeScaleValue.Alignment = Alignment.MiddleCenter;
            // Set after the label is created, so if ValueChanged fires, the handler can write the
            // label and set core.TimeScale to 1.
            timeScaleBar.Value = 100;

            // The container is sized after its last child so that it encloses the label plus a 10
            // pixel bottom margin.
            timeScaleContainer.Height = lblTimeScaleValue.Top + lblTimeScaleValue.Height + insideContainerBottomSpace;

            numDotsContainer = new GroupBox(manager);
            numDotsContainer.Init();
            numDotsContainer.Parent = SystemContainer;
            numDotsContainer.Left = insideContainerLeftSpace;
            numDotsContainer.Top = timeScaleContainer.Top + timeScaleContainer.Height + smallSpace;
            numDotsContainer.Width = numDotsContainer.Parent.ClientWidth - insideContainerBottomSpace;
            numDotsContainer.Text = "Number of Dots";

            numDotsBar = new TrackBar(manager);
            numDotsBar.Init();
            numDotsBar.Parent = numDotsContainer;
            numDotsBar.Width = numDotsBar.Parent.ClientWidth - insideContainerBottomSpace;
            numDotsBar.Left = insideContainerLeftSpace;
            numDotsBar.Top = insideContainerTopSpace;
            numDotsBar.ValueChanged += new TomShane.Neoforce.Controls.EventHandler(numDotsBar_ValueChanged);
            // The range comes from DotSystem.MaxDots, so the bar cannot go past that limit.
            numDotsBar.Range = DotSystem.MaxDots;

            lblNumDotsValue = new LANDENEXLabel(manager);
            lblNumDotsValue.Init();
            lblNumDotsValue.Parent = numDotsContainer;
            lblNumDotsValue.Width = numDotsBar.Width;
            lblNumDotsValue.Top = numDotsBar.Top + numDotsBar.Height;
            lblNumDotsValue.Left = numDotsBar.Left;
            lblNumDotsValue.Alignment = Alignment.MiddleCenter;
            // Starts from DotSystem.numDots; a change event writes the value back through
            // DotSystem.NumDots.
            numDotsBar.Value = DotSystem.numDots;

            numDotsContainer.Height = lblNumDotsValue.Top + lblNumDotsValue.Height + insideContainerBottomSpace;
            
            // First caption while running, second while paused.
            btnPause = new TextChangeButton(manager, "Pause [P]", "Resume [P]");
            btnPause.Init();
            btnPause.Parent = SystemContainer;
            btnPause.Top = numDotsContainer.Top + numDotsContainer.Height + smallSpace;
            btnPause.Left = insideContainerLeftSpace;
            btnPause.Width = btnWidth;
            btnPause.Click += new TomShane.Neoforce.Controls.EventHandler(btnPause_Click);

            btnReset = new Button(manager);
            btnReset.Init();
            btnReset.Parent = SystemContainer;
            btnReset.Width = btnWidth;
            // Second button in the row: Left = 5 + 114 + 5 = 124.
            btnReset.Left = btnPause.Left + btnPause.Width + smallSpace;
            btnReset.Top = btnPause.Top;
            btnReset.Text = "Reset Dots [R]";
            btnReset.Click += new TomShane.Neoforce.Controls.EventHandler(btnReset_Click);

            btnAddControl = new Button(manager);
            btnAddControl.Init();
            btnAddControl.Parent = SystemContainer;
            btnAddControl.Width = btnWidth;
            btnAddControl.Top = btnReset.Top + btnReset.Height + smallSpace;
            btnAddControl.Left = insideContainerLeftSpace;
            btnAddControl.Text = "Add Control [A]";
            btnAddControl.Click += new TomShane.Neoforce.Controls.EventHandler(btnAddControl_Click);

            btnHideControls = new TextChangeButton(manager, "Hide Controls [H]", "Show Controls [H]");
            btnHideControls.Init();
            btnHideControls.Parent = SystemContainer;
            btnHideControls.Top = btnAddControl.Top;
            btnHideControls.Left = btnAddControl.Left + btnAddControl.Width + smallSpace;
            btnHideControls.Width = btnWidth;
            btnHideControls.Click += new TomShane.Neoforce.Controls.EventHandler(btnHideControls_Click);

            // Sized from btnAddControl alone, because btnHideControls shares its row and therefore
            // has the same bottom.
            SystemContainer.Height = btnAddControl.Top + btnAddControl.Height + insideContainerBottomSpace;

            SelectedControlContainer = new GroupBox(manager);
            SelectedControlContainer.Init();
            manager.Add(SelectedControlContainer);
            SelectedControlContainer.Text = "Selected Control";
            // Top-level boxes are separated by a 20 pixel gap.
            SelectedControlContainer.Top = SystemContainer.Top + SystemContainer.Height + 20;
            SelectedControlContainer.Left = sideSpace;
            SelectedControlContainer.Width = hudWidth - sideSpace - sideSpace;

            btnNextControl = new Button(manager);
            btnNextControl.Init();
            btnNextControl.Parent = SelectedControlContainer;
            btnNextControl.Width = btnWidth;
            btnNextControl.Top = insideContainerTopSpace;
            btnNextControl.Left = insideContainerLeftSpace;
            btnNextControl.Text = "Grab Next [N]";
            btnNextControl.Click += new TomShane.Neoforce.Controls.EventHandler(btnNextControl_Click);

            btnChangeControlType = new Button(manager);
            btnChangeControlType.Init();
            btnChangeControlType.Parent = SelectedControlContainer;
            btnChangeControlType.Top = btnNextControl.Top;
            btnChangeControlType.Width = btnWidth;
            btnChangeControlType.Left = btnNextControl.Left + btnNextControl.Width + smallSpace;
            btnChangeControlType.Text = "Change Type [T]";
            btnChangeControlType.Click += new TomShane.Neoforce.Controls.EventHandler(btnChangeControlType_Click);

            lblControlType = new LANDENEXLabel(manager);
            lblControlType.Init();
            lblControlType.Parent = SelectedControlContainer;
            lblControlType.Top = btnNextControl.Top + btnNextControl.Height + smallSpace;
            // Starts at 124 + 5 = 129, under the Change Type button, and runs to the right edge of
            // the container.
            lblControlType.Left = btnChangeControlType.Left + 5;
            lblControlType.Width = lblControlType.Parent.ClientWidth - lblControlType.Left;
            // Initial caption only; SetupControlTypeText replaces it with the selected control's
            // actual type.
            lblControlType.Text = "Type: Attractive";

            controlStrengthContainer = new GroupBox(manager);
            controlStrengthContainer.Init();
            controlStrengthContainer.Parent = SelectedControlContainer;
            controlStrengthContainer.Left = insideContainerLeftSpace;
            controlStrengthContainer.Top = lblControlType.Top + lblControlType.Height + smallSpace;
            controlStrengthContainer.Width = controlStrengthContainer.Parent.ClientWidth - insideContainerBottomSpace;
            controlStrengthContainer.Text = "Control Strength";

            controlStrengthBar = new TrackBar(manager);
            controlStrengthBar.Init();
            controlStrengthBar.Parent = controlStrengthContainer;
            controlStrengthBar.Width = controlStrengthBar.Parent.ClientWidth - insideContainerBottomSpace;
            controlStrengthBar.Left = insideContainerLeftSpace;
            controlStrengthBar.Top = insideContainerTopSpace;
            controlStrengthBar.ValueChanged += new TomShane.Neoforce.Controls.EventHandler(controlStrengthBar_ValueChanged);
            // Bar value over 100 becomes the strength, so Range 1000 allows strengths from 0 to
            // 10.
            controlStrengthBar.Range = 1000;

            lblControlStrengthValue = new LANDENEXLabel(manager);
            lblControlStrengthValue.Init();
            lblControlStrengthValue.Parent = controlStrengthContainer;
            lblControlStrengthValue.Width = controlStrengthBar.Width;
            lblControlStrengthValue.Top = controlStrengthBar.Top + controlStrengthBar.Height;
            lblControlStrengthValue.Left = controlStrengthBar.Left;
            lblControlStrengthValue.Alignment = Alignment.MiddleCenter;
            // If this raises ValueChanged, the handler writes strength 1 into
            // core.Controls[core.CurrentControl], so core.Controls needs a valid current entry
            // before the HUD is built.
            controlStrengthBar.Value = 100;

            controlStrengthContainer.Height = lblControlStrengthValue.Top + lblControlStrengthValue.Height + insideContainerBottomSpace;

            btnRemoveControl = new Button(manager);
            btnRemoveControl.Init();
            btnRemoveControl.Parent = SelectedControlContainer;
            // Placed 10 pixels below the strength box, a larger gap than the smallSpace used
            // elsewhere.
            btnRemoveControl.Top = controlStrengthContainer.Top + controlStrengthContainer.Height + insideContainerBottomSpace;
            btnRemoveControl.Width = btnWidth;
            btnRemoveControl.Left = insideContainerLeftSpace;
            btnRemoveControl.Text = "Remove [Delete]";
            btnRemoveControl.Click += new TomShane.Neoforce.Controls.EventHandler(btnRemoveControl_Click);

            btnDisableControl = new TextChangeButton(manager, "Disable [D]", "Enable [D]");
            btnDisableControl.Init();
            btnDisableControl.Parent = SelectedControlContainer;
            btnDisableControl.Top = btnRemoveControl.Top;
            btnDisableControl.Width = btnWidth;
            btnDisableControl.Left = btnRemoveControl.Left + btnRemoveControl.Width + smallSpace;
            btnDisableControl.Click += new TomShane.Neoforce.Controls.EventHandler(btnDisableControl_Click);

            // Encloses the Remove/Disable row, which is the last row in this box.
            SelectedControlContainer.Height = btnRemoveControl.Top + btnRemoveControl.Height + insideContainerBottomSpace;

            RenderingContainer = new GroupBox(manager);
            RenderingContainer.Init();
            manager.Add(RenderingContainer);
            RenderingContainer.Text = "Rendering Options";
            // Placed 20 pixels below the selected-control box.
            RenderingContainer.Top = SelectedControlContainer.Top + SelectedControlContainer.Height + 20;
            RenderingContainer.Left = sideSpace;
            RenderingContainer.Width = hudWidth - sideSpace - sideSpace;

            BlurContainer = new GroupBox(manager);
            BlurContainer.Init();
            BlurContainer.Parent = RenderingContainer;
            BlurContainer.Left = insideContainerLeftSpace;
            BlurContainer.Top = insideContainerTopSpace;
            BlurContainer.Width = BlurContainer.Parent.ClientWidth - insideContainerBottomSpace;
            BlurContainer.Text = "Blur";

            cbxBlur = new LANDENEXCheckBox(manager);
            cbxBlur.Init();
            cbxBlur.Parent = BlurContainer;
            cbxBlur.Left = insideContainerLeftSpace;
            cbxBlur.Top = insideContainerTopSpace;
            // Fills the blur box less a 5 pixel margin.
            cbxBlur.Width = cbxBlur.Parent.ClientWidth - 5;
            cbxBlur.Text = "Enable [B]";
            cbxBlur.CheckedChanged += new TomShane.Neoforce.Controls.EventHandler(cbxBlur_CheckedChanged);

            BlurBar = new TrackBar(manager);
            BlurBar.Init();
            BlurBar.Parent = BlurContainer;
            BlurBar.Width = BlurBar.Parent.ClientWidth - insideContainerBottomSpace;
            BlurBar.Left = insideContainerLeftSpace;
            BlurBar.Top = cbxBlur.Top + cbxBlur.Height + smallSpace;
            BlurBar.ValueChanged += new TomShane.Neoforce.Controls.EventHandler(BlurBar_ValueChanged);
            // Blur is the bar value over 100, so Range 1000 allows values up to 10.
            BlurBar.Range = 1000;

            lblBlurValue = new LANDENEXLabel(manager);
            lblBlurValue.Init();
            lblBlurValue.Parent = BlurContainer;
            lblBlurValue.Width = BlurBar.Width;
            lblBlurValue.Top = BlurBar.Top + BlurBar.Height;
            lblBlurValue.Left = BlurBar.Left;
            lblBlurValue.Alignment = Alignment.MiddleCenter;
            // Starts at 100, which is a blur of 1.00.
            BlurBar.Value = 100;

            BlurContainer.Height = lblBlurValue.Top + lblBlurValue.Height + insideContainerBottomSpace;

            BlackWhiteContainer = new GroupBox(manager);
            BlackWhiteContainer.Init();
            BlackWhiteContainer.Parent = RenderingContainer;
            BlackWhiteContainer.Left = insideContainerLeftSpace;
            BlackWhiteContainer.Top = BlurContainer.Top + BlurContainer.Height + smallSpace;
            BlackWhiteContainer.Width = BlackWhiteContainer.Parent.ClientWidth - insideContainerBottomSpace;
            BlackWhiteContainer.Text = "Black and White Mode";

            cbxBlackWhite = new LANDENEXCheckBox(manager);
            cbxBlackWhite.Init();
            cbxBlackWhite.Parent = BlackWhiteContainer;
            cbxBlackWhite.Left = insideContainerLeftSpace;
            cbxBlackWhite.Top = insideContainerTopSpace;
            cbxBlackWhite.Width = cbxBlackWhite.Parent.ClientWidth - 5;
            cbxBlackWhite.Text = "Enable [W]";
            cbxBlackWhite.CheckedChanged += new TomShane.Neoforce.Controls.EventHandler(cbxBlackWhite_CheckedChanged);

            BlackWhiteBar = new TrackBar(manager);
            BlackWhiteBar.Init();
            BlackWhiteBar.Parent = BlackWhiteContainer;
            BlackWhiteBar.Width = BlackWhiteBar.Parent.ClientWidth - insideContainerBottomSpace;
            BlackWhiteBar.Left = insideContainerLeftSpace;
            BlackWhiteBar.Top = cbxBlackWhite.Top + cbxBlackWhite.Height + smallSpace;
            BlackWhiteBar.ValueChanged += new TomShane.Neoforce.Controls.EventHandler(BlackWhiteBar_ValueChanged);
            // With Range 99 the threshold runs from 0 to 0.99.
            BlackWhiteBar.Range = 99;

            lblBlackWhiteValue = new LANDENEXLabel(manager);
            lblBlackWhiteValue.Init();
            lblBlackWhiteValue.Parent = BlackWhiteContainer;
            lblBlackWhiteValue.Width = BlackWhiteBar.Width;
            lblBlackWhiteValue.Top = BlackWhiteBar.Top + BlackWhiteBar.Height;
            lblBlackWhiteValue.Left = BlackWhiteBar.Left;
            lblBlackWhiteValue.Alignment = Alignment.MiddleCenter;
            // Starts at 50, a threshold of 0.5.
            BlackWhiteBar.Value = 50;

            BlackWhiteContainer.Height = lblBlackWhiteValue.Top + lblBlackWhiteValue.Height + insideContainerBottomSpace;

            // Closes the stack: the rendering box encloses the black-and-white box plus a bottom
            // margin.
            RenderingContainer.Height = BlackWhiteContainer.Top + BlackWhiteContainer.Height + insideContainerBottomSpace;
        }

        /// <summary>
        /// Ignores Checked and toggles the device's full-screen mode, so the box and the mode stay
        /// in step only as long as they start in step.
        /// </summary>
        private void cbxFullScreen_CheckedChanged(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            core.Graphics.ToggleFullScreen();
        }

        private void BlackWhiteBar_ValueChanged(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            // Label shows value over range, both divided by 100: bar 50 gives "0.5/0.99".
            lblBlackWhiteValue.Text = ((float)BlackWhiteBar.Value / 100).ToString() + "/" + ((float)BlackWhiteBar.Range / 100).ToString();
            core.BlackAndWhiteThreshold = (float)BlackWhiteBar.Value / 100;
        }

        private void cbxBlackWhite_CheckedChanged(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            core.BlackAndWhiteEnabled = cbxBlackWhite.Checked;
        }

        /// <summary>
        /// The label shows the raw value, but core never receives zero: bar 0 shows "0/10" while
        /// BlurAmount is set to 0.01.
        /// </summary>
        private void BlurBar_ValueChanged(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            lblBlurValue.Text = ((float)BlurBar.Value / 100).ToString() + "/" + ((float)BlurBar.Range / 100).ToString();
            float value = (float)BlurBar.Value / 100;
            // Exactly zero is replaced by 0.01, the smallest nonzero step of the bar.
            if (value == 0.0f) { value = 0.01f; }
            core.BlurAmount = value;
        }

        private void cbxBlur_CheckedChanged(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            core.BlurEnabled = cbxBlur.Checked;
        }

        /// <summary>
        /// Does not refresh the strength bar, type label or disable caption here; that happens only
        /// through SetupCurrentControl.
        /// </summary>
        private void btnNextControl_Click(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            core.GrabNextControlInList();
        }

        private void btnRemoveControl_Click(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            // Removes the entry at the current selection index.
            core.RemoveControl(core.CurrentControl);
        }

        private void btnDisableControl_Click(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            // Toggles only the control's flag; the keyboard path in Update flips the button
            // caption before calling this.
            core.Controls[core.CurrentControl].Enabled = !core.Controls[core.CurrentControl].Enabled;
        }

        private void btnHideControls_Click(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            // Only the core state changes here; the caption is flipped by the H shortcut in
            // Update.
            core.ToggleControlVisibility();
        }

        private void btnAddControl_Click(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            core.AddControl();
        }

        private void btnReset_Click(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            core.RandomizeDots();
        }

        private void btnPause_Click(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            // Flips the pause flag; the P shortcut in Update also flips the button caption.
            core.IsPaused = !core.IsPaused;
        }

        /// <summary>
        /// Cycles the selected control's type Attractive → Repulsive → PushDown → PushUp →
        /// Attractive; any other type is left unchanged. The label is then refreshed.
        /// </summary>
        private void btnChangeControlType_Click(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            switch(core.Controls[core.CurrentControl].Type) {
                case Control.ControlType.Attractive:
                    core.Controls[core.CurrentControl].Type = Control.ControlType.Repulsive;
                    break;
                case Control.ControlType.Repulsive:
                    core.Controls[core.CurrentControl].Type = Control.ControlType.PushDown;
                    break;
                case Control.ControlType.PushDown:
                    core.Controls[core.CurrentControl].Type = Control.ControlType.PushUp;
                    break;
                case Control.ControlType.PushUp:
                    core.Controls[core.CurrentControl].Type = Control.ControlType.Attractive;
                    break;
            }
            SetupControlTypeText();
        }

        /// <summary>
        /// Maps the selected control's type to the label text; a type not listed leaves the label
        /// as it is.
        /// </summary>
        private void SetupControlTypeText() {
            switch(core.Controls[core.CurrentControl].Type) {
                case Control.ControlType.Attractive:
                    lblControlType.Text = "Type: Attractive";
                    break;
                case Control.ControlType.Repulsive:
                    lblControlType.Text = "Type: Repulsive";
                    break;
                case Control.ControlType.PushDown:
                    lblControlType.Text = "Type: PushDown";
                    break;
                case Control.ControlType.PushUp:
                    lblControlType.Text = "Type: PushUp";
                    break;
            }
        }

        private void controlStrengthBar_ValueChanged(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            // The label and the strength both use value / 100: bar 250 gives "2.5/10" and strength
            // 2.5.
            lblControlStrengthValue.Text = ((float)controlStrengthBar.Value / 100).ToString() + "/" + 
                ((float)controlStrengthBar.Range / 100).ToString();
            // This also runs when SetupCurrentControl sets the bar; a stored strength of 2.345
            // becomes bar 234, and if the event fires it writes 2.34 back.
            core.Controls[core.CurrentControl].strength = (float)controlStrengthBar.Value / 100;
        }

        private void numDotsBar_ValueChanged(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            // Dots use the raw bar value, with no scaling: e.g. "300/" followed by MaxDots.
            lblNumDotsValue.Text = numDotsBar.Value.ToString() + "/" + numDotsBar.Range.ToString();
            // Writes through the NumDots property; the constructor reads the numDots field.
            DotSystem.NumDots = numDotsBar.Value;
        }

        private void timeScaleBar_ValueChanged(object sender, TomShane.Neoforce.Controls.EventArgs e) {
            // Bar 250 sets TimeScale to 2.5 and shows "2.5/10".
            lblTimeScaleValue.Text = ((float)timeScaleBar.Value / 100).ToString() + "/" + ((float)timeScaleBar.Range / 100).ToString();
            core.TimeScale = (float)timeScaleBar.Value / 100;
        }

        /// <summary>
        /// Loads the selected control into the panel. The strength is read from the currentControl
        /// argument, but the type label and Enabled flag are read from core.CurrentControl, so the
        /// two must be equal.
        /// </summary>
        internal void SetupCurrentControl(int currentControl) {
            // Strength × 100 is truncated to an int, so precision below 0.01 is lost in the bar.
            controlStrengthBar.Value = (int)(core.Controls[currentControl].strength * 100);
            SetupControlTypeText();
            // The first caption (Disable) shows while the control is enabled.
            btnDisableControl.IsFirstText = core.Controls[core.CurrentControl].Enabled;
        }

        /// <summary>
        /// Each shortcut fires when its key was down in the last snapshot and is up now. Keys are
        /// checked independently, so several can fire in one frame, in the order listed.
        /// </summary>
        public override void Update(GameTime gameTime) {
            KeyboardState currentKeyState = Keyboard.GetState();
            if(previousKeyState.IsKeyDown(Keys.P) && currentKeyState.IsKeyUp(Keys.P)) {
                // The handler changes only the core state, so the caption is flipped here to
                // match.
                btnPause.IsFirstText = !btnPause.IsFirstText;
                btnPause_Click(this, new TomShane.Neoforce.Controls.EventArgs());
            }
            if(previousKeyState.IsKeyDown(Keys.R) && currentKeyState.IsKeyUp(Keys.R)) {
                btnReset_Click(this, new TomShane.Neoforce.Controls.EventArgs());
            }
            if(previousKeyState.IsKeyDown(Keys.A) && currentKeyState.IsKeyUp(Keys.A)) {
                btnAddControl_Click(this, new TomShane.Neoforce.Controls.EventArgs());
            }
            if(previousKeyState.IsKeyDown(Keys.H) && currentKeyState.IsKeyUp(Keys.H)) {
                btnHideControls.IsFirstText = !btnHideControls.IsFirstText;
                btnHideControls_Click(this, new TomShane.Neoforce.Controls.EventArgs());
            }
            if(previousKeyState.IsKeyDown(Keys.N) && currentKeyState.IsKeyUp(Keys.N)) {
                btnNextControl_Click(this, new TomShane.Neoforce.Controls.EventArgs());
            }
            if(previousKeyState.IsKeyDown(Keys.T) && currentKeyState.IsKeyUp(Keys.T)) {
                btnChangeControlType_Click(this, new TomShane.Neoforce.Controls.EventArgs());
            }
            if ((previousKeyState.IsKeyDown(Keys.Delete) && currentKeyState.IsKeyUp(Keys.Delete)) ||
                (previousKeyState.IsKeyDown(Keys.Back) && currentKeyState.IsKeyUp(Keys.Back))) {
                btnRemoveControl_Click(this, new TomShane.Neoforce.Controls.EventArgs());
            }
            if(previousKeyState.IsKeyDown(Keys.D) && currentKeyState.IsKeyUp(Keys.D)) {
                btnDisableControl.IsFirstText = !btnDisableControl.IsFirstText;
                btnDisableControl_Click(this, new TomShane.Neoforce.Controls.EventArgs());
            }
            if(previousKeyState.IsKeyDown(Keys.B) && currentKeyState.IsKeyUp(Keys.B)) {
                // Toggling Checked raises CheckedChanged, which updates core through
                // cbxBlur_CheckedChanged, so only the box needs to change here.
                cbxBlur.Checked = !cbxBlur.Checked;
            }
            if(previousKeyState.IsKeyDown(Keys.W) && currentKeyState.IsKeyUp(Keys.W)) {
                // Same route as B: the box change raises CheckedChanged and
                // cbxBlackWhite_CheckedChanged sets core.BlackAndWhiteEnabled.
                cbxBlackWhite.Checked = !cbxBlackWhite.Checked;
            }
            // Stored after all checks; storing it earlier would make the previous and current
            // snapshots equal, and no release would be found.
            previousKeyState = currentKeyState;
            base.Update(gameTime);
        }  
    }
}
