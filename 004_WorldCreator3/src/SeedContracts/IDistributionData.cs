using System.Collections.Generic;
using Veldrid;

namespace SeedContracts
{
    /// <summary>
    /// A distribution that brings its own textures. Its slots in the texture array follow one
    /// another in tree order, TextureCount at a time.
    /// </summary>
    public interface IDistributionData
    {
        int TextureCount { get; }
        IEnumerable<Texture> GetTextures();
    }
}
