using System.Collections.Generic;

namespace Veldrid
{
    /// <summary>
    /// A bindable array of textures for one array binding of a resource layout (its textureCount).
    /// Textures holds the bound ones in slot order; the slots past them up to Capacity take
    /// Fallback.
    /// </summary>
    public class TextureArray : BindableResource
    {
        public readonly List<Texture> Textures = new List<Texture>();
        public readonly int Capacity;
        public readonly Texture Fallback;

        public TextureArray(int capacity, Texture fallback)
        {
            Capacity = capacity;
            Fallback = fallback;
        }
    }
}
