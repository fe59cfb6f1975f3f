/*
 * Caches UserTexture objects by asset path, compared without regard to case, so repeated requests
 * share one instance; a null or blank path yields null.
 */
using System.Collections.Generic;
using Comparers;
using WorldCreator3.Settings;

namespace WorldCreator3.Util
{
    public class ContentManager
    {
        private Dictionary<string, UserTexture> textures;

        public UserTexture GetTexture(AssetPath path, bool srgb = false, bool onlyFirstChannel = false, PropertyChangedType changedType = PropertyChangedType.TextureSettingsChanged)
        {
            if (path == null || string.IsNullOrWhiteSpace(path.Path)) return null;

            // On a hit the srgb, channel and change-type arguments are ignored, so the values from
            // the first request stay in effect.
            if (textures.TryGetValue(path.Path, out UserTexture tex))
                return tex;

            UserTexture res = new UserTexture(path, srgb, onlyFirstChannel, changedType);
            textures.Add(path.Path, res);
            return res;
        }

        public ContentManager()
        {
            textures = new Dictionary<string, UserTexture>(new CaseInsensitiveEqualityComparer());
        }
    }
}
