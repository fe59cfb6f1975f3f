using Newtonsoft.Json;
using SkiaSharp;
using System.Numerics;
using Controls.Previews;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Texturing;
using WorldCreator3.Map;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util.Extensions;

#region

#endregion

namespace WorldCreator3.Settings
{
    /// <summary>
    /// Declares the dockable Minimap panel. Its only member is the Map property, which carries the
    /// Map attribute.
    /// </summary>
    [Category("Minimap", null, true, 0)]
    public class MiniMap
    {
        [Map]
        public object Map { get; }
    }
}
