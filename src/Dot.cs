using Microsoft.Xna.Framework;

namespace BlackAndWhiteBalance
{
    /// <summary>
    /// a cirlce on the screen
    /// </summary>
    public struct Dot
    {
        #region Fields
        #region Position Vector
        /// <summary>
        /// dot's center coordinate position
        /// </summary>
        public Vector2 position;
        #endregion

        #region Velocity Vector
        /// <summary>
        /// dot's velocity 
        /// </summary>
        public Vector2 velocity;
        #endregion
        #endregion
    }
}
