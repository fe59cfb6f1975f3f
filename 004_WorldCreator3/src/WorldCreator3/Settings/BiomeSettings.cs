/*
 * Holds the root of a biome tree and the editor's current selection of biome, property, filter,
 * distribution effect and texture. Each selection raises its own event when the value changes.
 * Selecting a new biome also clears the selected filter and texture. Recursive iterators walk the
 * tree from a starting biome and skip disabled biomes and disabled entries. The query methods scan
 * those results for satellite-image use, elevation maps or a given distribution type. The export
 * requests first check whether a map kind is used at all, then ask each active biome's map in turn
 * and stop at the first refusal.
 */
using System.Collections;
using System.Diagnostics.Contracts;
using Newtonsoft.Json;

namespace WorldCreator3.Settings {
	public class BiomeSettings {
		public const string BiomesExtension = "wcbiomes", GzBiomesExtension = ".wcbiomes.gz", UnpackedBiomesExtension = "wcp";
		/// <summary>
		/// Null until it is assigned or Clear runs, yet the iterators, queries and export requests
		/// dereference it without a check.
		/// </summary>
		public Biome RootBiome { get; set; } = null!;

		private Action<Biome>? onBiomeSelected;

		/// <summary>
		/// Lock-free subscription: read the delegate, build the combined one, and swap it in only
		/// if the field still holds what was read; otherwise retry with the value seen, so
		/// concurrent subscribers do not overwrite each other's handlers.
		/// </summary>
		public event Action<Biome>? OnBiomeSelected {
			add {
				Action<Biome>? current = onBiomeSelected;
				Action<Biome>? comparand;
				do {
					comparand = current;
					Action<Biome> desired = (Action<Biome>)Delegate.Combine(comparand, value);
					current = Interlocked.CompareExchange(ref onBiomeSelected, desired, comparand);
				} while (current != comparand);
			}
			remove {
				Action<Biome>? current = onBiomeSelected;
				Action<Biome>? comparand;
				do {
					comparand = current;
					Action<Biome>? desired = (Action<Biome>?)Delegate.Remove(comparand, value);
					current = Interlocked.CompareExchange(ref onBiomeSelected, desired, comparand);
				} while (current != comparand);
			}
		}

		private Biome? selectedBiome;
		[JsonIgnore]
		public Biome? SelectedBiome {
			get => selectedBiome;
			set {
				// Compared by reference, so assigning the biome already selected fires nothing and
				// keeps the current filter and texture selection.
				if (ReferenceEquals(selectedBiome, value)) {
					return;
				}

				selectedBiome = value;
				// Handlers run before the filter and texture are cleared, so they still see the
				// previous values; clearing those then raises their events with null if they were
				// set.
				onBiomeSelected?.Invoke(value);
				SelectedFilter = null;
				SelectedTexture = null;
			}
		}

		/// <summary>
		/// Deselects first, so subscribers receive null while the old root still exists; then
		/// disposes the old tree and replaces it with an empty root named "Root".
		/// </summary>
		public void Clear() {
			SelectedBiome = null;
			RootBiome?.Dispose();
			RootBiome = new() { Name = "Root" };
			RootBiome.AfterDeserialization();
			// Removes every biome-selected handler after the null notification has gone out;
			// subscribers to the other selection events are kept.
			if (onBiomeSelected != null) {
				foreach (Action<Biome> action in onBiomeSelected.GetInvocationList()) {
					OnBiomeSelected -= action;
				}
			}
		}

		private Action<BiomeProperty>? onPropertySelected;

		/// <summary>
		/// Same compare-exchange subscription loop as OnBiomeSelected, applied to the property
		/// event.
		/// </summary>
		public event Action<BiomeProperty>? OnPropertySelected {
			add {
				Action<BiomeProperty>? current = onPropertySelected;
				Action<BiomeProperty>? comparand;
				do {
					comparand = current;
					Action<BiomeProperty> desired = (Action<BiomeProperty>)Delegate.Combine(comparand, value);
					current = Interlocked.CompareExchange(ref onPropertySelected, desired, comparand);
				} while (current != comparand);
			}
			remove {
				Action<BiomeProperty>? current = onPropertySelected;
				Action<BiomeProperty>? comparand;
				do {
					comparand = current;
					Action<BiomeProperty>? desired = (Action<BiomeProperty>?)Delegate.Remove(comparand, value);
					current = Interlocked.CompareExchange(ref onPropertySelected, desired, comparand);
				} while (current != comparand);
			}
		}

		private BiomeProperty selectedProperty;
		[JsonIgnore]
		public BiomeProperty SelectedProperty {
			get => selectedProperty;
			set {
				// Uses == rather than ReferenceEquals, so any equality operator defined on
				// BiomeProperty decides whether the event fires.
				if (selectedProperty == value) {
					return;
				}

				selectedProperty = value;
				onPropertySelected?.Invoke(value);
			}
		}

