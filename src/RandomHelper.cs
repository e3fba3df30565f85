/*
 * Holds one shared generator, seeded from the current tick count cast to Int32.
 */
using System;

namespace BlackAndWhiteBalance
{
    public static class RandomHelper
    {
        #region Vars
        public static Random rand = new Random((Int32)DateTime.Now.Ticks);
        #endregion
    }
}
