/*
 * Holds the position and velocity of each dot, and the count of dots the simulation moves and
 * draws, capped by MaxDots.
 */
using Microsoft.Xna.Framework;

namespace BlackAndWhiteBalance
{
    public struct Dot
    {
        public Vector2 velocity;
        public Vector2 position;
    }

    /// <summary>
    /// Starts at half of MaxDots, 73728 of 147456.
    /// </summary>
    public static class DotSystem
    {
        // Number of dots in the system currently
        // Treat this as num dots on display
        public static int numDots = 73728;
        /// <summary>
        /// Clamps into 0..MaxDots; for example 200000 becomes 147456 and -5 becomes 0.
        /// </summary>
        public static int NumDots { 
            set { 
                if (value < 0) {
                    numDots = 0;
                }
                else if (value > MaxDots)
                {
                    numDots = MaxDots;
                }
                else {
                    numDots = value; 
                }
            } 
        }
        public static int MaxDots
        {
            get { return 147456; }
        }
    }
}
