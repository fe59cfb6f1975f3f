/*
 * Holds a skin: named draw elements and styles under case-insensitive keys, plus one shape file
 * and one shading file, all kept cross-linked. Setting ShapeFileName or ShadingFileName either
 * loads a fresh file next to the skin's own file or takes one from the asset loader, then
 * subscribes to that file's change event and relinks. Any change to either file also runs
 * RefreshLinks, where every draw element and style resolves its names against this skin. Set
 * FilePath and LoadNewShapeAndShadingInstance before the file names, since the setters read both.
 * The static helpers compare, copy and populate objects through JSON round trips with the default
 * settings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using Comparers;
using Configuration;
using UIAssets;
using WorldCreator3.Core.Types.Collections;
using WorldCreator3.Util;

namespace WorldCreator3.UI
{
    public class UISkin : WCFile
    {
        /// <summary>
        /// Plain names as stored in JSON; shapeFile and shadingFile hold the files resolved from
        /// them.
        /// </summary>
        private string shapeFileName, shadingFileName;
        private UIShapeFile shapeFile;
        private UIShadingFile shadingFile;

        /// <summary>
        /// When setting this the shapeFile will be set to the file with this name
        /// </summary>
        public string ShapeFileName
        {
            get => shapeFileName;
            set
            {
                // Unsubscribes the old file so that its later changes no longer relink this skin.
                if (shapeFile != null)
                    shapeFile.OnFileChanged -= ShapeFileChanged;
                shapeFileName = value;
                if (LoadNewShapeAndShadingInstance)
                {
                    // With FilePath "skins/dark.json" and the name "base", the path becomes
                    // "skins/base.shape.json".
                    shapeFile = new UIShapeFile()
                    {
                        FilePath = Path.GetDirectoryName(this.FilePath) + "/" + shapeFileName + ".shape.json",
                    };
                    shapeFile.Load();
                }
                else
                    shapeFile = UIAssetLoader.Get.GetShapeFile(value);
                // The null checks let a null result leave shapeFile null without throwing in this
                // setter.
                if (shapeFile != null)
                    shapeFile.OnFileChanged += ShapeFileChanged;
                if (AutoReload)
                    shapeFile?.Load();
                // Relinks because draw elements and styles resolve their references through this
                // skin.
                RefreshLinks();
            }
        }

        /// <summary>
        /// When setting this the shadeFile will be set to the file with this name
        /// </summary>
        public string ShadingFileName
        {
            get => shadingFileName;
            set
            {
                if (shadingFile != null)
                    shadingFile.OnFileChanged -= ShadingFileChanged;
                shadingFileName = value;
                if (LoadNewShapeAndShadingInstance)
                {
                    // Same scheme as the shape file, with the ".shading.json" suffix.
                    shadingFile = new UIShadingFile()
                    {
                        FilePath = Path.GetDirectoryName(this.FilePath) + "/" + shadingFileName + ".shading.json",
                    };
                    shadingFile.Load();
                }
                else
                    shadingFile = UIAssetLoader.Get.GetShadingFile(value);
                if (shadingFile != null)
                    shadingFile.OnFileChanged += ShadingFileChanged;
                if (AutoReload)
                    shadingFile?.Load();
                RefreshLinks();
            }
        }

        /// <summary>
        /// When setting this to true, UIShading and UIShapes won't be linked to files but a new instance is created for each skin.
        /// When refreshing SkinFile they are also reloaded from file
        /// </summary>
        [JsonIgnore]
        public bool LoadNewShapeAndShadingInstance { get; set; }

        /// <summary>
        /// Case-insensitive keys make "Button" and "button" the same entry.
        /// </summary>
        [JsonProperty(Order = 2)]
        public EventDictionary<string, UIDrawElement> DrawElements { get; } = new(new Ordering.CaseInsensitiveComparer());

        [JsonProperty(Order = 3)]
        public EventDictionary<string, UIStyle> Styles { get; } = new(new Ordering.CaseInsensitiveComparer());

        [JsonIgnore]
        public UIShapeFile ShapeFile { get => shapeFile; }

        [JsonIgnore]
        public UIShadingFile ShadingFile { get => shadingFile; }

        private void ShadingFileChanged(WCFile obj)
        {
            RefreshLinks();
        }

        private void ShapeFileChanged(WCFile obj)
        {
            RefreshLinks();
        }

        /// <summary>
        /// Despite its name, usedDrawElements starts as every draw element and collects the unused
        /// ones: names any style lists are removed first. Each pass then takes every element no
        /// longer in the set and removes its transition targets from the set, repeating until a
        /// pass changes nothing. So if a style uses A, A transitions to B and B to C, then B and C
        /// are kept, while an unreferenced D is deleted.
        /// </summary>
        public void RemoveUnused()
        {
            RefreshLinks();
            var usedDrawElements = new HashSet<string>(DrawElements.Keys, new CaseInsensitiveEqualityComparer());

            foreach (var style in Styles)
            {
                foreach (var element in style.Value.DrawElements)
                {
                    usedDrawElements.Remove(element);
                }
            }

            bool changed;
            do
            {
                changed = false;
                foreach (var element in DrawElements)
                {
                    if (usedDrawElements.Contains(element.Key))
                        continue;
                    foreach (var transition in element.Value.Transitions)
                    {
                        if (usedDrawElements.Contains(transition.Value.TransitionElement))
                        {
                            usedDrawElements.Remove(transition.Value.TransitionElement);
                            changed = true;
                        }
                    }
                }
            } while (changed);

            foreach (var element in usedDrawElements)
                DrawElements.Remove(element);

            // Same inversion for shapes: every shape name not used by a remaining draw element is
            // deleted. This needs shapeFile to be non-null.
            HashSet<string> usedContent = new(shapeFile.Shapes.Keys, new CaseInsensitiveEqualityComparer());

            foreach (var drawElement in DrawElements)
                usedContent.Remove(drawElement.Value.Shape);

            foreach (var content in usedContent)
                shapeFile.Shapes.Remove(content);

            // A shading entry is kept if a draw element names it directly, or if its object is, by
            // reference identity, one of the parents of a draw element's shading object.
            usedContent = new(shadingFile.Shading.Keys, new CaseInsensitiveEqualityComparer());
            foreach (var drawElement in DrawElements)
            {
                foreach (var parent in drawElement.Value.ShadingObject.GetAllParents())
                {
                    foreach (var shading in shadingFile.Shading)
                    {
                        if (ReferenceEquals(parent, shading.Value))
                            usedContent.Remove(shading.Key);
                    }
                }
                usedContent.Remove(drawElement.Value.Shading);
            }
            foreach (var content in usedContent)
            {
                // Entries whose names start with "__" are never deleted here.
                if (!content.StartsWith("__"))
                    shadingFile.Shading.Remove(content);
            }
            // Relinks so that cached links drop the deleted entries, then has the UI manager
            // refresh its styles.
            RefreshLinks();
            WorldCreator.UIManager.RefreshStyles();
        }

        /// <summary>
        /// Two objects count as equal when their JSON text under the default settings is identical.
        /// </summary>
        public static bool Compare(object obj1, object obj2)
        {
            var str1 = JsonConvert.SerializeObject(obj1, JsonSettingsProvider.GetDefaultSettings());
            var str2 = JsonConvert.SerializeObject(obj2, JsonSettingsProvider.GetDefaultSettings());
            return str1 == str2;
        }

        /// <summary>
        /// Deep copy by JSON round trip; objectType sets the type that is built, which can be more
        /// derived than T.
        /// </summary>
        public static T Duplicate<T>(T obj, Type objectType)
        {
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj, JsonSettingsProvider.GetDefaultSettings()), objectType, JsonSettingsProvider.GetDefaultSettings());
        }
        /// <summary>
        /// Deep copy by JSON round trip, deserialized as the static type T.
        /// </summary>
        public static T Duplicate<T>(T obj)
        {
            var str = JsonConvert.SerializeObject(obj, JsonSettingsProvider.GetDefaultSettings());
            return JsonConvert.DeserializeObject<T>(str, JsonSettingsProvider.GetDefaultSettings());
        }

        /// <summary>
        /// Serializes source by its runtime type and writes the matching members onto the existing
        /// target.
        /// </summary>
        public static void Populate(object source, object target)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(source, source.GetType(), JsonSettingsProvider.GetDefaultSettings()), target, JsonSettingsProvider.GetDefaultSettings());
        }

        public void RefreshLinks()
        {
            foreach (var drawElement in DrawElements)
                drawElement.Value.RefreshLinks(this);
            foreach (var style in Styles)
                style.Value.RefreshLinks(this);
        }

        /// <summary>
        /// Empties both dictionaries and resets both files with New; both files must be non-null
        /// here.
        /// </summary>
        protected override void Clear()
        {
            DrawElements.Clear();
            Styles.Clear();

            shapeFile.New();
            shadingFile.New();
        }

        /// <summary>
        /// Clears first because PopulateObject would otherwise merge into the existing
        /// dictionaries. On failure the error is logged and the skin stays cleared or partly
        /// populated.
        /// </summary>
        public override void Load()
        {
            try
            {
                DrawElements.Clear();
                Styles.Clear();
                JsonConvert.PopulateObject(WorldCreator3.Util.ResourceHelper.GetText(this.FilePath), this, JsonSettingsProvider.GetDefaultSettings());
                RefreshLinks();
            }
            catch (Exception e)
            {
                Logger.Log("Failed to load skin file: " + FilePath, e, LogType.Error);
                return;
            }
        }

        protected override void SaveFile(string path)
        {
            // Indented JSON; members marked JsonIgnore are left out.
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented, JsonSettingsProvider.GetDefaultSettings()));
        }
    }
}
