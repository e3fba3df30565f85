/*
 * Keeps the state of one placeable marker in the play area (its kind, strength, position and
 * enabled, selected and visible flags) and mirrors it in a 26 by 26 Neoforce ImageBox. Every
 * setter for type, enabled, selected and visible stores the value and then calls SetIcon, which
 * picks one of sixteen static textures, or the invisible one when the control is hidden. Setting
 * Position recomputes where the icon sits on screen. A click on the icon is passed to
 * Core.ClickControl with this control's id. The static textures are read only inside SetIcon, so
 * an icon picks up a changed texture only on its next state change.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TomShane.Neoforce.Controls;

namespace BlackAndWhiteBalance
{
    public class Control
    {
        #region Enums
        public enum ControlType
        {
            Repulsive, Attractive, PushDown, PushUp
        }
        #endregion

        #region Fields

        private Core core;

        /// <summary>
        /// Public, and ResetToNonExistant does not touch it, so a reused control keeps its previous
        /// strength.
        /// </summary>
        public float strength = 1;

        private bool enabled = true;
        /// <summary>
        /// Starts true and is also left alone by ResetToNonExistant, so a reset control keeps its
        /// selection state.
        /// </summary>
        private bool isSelected = true;

        private int id;
        private Vector2 position;

        private ControlType type;

        private bool visible;

        //UI
        private ImageBox icon;

        public static Texture2D AttractiveIconEnabled;
        public static Texture2D RepulsiveIconEnabled;
        public static Texture2D PushUpIconEnabled;
        public static Texture2D PushDownIconEnabled;

        public static Texture2D AttractiveIconDisabled;
        public static Texture2D RepulsiveIconDisabled;
        public static Texture2D PushUpIconDisabled;
        public static Texture2D PushDownIconDisabled;

        public static Texture2D AttractiveIconEnabledSelected;
        public static Texture2D RepulsiveIconEnabledSelected;
        public static Texture2D PushUpIconEnabledSelected;
        public static Texture2D PushDownIconEnabledSelected;

        public static Texture2D AttractiveIconDisabledSelected;
        public static Texture2D RepulsiveIconDisabledSelected;
        public static Texture2D PushUpIconDisabledSelected;
        public static Texture2D PushDownIconDisabledSelected;

        public static Texture2D InvisbleIcon;
        #endregion

        #region Properties

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;

                UpdatePosition();
            }
        }

        /// <summary>
        /// Unlike Position, this setter writes only the stored coordinate and does not call
        /// UpdatePosition, so the icon stays where it is until Position is next assigned.
        /// </summary>
        public float PositionX 
        {
            get { return position.X; }
            set { position.X = value; }
        }

        /// <summary>
        /// As with PositionX, this setter does not move the icon.
        /// </summary>
        public float PositionY
        {
            get { return position.Y; }
            set { position.Y = value; }
        }

        public ControlType Type
        {
            get { return type; }
            set
            {
                type = value;
                SetIcon();
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set 
            { 
                enabled = value;
                SetIcon();
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set 
            { 
                isSelected = value;
                SetIcon();
            }
        }

        /// <summary>
        /// Visibility is checked first, so a hidden control always shows InvisbleIcon whatever its
        /// other flags are. Otherwise enabled, then selected, then type choose the texture; for
        /// example, visible, disabled, not selected and PushUp give PushUpIconDisabled.
        /// </summary>
        private void SetIcon()
        {
            if (visible)
            {
                if (enabled)
                {
                    if (isSelected)
                    {
                        switch (type)
                        {
                            case ControlType.Attractive: icon.Image = AttractiveIconEnabledSelected; break;
                            case ControlType.Repulsive: icon.Image = RepulsiveIconEnabledSelected; break;
                            case ControlType.PushDown: icon.Image = PushDownIconEnabledSelected; break;
                            case ControlType.PushUp: icon.Image = PushUpIconEnabledSelected; break;
                        }
                    }
                    else
                    {
                        switch (type)
                        {
                            case ControlType.Attractive: icon.Image = AttractiveIconEnabled; break;
                            case ControlType.Repulsive: icon.Image = RepulsiveIconEnabled; break;
                            case ControlType.PushDown: icon.Image = PushDownIconEnabled; break;
                            case ControlType.PushUp: icon.Image = PushUpIconEnabled; break;
                        }
                    }
                }
                else
                {
                    if (isSelected)
                    {
                        switch (type)
                        {
                            case ControlType.Attractive: icon.Image = AttractiveIconDisabledSelected; break;
                            case ControlType.Repulsive: icon.Image = RepulsiveIconDisabledSelected; break;
                            case ControlType.PushDown: icon.Image = PushDownIconDisabledSelected; break;
                            case ControlType.PushUp: icon.Image = PushUpIconDisabledSelected; break;
                        }
                    }
                    else
                    {
                        switch (type)
                        {
                            case ControlType.Attractive: icon.Image = AttractiveIconDisabled; break;
                            case ControlType.Repulsive: icon.Image = RepulsiveIconDisabled; break;
                            case ControlType.PushDown: icon.Image = PushDownIconDisabled; break;
                            case ControlType.PushUp: icon.Image = PushUpIconDisabled; break;
                        }
                    }
                }
            }
            else
            {
                icon.Image = InvisbleIcon;
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                SetIcon();
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the icon and registers it with the manager once, then puts the control into its
        /// hidden default state through ResetToNonExistant.
        /// </summary>
        public Control(Core core, Manager manager, int id)
        {
            this.core = core;

            icon = new ImageBox(manager);
            icon.Init();

            icon.Width = 26;
            icon.Height = 26;
            icon.Top = 0;
            icon.Left = 0;

            // The handler reads the id field at click time, so a later change to Id changes what
            // Core receives.
            icon.Click += new TomShane.Neoforce.Controls.EventHandler(icon_Click);

            manager.Add(icon);

            ResetToNonExistant(id);
        }
        #endregion

        #region Functions

        /// <summary>
        /// Goes through the property setters, so each step refreshes the icon. Because Visible is
        /// set to false before Enabled, the final image is InvisbleIcon. Position = Vector2.Zero
        /// places the icon at the play area's render corner, shifted back by half its size.
        /// </summary>
        public void ResetToNonExistant(int id)
        {
            this.id = id;

            Type = ControlType.Attractive;
            Visible = false;
            Enabled = true;

            Position = Vector2.Zero;
        }

        private void icon_Click(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            core.ClickControl(id);
        }

        /// <summary>
        /// The cast applies to the coordinate alone, before scaling, so the fractional part is
        /// dropped first. Subtracting half the icon size centres the icon; for example, X = 10.7
        /// gives 10 * PlayAreaToScreenScale + PlayAreaRenderRectangle.Left - 13.
        /// </summary>
        private void UpdatePosition()
        {
            icon.Left = (int)position.X * Const.PlayAreaToScreenScale + Const.PlayAreaRenderRectangle.Left - icon.Width / 2;
            icon.Top = (int)position.Y * Const.PlayAreaToScreenScale + Const.PlayAreaRenderRectangle.Top - icon.Height / 2;
        }
        #endregion
    }
}
