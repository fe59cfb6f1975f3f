/*
 * Static caches for UI assets: SVG icons keyed by lowercased name, decoded resource bitmaps keyed
 * by lowercased resource name, and project thumbnails keyed by file path or by project text.
 * Thumbnails are decoded in background tasks. Until a task finishes, placeholder resource bitmaps
 * are returned, so callers can poll on every frame. Only the icon cache is ever cleared, by
 * Initialize.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WorldCreator3.Util;

namespace WorldCreator3.UI.Skin
{
    [Localizable(false)]
    public static class UIContent
    {
        private static readonly Dictionary<string, SKPath> _svgs;
        private static readonly Dictionary<string, SKBitmap> _images;
        private static readonly Dictionary<string, ThumbnailLoader> _projThumbnails;

        /// <summary>
        /// One loader per key. A text-based loader decodes once. A file-based loader starts a new
        /// decode whenever the file's last write time changes.
        /// </summary>
        private class ThumbnailLoader
        {
            private Task<SKBitmap> projectThumbnail = null;
            private readonly string path;
            private readonly bool fromText;

            /// <summary>
            /// Starts at the DateTime default, so the first Load of a file-based loader starts a
            /// task.
            /// </summary>
            private DateTime lastmod;

            private bool run;

            public ThumbnailLoader(string path, bool fromText)
            {
                run = false;
                this.path = path;
                this.fromText = fromText;
            }

            public SKBitmap Load()
            {
                if (fromText)
                {
                    if (!run)
                    {
                        projectThumbnail?.ContinueWith(old => { old.Result?.Dispose(); });
                        projectThumbnail?.Result?.Dispose();
                        // The path argument is passed as task state and reaches GetThumbnailOPT as
                        // arg.
                        projectThumbnail = Task.Factory.StartNew(GetThumbnailOPT, path);
                        run = true;
                    }
                }
                else
                {
                    var lm = File.GetLastWriteTimeUtc(path);
                    if (lm != lastmod)
                    {
                        lastmod = lm;
                        projectThumbnail?.ContinueWith(old => { old.Result?.Dispose(); }) ;
                        // Reading Result blocks until the previous task ends, so its bitmap is
                        // disposed before the replacement task starts.
                        projectThumbnail?.Result?.Dispose();
                        projectThumbnail = Task.Factory.StartNew(GetThumbnailOPT, path);
                    }
                }

                // Placeholders are checked in this order: no task yet, task still running, then a
                // null result meaning decoding failed.
                if (projectThumbnail == null) return GetBitmap("WorldCreator3.Resources.Images.FileNew.png");
                if (!projectThumbnail.IsCompleted) return GetBitmap("WorldCreator3.Resources.Images.UIProjLoading.png");

                if (projectThumbnail?.Result == null) return GetBitmap("WorldCreator3.Resources.Images.ThumbError.png");
                else return projectThumbnail.Result;
            }

            /// <summary>
            /// The JSON is either the text itself or the project loaded from the path. It must
            /// contain File.Preview as base64 PNG data. Any exception gives null, which Load shows
            /// as the error image.
            /// </summary>
            private SKBitmap GetThumbnailOPT(object arg)
            {
                try
                {
                    var text = fromText ? (string)arg : WorldCreator.Properties.LoadProjectText((string)arg);

                    var root = Newtonsoft.Json.Linq.JObject.Parse(text);

                    var miniaturePath = root["File"]["Preview"];

                    var pngBytes = Convert.FromBase64String(miniaturePath.Value<string>());

                    return SKBitmap.Decode(pngBytes);
                }
                catch (Exception)
                {
                }

                return null;
            }
        }


        /// <summary>
        /// Failed loads are not cached, so a missing icon is read from disk again on every call.
        /// </summary>
        public static SKPath GetIcon(string icon)
        {
            if (icon != null && _svgs.TryGetValue(icon.ToLowerInvariant(), out var svg)) return svg;
            var path = Shape.SVG.FromFile(WorldCreator.DataPath + "UI\\Icons\\" + icon + ".svg");
            if (path != null) _svgs.Add(icon.ToLowerInvariant(), path);
            return path;
        }

        /// <summary>
        /// A null result from Decode is cached as null. An exception is logged but not cached, so
        /// the load is retried on the next call.
        /// </summary>
        public static SKBitmap GetBitmap(string filePath)
        {
            if (filePath == null) return null;
            if (_images.TryGetValue(filePath.ToLowerInvariant(), out var bitmap)) return bitmap;
            try
            {
                using var bytes = new SKMemoryStream(ResourceHelper.GetBytesFromResource(filePath));
                var ret = SKBitmap.Decode(bytes);
                _images.Add(filePath.ToLowerInvariant(), ret);
                return ret;

            }
            catch (Exception exception)
            {
                Logger.Log("Failed loading BitmapResQources " + filePath + ": ", exception, LogType.Error);
            }

            return null;
        }

        /// <summary>
        /// Not cached: every call decodes the file again.
        /// </summary>
        public static SKBitmap LoadBitmapFile(string filepath)
        {
            try
            {
                using var bytes = new SKFileStream(filepath);
                var ret = SKBitmap.Decode(bytes);
                return ret;

            }
            catch (Exception exception)
            {
                Logger.Log("Failed loading File " + filepath + ": ", exception, LogType.Error);
            }

            return null;
        }


        /// <summary>
        /// Shares its dictionary with the text-based lookup, so a path and a project text that are
        /// equal strings map to the same loader.
        /// </summary>
        public static SKBitmap GetProjectThumbnail(string path)
        {
            if (_projThumbnails.TryGetValue(path, out var bitmap)) return bitmap.Load();
            var ret = new ThumbnailLoader(path, false);
            _projThumbnails.Add(path, ret);
            return ret.Load();
        }

        public static SKBitmap GetProjectThumbnailFromText(string text)
        {
            if (_projThumbnails.TryGetValue(text, out var bitmap)) return bitmap.Load();
            var ret = new ThumbnailLoader(text, true);
            _projThumbnails.Add(text, ret);
            return ret.Load();
        }

        /// <summary>
        /// Only icons are cleared, and the cached paths are not disposed. Bitmaps and thumbnails
        /// stay cached.
        /// </summary>
        public static void Initialize()
        {
            _svgs.Clear();
        }

        static UIContent()
        {
            _svgs = new Dictionary<string, SKPath>();
            _images = new Dictionary<string, SKBitmap>();
            _projThumbnails = new Dictionary<string, ThumbnailLoader>();
        }
    }

}
