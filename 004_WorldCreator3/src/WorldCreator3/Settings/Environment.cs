/*
 * Holds an environment's enabled flag, its filter and texture property lists and a distribution
 * setting. GetActiveTextureProperties lazily yields the enabled texture entries, in list order or
 * reversed.
 */
using System.Collections.Generic;

namespace WorldCreator3.Settings;

public class Environment
{
	public bool Enabled {get; set;}

	public List<FilterProperties> Filters { get; } = new();
	public List<TextureProperties> TextureProperties {get; } = new();

	public DistributionSettings Distribution {get; set;}

	public IEnumerable<TextureProperties> GetActiveTextureProperties(bool reverse = false)
	{
		if (reverse)
		{
			for (int i = TextureProperties.Count - 1; i >= 0; i--)
			{
				var tp = TextureProperties[i];

				if(tp.Settings.Enabled)
					yield return tp;
			}
		}
		else
		{
			foreach (var tp in TextureProperties)
			{
				if(tp.Settings.Enabled)
					yield return tp;
			}
		}
	}
}
