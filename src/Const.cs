using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace BlackAndWhiteBalance
{
    public static class Const
    {
        public const int WindowWidth = 1024;           // Width of the window of the game
        public const int WindowHeight = 768;           // Height of the window of the game

        public const int PlayAreaDotWidth = 384;       // Width of the game in terms of 'dots'
        public const int PlayAreaDotHeight = 384;      // Height of the game in terms of 'dots'

        /// <summary>
        /// Each dot covers a 2x2 block of screen pixels, so 384 dots map to 768 pixels and fill
        /// PlayAreaRenderRectangle exactly.
        /// </summary>
        public const int PlayAreaToScreenScale = 2;
        public const int PlayAreaScreenSpaceWidth = PlayAreaDotWidth * PlayAreaToScreenScale;     // Width of the game in terms of pixels on the screen
        public const int PlayAreaScreenSpaceHeight = PlayAreaDotHeight * PlayAreaToScreenScale;   // Height of the game in terms of pixels on the screen

        /// <summary>
        /// Starts 256 pixels in from the left, so its right edge meets the 1024-wide window.
        /// </summary>
        public static Rectangle PlayAreaRenderRectangle = new Rectangle(256, 0, PlayAreaScreenSpaceWidth, PlayAreaScreenSpaceHeight);
        /// <summary>
        /// Packed ARGB as written straight into the play area texture.
        /// </summary>
        public const uint DotColour = 0xff000000;       // Colour used to render dots
        public const uint BGColour = 0xffffffff;        // Colour used to clear the background

        public const uint MaxControls = 100;           // Maximum number of controls the user can add to the game
    }
}
