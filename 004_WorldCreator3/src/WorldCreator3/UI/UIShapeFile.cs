/*
 * Holds the skin's shapes under case-insensitive names and loads and saves them as JSON. Unlike
 * the shading file, it resolves no links after either step.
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
	public class UIShapeFile : WCFile
	{
		#region Variables
		public EventDictionary<string, UIShape> Shapes { get; private set; } = new(new Ordering.CaseInsensitiveComparer());
		#endregion

		protected override void SaveFile(string path)
		{
			File.WriteAllText(path, JsonConvert.SerializeObject(Shapes, Formatting.Indented, JsonSettingsProvider.GetDefaultSettings()));
		}

		protected override void Clear()
		{
			Shapes.Clear();
		}

		public override void Load()
		{
			try
			{
				// Clearing comes first, so a read or parse failure leaves the shape set empty or
				// partly filled; the error is logged, not thrown.
				Shapes.Clear();
				JsonConvert.PopulateObject(ResourceHelper.GetText(FilePath), Shapes, JsonSettingsProvider.GetDefaultSettings());
			}
			catch(Exception e)
			{
				Logger.Log("Failed to load shape file: " + FilePath, e, LogType.Error);
			}
		}
	}
}