		private Action<FilterProperties>? onFilterSelected;

		public event Action<FilterProperties>? OnFilterSelected {
			add {
				Action<FilterProperties>? current = onFilterSelected;

				Action<FilterProperties>? comparand;
				do {
					comparand = current;
					Action<FilterProperties> desired = (Action<FilterProperties>)Delegate.Combine(comparand, value);
					current = Interlocked.CompareExchange(ref onFilterSelected, desired, comparand);
				} while (current != comparand);
			}
			remove {
				Action<FilterProperties>? current = onFilterSelected;

				Action<FilterProperties>? comparand;
				do {
					comparand = current;
					Action<FilterProperties>? desired = (Action<FilterProperties>?)Delegate.Remove(comparand, value);
					current = Interlocked.CompareExchange(ref onFilterSelected, desired, comparand);
				} while (current != comparand);
			}
		}

		private FilterProperties? selectedFilter;
		[JsonIgnore]
		public FilterProperties? SelectedFilter {
			get => selectedFilter;
			set {
				if (ReferenceEquals(selectedFilter, value)) {
					return;
				}

				selectedFilter = value;
				onFilterSelected?.Invoke(value);
			}
		}

		private Action<Distributions.DistributionEffect>? onDistributionEffectSelected;

		public event Action<Distributions.DistributionEffect>? OnDistributionEffectSelected {
			add {
				Action<Distributions.DistributionEffect>? current = onDistributionEffectSelected;
				Action<Distributions.DistributionEffect>? comparand;
				do {
					comparand = current;
					Action<Distributions.DistributionEffect> desired =
						(Action<Distributions.DistributionEffect>)Delegate.Combine(comparand, value);
					current = Interlocked.CompareExchange(ref onDistributionEffectSelected, desired, comparand);
				} while (current != comparand);
			}
			remove {
				Action<Distributions.DistributionEffect>? current = onDistributionEffectSelected;
				Action<Distributions.DistributionEffect>? comparand;
				do {
					comparand = current;
					Action<Distributions.DistributionEffect>? desired =
						(Action<Distributions.DistributionEffect>?)Delegate.Remove(comparand, value);
					current = Interlocked.CompareExchange(ref onDistributionEffectSelected, desired, comparand);
				} while (current != comparand);
			}
		}

		private Distributions.DistributionEffect? selectedDistributionEffect;
		[JsonIgnore]
		public Distributions.DistributionEffect? SelectedDistributionEffect {
			get => selectedDistributionEffect;
			set {
				if (ReferenceEquals(selectedDistributionEffect, value)) {
					return;
				}

				selectedDistributionEffect = value;
				onDistributionEffectSelected?.Invoke(value);
			}
		}

		private Action<TextureProperties>? onTextureSelected;

		public event Action<TextureProperties>? OnTextureSelected {
			add {
				Action<TextureProperties>? current = onTextureSelected;
				Action<TextureProperties>? comparand;
				do {
					comparand = current;
					Action<TextureProperties>? desired = (Action<TextureProperties>?)Delegate.Combine(comparand, value);
					current = Interlocked.CompareExchange(ref onTextureSelected, desired, comparand);
				} while (current != comparand);
			}
			remove {
				Action<TextureProperties>? current = onTextureSelected;
				Action<TextureProperties>? comparand;
				do {
					comparand = current;
					Action<TextureProperties>? desired = (Action<TextureProperties>?)Delegate.Remove(comparand, value);
					current = Interlocked.CompareExchange(ref onTextureSelected, desired, comparand);
				} while (current != comparand);
			}
		}

		private TextureProperties? selectedTexture;
		[JsonIgnore]
		public TextureProperties? SelectedTexture {
			get => selectedTexture;
			set {
				if (ReferenceEquals(selectedTexture, value)) {
					return;
				}

				selectedTexture = value;
				onTextureSelected?.Invoke(value);
			}
		}

		/// <summary>
		/// Raises the texture event with the unchanged current value, possibly null, so listeners
		/// can refresh without a change of selection.
		/// </summary>
		public void InvalidateSelectedTexture() {
			onTextureSelected?.Invoke(selectedTexture);
		}

		/// <summary>
		/// Pre-order walk: the biome's enabled textures first, then a recursive walk into each
		/// enabled child. A disabled child hides its whole subtree, but the starting biome's own
		/// Enabled flag is not checked. Example: root has enabled texture A; disabled child X holds
		/// B; enabled child Y holds C. The result is (A, root), then (C, Y).
		/// </summary>
		public IEnumerable<(TextureProperties, Biome)> GetActiveTextureProperties(Biome? biome = null) {
			biome ??= RootBiome;
			foreach (TextureProperties textureProperties in biome.TextureProperties) {
				if (!textureProperties.Settings.Enabled) {
					continue;
				}

				yield return (textureProperties, biome);
			}

			foreach (Biome childBiome in biome) {
				if (!childBiome.Enabled) {
					continue;
				}

				foreach ((TextureProperties, Biome) propBiomePair in GetActiveTextureProperties(childBiome)) {
					yield return propBiomePair;
				}
			}
		}

