/*
 * A Neoforce label that starts with black, top-left aligned text and keeps one text colour in
 * every control state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TomShane.Neoforce.Controls;

namespace BlackAndWhiteBalance.CustomControls
{
    public class LANDENEXLabel : Label
    {
        public LANDENEXLabel(Manager manager)
            : base(manager)
        {
            TextColor = Color.Black;
            Alignment = Alignment.TopLeft;
        }

        /// <summary>
        /// Besides setting the base colour, the value is copied into all five state colours of the
        /// skin's "Control" layer, so disabled, focused, hovered and pressed text all draw in the
        /// same colour.
        /// </summary>
        public override Color TextColor
        {
            set
            {

                base.TextColor = value;
                
                Skin.Layers["Control"].Text.Colors.Disabled = value;
                Skin.Layers["Control"].Text.Colors.Enabled = value;
                Skin.Layers["Control"].Text.Colors.Focused = value;
                Skin.Layers["Control"].Text.Colors.Hovered = value;
                Skin.Layers["Control"].Text.Colors.Pressed = value;
            }
        }
    }
}
