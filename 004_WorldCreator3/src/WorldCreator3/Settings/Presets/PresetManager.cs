/*
 * Builds every preset folder in its constructor and leaves the properties read-only afterward. It
 * makes sure a user Presets directory exists. Then, for each category, it creates a
 * PresetDirectory with a preset file type and a type string, inserts an embedded resource
 * directory, and calls UpdateFolders with a user subdirectory. Filter presets get one directory
 * per concrete type that GetTypesOf finds for IFilter, and they are reached through
 * GetFilterPresets.
 */
using System;
using System.IO;
using System.Collections.Generic;
using WorldCreator;
using WorldCreator3.Generating;
using Discovery;

namespace WorldCreator3.Settings.Presets
{
    public class PresetManager
    {
        public PresetDirectory DistributionPresets { get; }
        public PresetDirectory MaterialPresets { get; }
        /// <summary>
        /// Keyed by concrete filter type. It is private, so lookups go through GetFilterPresets.
        /// </summary>
        private Dictionary<Type, PresetDirectory> FilterPresets { get; }
        public PresetDirectory BiomePresets { get; }
        public PresetDirectory GradientPresets { get; }
        public PresetDirectory ProjectPresets { get; }

        /// <summary>
        /// Returns null for a type with no entry, such as an abstract type or one that GetTypesOf
        /// did not return.
        /// </summary>
        public PresetDirectory? GetFilterPresets(Type type)
        {
            if (FilterPresets.TryGetValue(type, out PresetDirectory? v))
                return v;
            return null;
        }

        public PresetManager()
        {
            FilterPresets = new Dictionary<Type, PresetDirectory>();
            // Created only if absent. The CreateSubdirectory calls below return the existing
            // folder when it is already there.
            var userPresetsDirectory = new DirectoryInfo(User.GetVersionFilePath("Presets"));
            if (!userPresetsDirectory.Exists)
                userPresetsDirectory.Create();

            DistributionPresets = new PresetDirectory(typeof(PresetFileText), "text");
            DistributionPresets.InsertResourceDirectiory("S25.WorldCreator3.presets.distributions");
            DistributionPresets.UpdateFolders(userPresetsDirectory.CreateSubdirectory("distributions"));

            MaterialPresets = new PresetDirectory(typeof(PresetFileMaterial), "material");
            MaterialPresets.InsertResourceDirectiory("S25.WorldCreator3.presets.materials");
            MaterialPresets.UpdateFolders(userPresetsDirectory.CreateSubdirectory("materials"));

            var filterPresetsDirectory = userPresetsDirectory.CreateSubdirectory("FilterPresets");

            // Abstract types and interfaces cannot be instantiated as filters, so they get no
            // preset directory.
            foreach (var item in TypeExtensions.GetTypesOf(typeof(IFilter)))
            {
                if (item.IsAbstract)
                    continue;
                if (item.IsInterface)
                    continue;

                PresetDirectory presetDirectory = new PresetDirectory(typeof(PresetFileText), "text");
                // Replace removes every "Filter" in the type name. A type named NoiseFilter uses
                // the resource directory ending in ".FilterPresets.Noise" and the user folder
                // FilterPresets/Noise.
                string filterName = item.Name.Replace("Filter", "");
                presetDirectory.InsertResourceDirectiory("S25.WorldCreator3.presets.FilterPresets." + filterName);
                presetDirectory.UpdateFolders(filterPresetsDirectory.CreateSubdirectory(filterName));
                // Dictionary.Add throws if GetTypesOf yields the same type twice.
                FilterPresets.Add(item, presetDirectory);
            }

            BiomePresets = new PresetDirectory(typeof(PresetFileBiome), "biome");
            BiomePresets.InsertResourceDirectiory("S25.WorldCreator3.presets.biomes");
            BiomePresets.UpdateFolders(userPresetsDirectory.CreateSubdirectory("biomes"));

            GradientPresets = new PresetDirectory(typeof(PresetFileGradient), "gradient");
            GradientPresets.InsertResourceDirectiory("S25.WorldCreator3.presets.gradients");
            GradientPresets.UpdateFolders(userPresetsDirectory.CreateSubdirectory("gradients"));

            ProjectPresets = new PresetDirectory(typeof(PresetFileText), "text");
            ProjectPresets.InsertResourceDirectiory("S25.WorldCreator3.presets.projects");
            ProjectPresets.UpdateFolders(userPresetsDirectory.CreateSubdirectory("projects"));
        }
    }
}
