/*
 * A Neoforce check box whose label keeps one colour in every state: setting TextColor writes the
 * value to the base control and to the disabled, enabled, focused, hovered and pressed text
 * colours of the skin's Control layer.
 */
using TomShane.Neoforce.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BlackAndWhiteBalance.CustomControls
{
    public class LANDENEXCheckBox : CheckBox
    {
        public LANDENEXCheckBox(Manager manager) : base(manager) {
            // Goes through the overriding setter, so the skin's per-state colours are replaced
            // with black from construction.
            TextColor = Color.Black;
        }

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
