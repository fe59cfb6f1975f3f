/*
 * Holds the skin's shadings under case-insensitive names and loads and saves them as JSON. After
 * either step, each shading resolves its links against this file.
 */
using WorldCreator3.UI.Skin.Shading;
using WorldCreator3.Util;
using System;
using System.IO;
using Newtonsoft.Json;
using WorldCreator3.Core.Types.Collections;
using Configuration;

namespace WorldCreator3.UI
{
	public class UIShadingFile : WCFile
	{
		public EventDictionary<string, UIShading> Shading { get; private set; } = new(new Ordering.CaseInsensitiveComparer());

		public void RefreshLinks()
		{
			foreach (var sh in Shading)
			{
				sh.Value.RefreshLinks(this);
			}
		}

		protected override void SaveFile(string path)
		{
			File.WriteAllText(path, JsonConvert.SerializeObject(Shading, Formatting.Indented, JsonSettingsProvider.GetDefaultSettings()));
			RefreshLinks();
		}

		protected override void Clear()
		{
			Shading.Clear();
		}

		public override void Load()
		{
			try
			{
				// The text is read before Clear, so a file that can't be read leaves the earlier
				// shadings in place; failures are logged, not thrown.
				string json = ResourceHelper.GetText(FilePath);
				Shading.Clear();
				JsonConvert.PopulateObject(json, Shading, JsonSettingsProvider.GetDefaultSettings());
				RefreshLinks();
			}
			catch(Exception e)
			{
				Logger.Log("Failed to load shading file: " + FilePath, e, LogType.Error);
			}
		}
	}
}