		/// <summary>
		/// Same traversal as GetActiveTextureProperties, yielding each enabled filter with the
		/// biome that owns it.
		/// </summary>
		public IEnumerable<(FilterProperties, Biome)> GetActiveFilterProperties(Biome? biome = null) {
			biome ??= RootBiome;
			foreach (FilterProperties filterProperties in biome.Filters) {
				if (!filterProperties.Settings.Enabled) {
					continue;
				}

				yield return (filterProperties, biome);
			}

			foreach (Biome childBiome in biome) {
				if (!childBiome.Enabled) {
					continue;
				}

				foreach ((FilterProperties, Biome) propBiomePair in GetActiveFilterProperties(childBiome)) {
					yield return propBiomePair;
				}
			}
		}

		/// <summary>
		/// Returns true at the first hit: an active texture that uses the satellite image, or a
		/// texture or filter whose active distribution properties include a
		/// SatelliteImageDistribution. Filters are tested only through their distributions.
		/// </summary>
		public bool IsSatelliteMapUsed() {
			foreach ((TextureProperties, Biome) texBiome in GetActiveTextureProperties()) {
				if (texBiome.Item1.Settings.UseSatelliteImage) {
					return true;
				}

				foreach (DistributionProperty distributionProperty in texBiome.Item1.Distribution.RootDistribution
							 .GetActiveProperties(false)) {
					if (distributionProperty is Distributions.SatelliteImageDistribution) {
						return true;
					}
				}
			}

			foreach ((FilterProperties, Biome) filterBiome in GetActiveFilterProperties()) {
				foreach (DistributionProperty distributionProperty in filterBiome.Item1.Distribution.RootDistribution
							 .GetActiveProperties(false)) {
					if (distributionProperty is Distributions.SatelliteImageDistribution) {
						return true;
					}
				}
			}

			return false;
		}

		public bool HasActiveFilterDistributionType(Type prop) {
			foreach ((FilterProperties, Biome) filterBiome in GetActiveFilterProperties()) {
				foreach (DistributionProperty distributionProperty in filterBiome.Item1.Distribution.RootDistribution
							 .GetAllPropertiesAndEffects()) {
					// Exact runtime type match, so subclasses of prop do not count.
					if (distributionProperty.GetType() == prop) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Looks only at gradient segments whose distribution type resolves to a distribution;
		/// GetDistribution is called again for each segment kept.
		/// </summary>
		public bool HasActiveGradientDistributionType(Type prop) {
			foreach ((TextureProperties, Biome) textureBiome in GetActiveTextureProperties()) {
				foreach (GradientAsset.GradientSegment gs in textureBiome.Item1.Settings.GradientInfo.GradientAsset
							 .Segments.Where(gs => gs.DistributionType.GetDistribution() != null)) {
					foreach (DistributionProperty distributionProperty in gs.DistributionType.GetDistribution()!
							 .GetAllPropertiesAndEffects())
						if (distributionProperty.GetType() == prop) {
							return true;
						}
				}
			}

			return false;
		}

		public bool HasActiveTextureDistributionType(Type prop) {
			foreach ((TextureProperties, Biome) textureBiome in GetActiveTextureProperties()) {
				foreach (DistributionProperty distributionProperty in textureBiome.Item1.Distribution.RootDistribution
							 .GetAllPropertiesAndEffects()) {
					if (distributionProperty.GetType() == prop) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// True as soon as any active biome's custom base shape uses a map.
		/// </summary>
		public bool IsElevationMapUsed() {
			foreach (Biome biome in RootBiome.GetActiveBiomes()) {
				if (biome.CustomBaseShape.UseMap) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true when no elevation map is used, since there is nothing to export. Otherwise
		/// every active biome's map is asked, including biomes that do not use a map themselves.
		/// The first refusal returns false and later biomes are not asked.
		/// </summary>
		public bool RequestElevationExport() {
			if (!IsElevationMapUsed()) {
				return true;
			}

			foreach (Biome biome in RootBiome.GetActiveBiomes()) {
				if (!biome.Map.RequestHeightExport(biome)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Same flow as RequestElevationExport, gated on IsSatelliteMapUsed and asking each map for
		/// a satellite export.
		/// </summary>
		public bool RequestSatelliteExport() {
			if (!IsSatelliteMapUsed()) {
				return true;
			}

			foreach (Biome biome in RootBiome.GetActiveBiomes()) {
				if (!biome.Map.RequestSatelliteExport()) {
					return false;
				}
			}

			return true;
		}
	}
}
