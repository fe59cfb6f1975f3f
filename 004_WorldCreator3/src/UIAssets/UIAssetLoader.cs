/*
 * Indexes the program's UI assets by bare file name. LoadAssets walks the save folder, or the
 * embedded resources when that folder is absent, and sorts each file by extension into shape,
 * shading or skin tables, loading each one as it is added. Lookups and enumerations then read
 * those tables through the shared instance returned by Get. LoadAssets must run before any lookup
 * finds anything, and calling it again clears and rebuilds all three tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using WorldCreator3.UI;
using WorldCreator3.Util;

namespace UIAssets
{
    [Localizable(false)]
    class UIAssetLoader
    {
        /// <summary>
        /// Creates the shared instance on first access and returns that same one afterwards.
        /// </summary>
        public static UIAssetLoader Get => s_instance ?? (s_instance = new UIAssetLoader());
        private static UIAssetLoader s_instance;

        private readonly Dictionary<string, UIShapeFile> m_shapeFiles;
        private readonly Dictionary<string, UIShadingFile> m_shaders;
        private readonly Dictionary<string, UISkin> m_skins;
        private string m_savePath;

        public UIAssetLoader()
        {
            m_shapeFiles = new Dictionary<string, UIShapeFile>();
            m_shaders = new Dictionary<string, UIShadingFile>();
            m_skins = new Dictionary<string, UISkin>();
        }

        public IEnumerable<(string, UIShapeFile)> EnumerateShapeFiles()
        {
            foreach (KeyValuePair<string, UIShapeFile> kv in m_shapeFiles)
            {
                yield return (kv.Key, kv.Value);
            }
        }

        public IEnumerable<(string, UIShadingFile)> EnumerateShadingFiles()
        {
            foreach (KeyValuePair<string, UIShadingFile> kv in m_shaders)
            {
                yield return (kv.Key, kv.Value);
            }
        }

        public IEnumerable<(string, UISkin)> EnumerateSkins()
        {
            foreach (KeyValuePair<string, UISkin> kv in m_skins)
            {
                yield return (kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Keys are the bare names made by GetName, so a full path or a name with an extension
        /// finds nothing and yields null.
        /// </summary>
        public UIShapeFile GetShapeFile(string path)
        {
            if (m_shapeFiles.TryGetValue(path, out UIShapeFile item))
                return item;
            else
                return null;
        }

        public UIShadingFile GetShadingFile(string path)
        {
            if (m_shaders.TryGetValue(path, out UIShadingFile item))
                return item;
            else
                return null;
        }

        /// <summary>
        /// Unlike the other two lookups, the argument is reduced through GetName first, so "Dark",
        /// "Dark.uiskin" and "Res.Skins.Dark.uiskin" all find the skin stored as "Dark".
        /// </summary>
        public UISkin GetSkin([Localizable(false)] string name)
        {
            if (m_skins.TryGetValue(GetName(name), out UISkin item))
                return item;
            else
                return null;
        }

        /// <summary>
        /// The files in the save folder when it exists (the data folder beside the program, where
        /// the editor saves), else the embedded resources.
        /// </summary>
        private IEnumerable<string> GetAllResources(string path)
        {
            // A folder is searched recursively through all its subfolders.
            foreach (var p in Directory.Exists(path) ? Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories) : ResourceHelper.GetAllResources())
            {
                yield return p;
            }
        }

        private string GetName(string a)
        {
            // Dots before the extension become slashes, so dotted resource names reduce to their
            // last segment just as file paths do: "A.Ui.Main.layout" becomes "A/Ui/Main.layout"
            // and then "Main".
            a = Path.ChangeExtension(a, null).Replace('.', '/') + Path.GetExtension(a);
            return Path.GetFileNameWithoutExtension(a);
        }

        public void LoadAssets(string savePath)
        {
            m_savePath = savePath;
            m_shapeFiles.Clear();
            m_shaders.Clear();
            m_skins.Clear();
            List<string> skins = new List<string>();
            foreach (var path in GetAllResources(savePath))
            {
                // Lowercased so extensions match in any case; files with any other extension are
                // skipped.
                string extension = (Path.GetExtension(path)).ToLower();
                switch (extension)
                {
                    case ".layout":
                        {
                            // Add throws if two files reduce to the same name, even from different
                            // folders, which stops the whole load. If Load throws, the entry stays
                            // in the table unloaded.
                            m_shapeFiles.Add(GetName(path), new UIShapeFile()
                            { FilePath = path });
                            m_shapeFiles[GetName(path)].Load();
                        }
                        break;

                    case ".shading":
                        {
                            m_shaders.Add(GetName(path), new UIShadingFile()
                            { FilePath = path });
                            m_shaders[GetName(path)].Load();

                        }
                        break;
                    case ".uiskin":
                        {
                            skins.Add(path);
                        }
                        break;
                }
            }

            // Skins are loaded only after every layout and shading file found has been added and
            // loaded.
            foreach (var skinPath in skins)
            {
                m_skins.Add(GetName(skinPath), new UISkin()
                {
                    FilePath = skinPath
                });
                m_skins[GetName(skinPath)].Load();
            }
        }
    }
}
