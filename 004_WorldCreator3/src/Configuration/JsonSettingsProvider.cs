/*
 * Sets up three shared Newtonsoft.Json settings objects (project, resource pack and filtered) that
 * all use the same type-name binder, skip null properties and log-and-swallow serialization
 * errors. The static constructor reflects over the converter classes nested here. It adds one
 * instance of each to the resource-pack settings and another to the project settings. It also
 * wraps value-type targets in a nullable converter. Project converters share one ProjectContext
 * through their Tag property. ConfigureProject updates that context before project settings are
 * returned, so asset paths are rewritten against the project file and resolved from it. Most
 * converters store values as compact strings such as hex colors, comma lists, base64 of deflated
 * float bytes or a base64 JPEG thumbnail.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DeflateEncoding;
using Dispatch;
using Markers2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SkiaSharp;
using WorldCreator3.Core.Types.Collections;
using static WorldCreator3.Core.Types.Curve;
using WorldCreator3.Settings;
using WorldCreator3.ThirdParty;
using WorldCreator3.UI;
using WorldCreator3.UI.Skin;
using WorldCreator3.UI.Skin.Shading;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Serialization;

namespace Configuration;

internal static class JsonSettingsProvider
{
    /// <summary>
    /// Carries the Marker attribute so the static constructor's converter loop skips it; a single
    /// instance, _sh, is shared by every project converter that has a Tag property.
    /// </summary>
    [Marker]
    private class ProjectContext
    {
        /// <summary>
        /// Chooses the form ImportAssetPath returns: absolute, relative to the project folder, or
        /// the registered short name.
        /// </summary>
        public ProjectType ProjectType { get; set; }
        public ProjectType LastProjectType { get; set; }
        /// <summary>
        /// Maps the resolved full path of each asset to its unique lowercased short name; it is the
        /// dictionary handed to ConfigureProject, so entries added here are seen by the caller.
        /// </summary>
        public Dictionary<string, string> AssetPaths { get; set; }
        /// <summary>
        /// Path of the project file; its directory is the base for resolving relative asset paths
        /// on both write and read.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Registers an asset under its full path and returns how the path is stored in the
        /// project: absolute, relative to the project file's folder, or as the unique short name.
        /// Empty or whitespace input gives "". A path whose key is already registered is stored as
        /// it was the first time.
        /// </summary>
        public string ImportAssetPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return "";

            // Resolving against the project folder gives the same key however the asset was
            // referenced, so one file is registered once.
            var key = System.IO.Path.GetFullPath(path, System.IO.Path.GetDirectoryName(Path) ?? "");
            if (!AssetPaths.ContainsKey(key))
            {
                var s = "";

                var fn = s + System.IO.Path.GetFileName(key);
                // Short name example: "Rock.PNG" becomes "rock.png"; if another asset already has
                // that value, the loop tries "rock0.png", then "rock1.png" and so on until a free
                // one is found.
                var name = fn.ToLowerInvariant();
                var extension = System.IO.Path.GetExtension(name);
                name = System.IO.Path.GetFileNameWithoutExtension(name);

                var k = fn.ToLowerInvariant();
                for (var j = 0; AssetPaths.ContainsValue(k); j++) k = name + j + extension;

                // An asset under the system temp folder is copied into Resources next to the
                // project file, and both key and path then point at the copy; if the copy throws,
                // for instance because the target file exists, it is logged and the temp path is
                // kept.
                var isAfterClone = key.Contains(System.IO.Path.GetTempPath());
                if (isAfterClone)
                    try
                    {
                        var finalDir = System.IO.Path.GetDirectoryName(Path) + "/Resources/";
                        // Creating the Unsorted subfolder also creates Resources itself, which the
                        // File.Copy below needs.
                        System.IO.Directory.CreateDirectory(finalDir + "/Unsorted/");

                        var finalPath = finalDir + k;
                        File.Copy(key, finalPath);

                        path = key = finalPath;
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Failed to relocate file after New-Project-Cloning.", e, LogType.Error);
                    }

                AssetPaths.Add(key, k);
            }

            // Returns the full path of path, which is the relocated copy when the temp-folder
            // branch succeeded.
            if (ProjectType == ProjectType.WorkingFileAbsolutePaths)
                return System.IO.Path.GetFullPath(path, System.IO.Path.GetDirectoryName(Path) ?? "");

            // Example: project "/w/p.json" and asset "/w/tex/a.png" give "tex/a.png".
            if (ProjectType == ProjectType.WorkingFileRelativePaths)
                return System.IO.Path.GetRelativePath(System.IO.Path.GetDirectoryName(Path) ?? "", path);

            // Any other project type stores just the registered short name.
            return AssetPaths[key];
        }
    }

    /// <summary>
    /// Stores an AssetPath as one JSON string; with Tag set, writing goes through ImportAssetPath
    /// and reading resolves the path against the project folder, while the resource-pack instances
    /// have a null Tag and keep paths as written.
    /// </summary>
    private class AssetPathConverter : JsonConverter<AssetPath>
    {
        /// <summary>
        /// Assigned by the static constructor through reflection on the property name, for the
        /// project-settings instance only.
        /// </summary>
        public ProjectContext Tag { get; set; }

        /// <summary>
        /// A resource path is written with a leading ":" and bypasses the import step. Import
        /// settings are appended after a "<" as base64 of their JSON form, so the whole asset stays
        /// a single JSON string.
        /// </summary>
        public override void WriteJson(JsonWriter writer, AssetPath value, JsonSerializer serializer)
        {
            string path;

            // Non-resource paths go through the project context, so the written text depends on
            // its ProjectType; resource paths keep their ":" marker and are never registered.
            if (Tag != null && value?.Path != null && !value.IsResource)
                path = Tag.ImportAssetPath(value?.Path);
            else
                path = (value.IsResource ? ":" : "") + value.Path;

            if (value?.RawImportSettings != null)
            {
                path += "<";
                path += Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Helper.SerializeWc(value.RawImportSettings)));
            }
            writer.WriteValue(path);
        }

        private RawImportSettings DeserializeArgs(string file)
        {
            // The '<' search starts at index 1. In "a.png<..." it is found at 5, and everything
            // after it is base64 JSON for the import settings; a string with no '<' past the first
            // character gives null.
            if (file.Length <= 1) return null;
            var id = file.IndexOf('<', 1);
            if (id <= 0) return null;

            // Bad base64 or JSON throws here and ends up in ReadJson's catch, which logs and
            // returns an empty AssetPath.
            var json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(file.Substring(id + 1)));

            var s = Helper.DeserializeWc<RawImportSettings>(json);

            return s;
        }

        public override AssetPath ReadJson(JsonReader reader, Type objectType, AssetPath existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                var file = reader.Value as string;

                // A non-string token, including JSON null, yields an empty AssetPath rather than
                // null.
                if (file == null)
                    return new AssetPath("");

                var importSettings = DeserializeArgs(file);

                // fullPath is the end index of the path part, before any import settings.
                var fullPath = file.IndexOf('<');
                if (fullPath < 0) fullPath = file.Length;
                // Resource example: ":ui/a.png<..." gives "ui/a.png" as a resource, with no folder
                // resolution.
                if (file.StartsWith(':')) return new AssetPath(file[1..fullPath], true, importSettings);

                file = file.Substring(0, fullPath);
                // Absolute, relative and short-name forms are all resolved against the project
                // folder; a short name becomes a file directly in that folder.
                if (Tag != null) file = System.IO.Path.GetFullPath(file, System.IO.Path.GetDirectoryName(Tag.Path) ?? "");
                return new AssetPath(file, false, importSettings);
            }
            catch (Exception)
            {
                Logger.Log("Reading of Property with path " + reader.Path + " failed.", LogType.Error);
            }

            return new AssetPath("");
        }
    }

    /// <summary>
    /// Writes an object with "P" for the path and "SP" for the base64 of the preset text, and reads
    /// the same shape back through SubstanceTextureSet.Load.
    /// </summary>
    private class SubstanceTextureSetConverter : JsonConverter<SubstanceTextureSet>
    {
        public ProjectContext Tag { get; set; }

        public override void WriteJson(JsonWriter writer, SubstanceTextureSet value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("P");
            // Without a project context the path is written as is; with one it is registered and
            // stored in the project's form.
            if (Tag == null) writer.WriteValue(value?.Path ?? "");
            else writer.WriteValue(Tag?.ImportAssetPath(value?.Path));

            // The preset comes from the package's first instance; with no instances it stays null
            // and "SP" is written as null.
            var preset = value?.Package.GetInstances()?.FirstOrDefault()?.SavePreset();
            if (preset != null) preset = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(preset));

            writer.WritePropertyName("SP");
            writer.WriteValue(preset);

            writer.WriteEndObject();
        }

        public override SubstanceTextureSet ReadJson(JsonReader reader, Type objectType, SubstanceTextureSet existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                string path = null;
                string preset = null;
                if (reader.TokenType == JsonToken.StartObject)
                {
                    // Walks the object by tokens: on a known property name ReadAsString moves to
                    // its value and the loop continues; for any other name one extra Read passes
                    // its value token.
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.EndObject) break;
                        switch (reader.Value)
                        {
                            case "P":
                                path = reader.ReadAsString();
                                continue;
                            case "SP":
                                preset = reader.ReadAsString();
                                continue;
                        }

                        reader.Read();
                    }
                }

                if (preset != null) preset = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(preset));

                // Paths read here are resolved against the project folder, with a trailing "/" on
                // the base.
                if (Tag != null && path != null) path = System.IO.Path.GetFullPath(path, System.IO.Path.GetDirectoryName(Tag.Path) + "/");

                return SubstanceTextureSet.Load(path, preset);
            }
            catch (Exception e)
            {
                Logger.Log("Reading of Property Path failed.", e, LogType.Error);
            }

            // On any failure the value already on the target is kept.
            return existingValue;
        }
    }

    /// <summary>
    /// Applies to List&lt;float&gt;, List&lt;ControlPoint&gt; and their subclasses, writing each
    /// item through the serializer so item converters still apply.
    /// </summary>
    public class ListConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            var arr = value as System.Collections.IList;
            foreach (var val in arr) serializer.Serialize(writer, val);
            writer.WriteEndArray();
        }

        /// <summary>
        /// Without the Clear, Populate would append the stored items after the defaults already in
        /// the list, duplicating them on every load. The existing instance is refilled rather than
        /// replaced, but read-only lists are populated without clearing. With no list, a new one of
        /// the asked type is filled, and a null token gives null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (existingValue != null)
            {
                var existingList = (System.Collections.IList)existingValue;
                if (!existingList.IsReadOnly) existingList.Clear();
                serializer.Populate(reader, existingValue);

                return existingValue;
            }

            // Activator needs a public parameterless constructor on the list type; the new list
            // then goes through the branch above.
            return reader.TokenType == JsonToken.Null ? null : ReadJson(reader, objectType, Activator.CreateInstance(objectType), serializer);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(List<Single>).IsAssignableFrom(objectType) || typeof(List<ControlPoint>).IsAssignableFrom(objectType);
        }
    }

    /// <summary>
    /// Writes a shading with InheritValues switched off and reads it by populating in place.
    /// </summary>
    public class UIShadingConverter : JsonConverter
    {
        /// <summary>
        /// While false, CanConvert rejects UIShading, so the nested Serialize on the same value
        /// uses the default contract instead of re-entering this converter endlessly.
        /// </summary>
        private bool _attributingEnabled = true;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            _attributingEnabled = false;
            var tmp = value as UIShading;
            // InheritValues is off only while the value is written and is set to true again
            // afterwards.
            tmp!.InheritValues = false;
            serializer.Serialize(writer, value, value.GetType());
            tmp.InheritValues = true;
            _attributingEnabled = true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Populating the existing shading keeps any members the JSON does not mention.
            var ctrl = existingValue as UIShading ?? new UIShading();
            serializer.Populate(reader, ctrl);
            return ctrl;
        }

        public override bool CanConvert(Type objectType)
        {
            return _attributingEnabled && objectType == typeof(UIShading);
        }
    }

    /// <summary>
    /// Written as a plain string array; reading is not supported and throws NotSupportedException.
    /// </summary>
    public class EventListConverter : JsonConverter<EventList<string>>
    {
        public override void WriteJson(JsonWriter writer, EventList<string> value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value.ToArray());
        }

        public override EventList<string> ReadJson(JsonReader reader, Type objectType, EventList<string> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public class FloatArrayConverter : JsonConverter<float[]>
    {
        public override void WriteJson(JsonWriter writer, float[] value, JsonSerializer serializer)
        {
            // Raw float memory, 4 bytes per value, is deflated and base64-encoded; 3 floats give
            // 12 bytes before compression, in the machine's byte order.
            var buffer = new byte[value.Length * 4];
            Buffer.BlockCopy(value, 0, buffer, 0, buffer.Length);
            var text = DeflateCodec.CompressToBase64(buffer);
            writer.WriteValue(text);
        }

        public override float[] ReadJson(JsonReader reader, Type objectType, float[] existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var buffer = DeflateCodec.DecompressFromBase64(reader.Value as string);
            // A null result from DecompressFromBase64 gives a null array; otherwise the byte count
            // divided by 4 sets the length.
            if (buffer == null) return null;

            var arr = new float[buffer.Length / 4];

            Buffer.BlockCopy(buffer, 0, arr, 0, buffer.Length);

            return arr;
        }
    }

    public class EventDictionaryConverter : JsonConverter
    {
        /// <summary>
        /// Only the private "internalDict" field of an EventDictionary is written. The wrapper type
        /// must keep a field by that name, or GetField returns null and this throws.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var t = value.GetType();
            var f = t.GetField("internalDict", System.Reflection.BindingFlags.Instance |
                                             System.Reflection.BindingFlags.NonPublic);
            var dict = f.GetValue(value);
            serializer.Serialize(writer, dict);
        }

        /// <summary>
        /// Fills the private dictionary of an existing instance, or of a new one made with its
        /// parameterless constructor, and returns the wrapper.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var f = objectType.GetField("internalDict", System.Reflection.BindingFlags.Instance |
                                                      System.Reflection.BindingFlags.NonPublic);

            var obj = existingValue ?? Activator.CreateInstance(objectType);
            var dict = f.GetValue(obj);

            serializer.Populate(reader, dict);

            return obj;
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches every closed EventDictionary<,> type.
            return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(EventDictionary<,>);
        }
    }

    /// <summary>
    /// Stored as the array of its elements, each written by UIGradientElementConverter; reading
    /// reuses the existing gradient when there is one and replaces its elements through Set.
    /// </summary>
    public class UIGradientConverter : JsonConverter<UIGradient>
    {
        public override void WriteJson(JsonWriter writer, UIGradient value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value.GetElements());
        }

        public override UIGradient ReadJson(JsonReader reader, Type objectType, UIGradient existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var obj = hasExistingValue ? existingValue : new UIGradient();
            obj.Set(serializer.Deserialize<UIGradientElement[]>(reader));

            return obj;
        }
    }

    private class IntConverter : JsonConverter<int>
    {
        public override void WriteJson(JsonWriter writer, int value, JsonSerializer s)
        {
            writer.WriteValue(value);
        }

        /// <summary>
        /// Newtonsoft reports JSON integers as long and decimals as double; both are cast, so 2.9
        /// gives 2 and -2.9 gives -2. Strings, null and other tokens keep the existing value.
        /// </summary>
        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value is long l)
                return (int)l;
            if (reader.Value is double d)
                return (int)d;

            return existingValue;
        }
    }

    private class StringConverter : JsonConverter<string>
    {
        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            // Blank or whitespace text is written as JSON null, and reading turns any non-string
            // token back into "", so "  " is stored as null and reads back as "".
            writer.WriteValue(string.IsNullOrWhiteSpace(value) ? null : value);
        }

        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return reader.Value as string ?? "";
        }
    }

    /// <summary>
    /// Maps events to handler names by event name, omitting empty handlers; on read, names are
    /// looked up as public events of WorldCreator3.UI.Control, and names not found there are
    /// dropped.
    /// </summary>
    private class EventHandlerMapConverter : JsonConverter<Dictionary<System.Reflection.EventInfo, string>>
    {
        public override void WriteJson(JsonWriter writer, Dictionary<System.Reflection.EventInfo, string> value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var item in value)
            {
                if (string.IsNullOrWhiteSpace(item.Value))
                    continue;

                writer.WritePropertyName(item.Key.Name);
                writer.WriteValue(item.Value);
            }

            writer.WriteEndObject();
        }

        public override Dictionary<System.Reflection.EventInfo, string> ReadJson(JsonReader reader, Type objectType, Dictionary<System.Reflection.EventInfo, string> existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var obj = JToken.Load(reader);
            var dict = obj.ToObject<Dictionary<string, string>>();
            var dic2 = new Dictionary<System.Reflection.EventInfo, string>();
            foreach (var kv in dict)
            {
                var evt = typeof(WorldCreator3.UI.Control).GetEvent(kv.Key);
                if (evt != null) dic2.Add(evt, kv.Value);
            }

            return dic2;
        }
    }

    private class SKColorConverter : JsonConverter<SKColor>
    {
        public override void WriteJson(JsonWriter writer, SKColor value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToHexString());
        }

        public override SKColor ReadJson(JsonReader reader, Type objectType, SKColor existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                // A missing or unparsable value is logged and yields default(SKColor), with all
                // channels zero.
                return (reader.Value as string).ToSKColor();
            }
            catch (Exception)
            {
                Logger.Log("Reading of Property " + reader.Path + " failed.", LogType.Error);
            }

            return default;
        }
    }

    private class MarginConverter : JsonConverter<WorldCreator3.UI.Margin>
    {
        public override void WriteJson(JsonWriter writer, WorldCreator3.UI.Margin value, JsonSerializer serializer)
        {
            // Invariant culture keeps "." as the decimal mark in any locale: left 1.5, top 0,
            // right 2, bottom 4 gives "1.5,0,2,4".
            writer.WriteValue(FormattableString.Invariant($"{value.Left},{value.Top},{value.Right},{value.Bottom}"));
        }

        public override WorldCreator3.UI.Margin ReadJson(JsonReader reader, Type objectType, WorldCreator3.UI.Margin existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                // Empty entries are removed, so "1,,2,3,4" reads as 1, 2, 3, 4; fewer than four
                // numbers throws, is logged and yields the default margin, and extra entries are
                // ignored.
                var s = (reader.Value as string).Split(',', StringSplitOptions.RemoveEmptyEntries);
                return new WorldCreator3.UI.Margin(
                    Convert.ToSingle(s[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(s[1], CultureInfo.InvariantCulture),
                    Convert.ToSingle(s[2], CultureInfo.InvariantCulture),
                    Convert.ToSingle(s[3], CultureInfo.InvariantCulture)
                );
            }
            catch (Exception)
            {
                Logger.Log("Reading of Property " + reader.Path + " failed.", LogType.Error);
            }

            return default;
        }
    }

    /// <summary>
    /// Writes a fresh render of the scene as a 240x135 JPEG in base64 under "b64"; on read, an
    /// empty value falls back to the "no_world" bitmap.
    /// </summary>
    private class ProjectThumbnailConverter : JsonConverter<ProjectThumbnail>
    {
        public override void WriteJson(JsonWriter writer, ProjectThumbnail value, JsonSerializer serializer)
        {
            try
            {
                const int width = 240;
                const int height = 135;
                const float ratio = (float)width / height;

                // The screenshot is taken after the scene renders and before the UI renders,
                // inside the renderer's Begin/End pair.
                WorldCreator3.WorldCreator.Renderer.Begin();
                WorldCreator3.WorldCreator.SceneView.Render();
                using var image = WorldCreator3.WorldCreator.SceneView.CreateScreenshot(false);
                WorldCreator3.WorldCreator.RenderUI();
                WorldCreator3.WorldCreator.Renderer.End();

                using var target = SKImage.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Opaque, SKColorSpace.CreateSrgb()));

                var imageRatio = (float)image.Width / image.Height;

                // Crops the largest centred 16:9 area. A 1920x1200 shot (ratio 1.6) gives scale
                // 1920/240 = 8, clip 1920x1080, srcX 0, srcY 60. A 2560x1080 shot gives scale
                // 1080/135 = 8, clip 1920x1080, srcX 320, srcY 0.
                var scale = imageRatio > ratio ? (float)image.Height / height : (float)image.Width / width;
                var clipWidth = (width * scale).FloorInt();
                var clipHeight = (height * scale).FloorInt();
                var srcX = (image.Width - clipWidth) / 2;
                var srcY = (image.Height - clipHeight) / 2;

                var area = new SKRectI
                {
                    Left = srcX,
                    Top = srcY,
                    Right = srcX + clipWidth,
                    Bottom = srcY + clipHeight
                };

                using var sub = image.Subset(area);
                // Resamples the cropped area into the 240x135 target, which is then encoded as
                // JPEG at quality 90.
                sub.ScalePixels(target.PeekPixels(), SKFilterQuality.High);
                using var png = target.Encode(SKEncodedImageFormat.Jpeg, 90);
                
                var b64 = Convert.ToBase64String(png.AsSpan(), Base64FormattingOptions.None);
                
                writer.WriteStartObject();
                writer.WritePropertyName("b64");
                writer.WriteValue(b64);
                writer.WriteEndObject();
            }
            catch (Exception)
            {
                Logger.Log("Writing of project thumbnail failed.", LogType.Error);
                // Writes an empty "b64" on failure so the JSON stays well-formed and reading later
                // falls back to the placeholder bitmap.
                writer.WriteStartObject();
                writer.WritePropertyName("b64");
                writer.WriteValue("");
                writer.WriteEndObject();
            }
        }

        public override ProjectThumbnail ReadJson(JsonReader reader, Type objectType, ProjectThumbnail existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                string str = null;
                if (reader.TokenType == JsonToken.StartObject)
                {
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.EndObject) break;
                        switch (reader.Value)
                        {
                            case "b64":
                                str = reader.ReadAsString();
                                continue;
                        }

                        reader.Read();
                    }
                }

                SKBitmap bitmap;

                if (!string.IsNullOrWhiteSpace(str))
                {
                    var arr2 = Convert.FromBase64String(str);
                    bitmap = SKBitmap.Decode(arr2);
                }
                else
                    bitmap = UIContent.GetBitmap("no_world");

                return new ProjectThumbnail(bitmap);
            }
            catch (Exception e)
            {
                Logger.Log("Reading of project thumbnail failed.", e, LogType.Error);
            }

            // A read failure is logged and gives a null thumbnail.
            return null;
        }
    }

    private class SKPointConverter : JsonConverter<SKPoint>
    {
        public override void WriteJson(JsonWriter writer, SKPoint value, JsonSerializer serializer)
        {
            // Written as "x,y" in invariant culture; fewer than two numbers on read is logged and
            // yields (0,0).
            writer.WriteValue(FormattableString.Invariant($"{value.X},{value.Y}"));
        }

        public override SKPoint ReadJson(JsonReader reader, Type objectType, SKPoint existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                var s = (reader.Value as string).Split(',', StringSplitOptions.RemoveEmptyEntries);
                return new SKPoint(
                    Convert.ToSingle(s[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(s[1], CultureInfo.InvariantCulture)
                );
            }
            catch (Exception)
            {
                Logger.Log("Reading of Property " + reader.Path + " failed.", LogType.Error);
            }

            return default;
        }
    }

    /// <summary>
    /// Applies to every enum type, since each is assignable to System.Enum, and writes the member
    /// name as text.
    /// </summary>
    private class EnumConverter : JsonConverter<Enum>
    {
        public override void WriteJson(JsonWriter writer, Enum value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override Enum ReadJson(JsonReader reader, Type objectType, Enum existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                // Parsing ignores case; a name that does not parse, or a non-string token, keeps
                // the existing value.
                if (Enum.TryParse(objectType, reader.Value as string, true, out var res))
                    return res as Enum;
            }
            catch (Exception)
            {
                Logger.Log("Reading of Property " + reader.Path + " failed.", LogType.Error);
                return existingValue;
            }

            return existingValue;
        }
    }

    private class UIGradientElementConverter : JsonConverter<UIGradientElement>
    {
        public override void WriteJson(JsonWriter writer, UIGradientElement value, JsonSerializer serializer)
        {
            // Written as "color,position" with the position in invariant culture.
            writer.WriteValue(value.Color.ToHexString() + "," + value.Position.ToString(CultureInfo.InvariantCulture));
        }

        public override UIGradientElement ReadJson(JsonReader reader, Type objectType, UIGradientElement existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                // A value with no comma throws on s[1]; it is logged, and the existing element is
                // kept.
                var s = (reader.Value as string).Split(',', StringSplitOptions.None);
                return new UIGradientElement(s[0].ToSKColor(), Convert.ToSingle(s[1], CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                Logger.Log("Reading of Property " + reader.Path + " failed.", LogType.Error);
            }

            return existingValue;
        }
    }

    private static JsonSerializerSettings projectSettings;

    /// <summary>
    /// Points the shared context at this project and returns the same project settings object each
    /// time, so it must be called before each project read or write, and a later call replaces the
    /// earlier configuration for all users of those settings.
    /// </summary>
    public static JsonSerializerSettings ConfigureProject(
        string path,
        ProjectType type,
        ProjectType lastType,
        Dictionary<string, string> assetPaths
    )
    {
        _sh.ProjectType = type;
        _sh.LastProjectType = lastType;
        _sh.Path = path;
        _sh.AssetPaths = assetPaths;

        return projectSettings;
    }

    private static JsonSerializerSettings resourcePackSettings;

    /// <summary>
    /// These carry their own converter instances with no Tag, so asset paths are written and read
    /// without project rewriting.
    /// </summary>
    public static JsonSerializerSettings GetDefaultSettings()
    {
        return resourcePackSettings;
    }

    private static JsonSerializerSettings conditionSettings;

    /// <summary>
    /// The same settings object is returned on every call, so each call also changes the resolver
    /// seen through references returned earlier.
    /// </summary>
    public static JsonSerializerSettings GetFilteredSettings(Func<JsonProperty, bool> shouldSerializeDefault)
    {
        conditionSettings.ContractResolver = new DynamicContractResolver(shouldSerializeDefault);
        return conditionSettings;
    }

    /// <summary>
    /// Marking the error handled makes Newtonsoft log and skip the failing member instead of
    /// aborting the whole read or write.
    /// </summary>
    internal static void OnSerializationError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
    {
        Logger.Log(args.ToString(), args.ErrorContext.Error, LogType.Error);
        args.ErrorContext.Handled = true;
    }

    /// <summary>
    /// Static field initializers run before the static constructor body, so _sh already exists when
    /// it is assigned to the Tag properties below.
    /// </summary>
    private static readonly ProjectContext _sh = new();

    static JsonSettingsProvider()
    {
        projectSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new UINameBinder(),
            NullValueHandling = NullValueHandling.Ignore,
            Error = OnSerializationError
        };

        resourcePackSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new UINameBinder(),
            NullValueHandling = NullValueHandling.Ignore,
            Error = OnSerializationError
        };

        conditionSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new UINameBinder(),
            NullValueHandling = NullValueHandling.Ignore,
            Error = OnSerializationError
        };

        foreach (var nested in typeof(JsonSettingsProvider).GetTypeInfo().DeclaredNestedTypes)
        {
            // Skips ProjectContext through its marker and NullableValueConverter because it is an
            // open generic type.
            if (nested.GetCustomAttributes(typeof(MarkerAttribute), true).Length > 0) continue;
            if (nested.ContainsGenericParameters) continue;

            // t2 is the T of a JsonConverter<T> base; converters that derive from the non-generic
            // JsonConverter get null.
            var t2 = nested.BaseType!.GenericTypeArguments.Length > 0
                ? nested.BaseType.GenericTypeArguments[0]
                : null;

            // Separate instances are made for each settings object so that only the project copy
            // gets the shared context; the Tag property exists on the asset-path and Substance
            // converters.
            resourcePackSettings.Converters.Add((JsonConverter)Activator.CreateInstance(nested));
            JsonConverter jsonConverter = ((JsonConverter)Activator.CreateInstance(nested));
            projectSettings.Converters.Add(jsonConverter);
            jsonConverter?.GetType().GetProperty(nameof(AssetPathConverter.Tag))?.SetValue(jsonConverter, _sh);
            // Value-type targets such as int, SKColor and SKPoint also get a wrapper for their
            // nullable form; reference-type targets, System.Enum and non-generic converters do
            // not.
            if (t2 is not { IsValueType: true }) continue;

            // The closed wrapper type is valid only because each such converter derives from
            // JsonConverter<t2> and has a parameterless constructor.
            var t = typeof(NullableValueConverter<,>).MakeGenericType(nested, t2);

            resourcePackSettings.Converters.Add((JsonConverter)Activator.CreateInstance(t));
            projectSettings.Converters.Add(jsonConverter = (JsonConverter)Activator.CreateInstance(t));
            // The wrapper type has no Tag property, so this lookup finds nothing and sets nothing.
            jsonConverter?.GetType().GetProperty(nameof(AssetPathConverter.Tag))?.SetValue(jsonConverter, _sh);
        }
    }

    /// <summary>
    /// Wraps a value-type converter so TValue? members use it: null is written as JSON null and
    /// anything else goes to the inner converter.
    /// </summary>
    private class NullableValueConverter<TConverter, TValue> : JsonConverter<TValue?>
        where TConverter : JsonConverter<TValue>, new()
        where TValue : struct
    {
        private readonly TConverter _converter = new TConverter();

        public override void WriteJson(JsonWriter writer, TValue? value, JsonSerializer serializer)
        {
            if (value != null) _converter.WriteJson(writer, value.Value, serializer);
            else
                writer.WriteValue(value);
        }

        public override TValue? ReadJson(JsonReader reader, Type objectType, TValue? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Reading never yields null: a null token is passed to the inner converter with the
            // existing value or a default TValue. With IntConverter and no existing value, a JSON
            // null reads back as 0.
            return _converter.ReadJson(reader, objectType, existingValue ?? new TValue(), hasExistingValue, serializer);
        }
    }
}
