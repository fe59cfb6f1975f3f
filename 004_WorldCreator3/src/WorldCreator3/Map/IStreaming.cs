using System;
using System.Collections.Generic;
using WorldCreator3.Core.Types;

namespace WorldCreator3.Map
{
    /// <summary>
    /// A source of map tiles, streamed for the areas that ask for them.
    /// </summary>
    public interface ITerrainBrowser
    {
        int TileSize { get; }
        bool Initialized { get; }
        bool IsValid { get; }
        bool IsRequestLimitReached { get; }
        /// <summary>
        /// Tiles asked for and not loaded yet: the requests waiting to be sent and those loading.
        /// </summary>
        int PendingTiles { get; }
        /// <summary>
        /// Requests waiting to be sent.
        /// </summary>
        int RequestedTiles { get; }
        /// <summary>
        /// Requests dropped before they finished because no area needed their tile any more.
        /// </summary>
        int AbortedTileRequests { get; }
        IStreamArea CreateStreamArea();
        /// <summary>
        /// Adds to tiles the loaded tiles that cover area (normalized map space) at zoom.
        /// </summary>
        void CollectTiles(RectF area, float zoom, List<ITile> tiles);
        void Update();
        void ClearAreas();
        void Invalidate();
    }

    /// <summary>
    /// An area of the map whose tiles are kept loaded.
    /// </summary>
    public interface IStreamArea
    {
        RectF Area { get; }
        bool Enabled { get; set; }
        int Priority { get; set; }
        event Action<IStreamArea> OnStreamingFinished;
        void Update(RectF area, float zoom);
        /// <summary>
        /// Asks for area's tiles at full resolution for an export; false when that is refused.
        /// </summary>
        bool RequestExport(RectF area, float zoom);
        void Destroy();
    }

    public interface ITile
    {
        RectF Area { get; }
        int ZoomLevel { get; }
        T GetData<T>() where T : ITileData;
    }

    public interface ITile<T> : ITile where T : ITileData
    {
    }
}
