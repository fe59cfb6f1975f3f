/*
 * Owns a distribution tree whose root starts as a BiomeDistribution and compares settings
 * memberwise. Load and Unload both refresh the tree's order first. Load then deserializes with a
 * Veldrid command list; Unload unloads each property.
 */
using Veldrid;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Settings {
	public class DistributionRules {
		[Category("Distribution", "DistributionSettings")]
		public DistributionSettings Distribution { get; set; } = null!;
	}

	public class DistributionSettings : Equ.MemberwiseEquatable<DistributionSettings> {
		public DistributionProperty RootDistribution = default!;

		public void Load(CommandList cl) {
            RootDistribution.UpdateOrder();
			RootDistribution.Deserialization(cl);
		}

		public void Unload() {
            RootDistribution.UpdateOrder();
            foreach (DistributionProperty distributionProperty in RootDistribution.GetProperties(false)) {
	            distributionProperty.Unload();
            }
		}

		public DistributionSettings() {
			RootDistribution = new Distributions.BiomeDistribution();
		}
	}
}
