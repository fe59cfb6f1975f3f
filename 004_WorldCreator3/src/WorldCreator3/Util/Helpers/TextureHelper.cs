using System;
using Veldrid;

namespace WorldCreator3.Util.Helpers
{
    /// <summary>
    /// Gets some information relating to <see cref="Texture"/> objects.
    /// </summary>
    public static class TextureHelper
    {
        /// <summary>
        /// Returns how many mip-map levels an image with the specified width and height will have, assuming a full mip-chain.
        /// </summary>
        public static uint ComputeMipLevels(uint width, uint height)
        {
            // The largest side decides: 1024x512 gives 1 + 10 = 11 levels, and 300x200 gives 1 + 8
            // = 9.
            return 1u + (uint)Math.Floor(Math.Log(Math.Max(width, height), 2));
        }
    }
}
