/*
 * Builds a scrolling two-column grid of tiles, one per project preset file, and reports the chosen
 * preset's text through PresetOpened. RebuildPresetColumns clears the host, creates the columns,
 * and deals tiles across them in turn. Root-level files come first, then the files of each
 * directory. Each tile draws its thumbnail on every render and loads the preset again when it is
 * clicked.
 */
using System;
using System.IO;
using System.Numerics;
using SkiaSharp;
using WorldCreator3.Settings;
using WorldCreator3.UI.Skin;
using WorldCreator3.Util.Extensions;
using UI = WorldCreator3.UI;

namespace PresetBrowsing {
	internal class ProjectPresetGrid : UI.Control{

		private UI.Control columnsHost;
		public event Action<string> PresetOpened;
		public ProjectPresetGrid(){
			StyleName = UI.StyleNames.PresetList;
			Padding = new UI.Margin(10, 15, 10, 15);
			columnsHost = AddGet(new UI.Control {
				ClipContent = true,
				VerticalScroll = true,
				LayoutDirection = UI.LayoutDirection.Horizontal,
				LayoutMode = UI.LayoutMode.Fill,
				Padding = new UI.Margin(5, 0, 5, 0)
			});
			// The grid is filled once at construction; callers must call RebuildPresetColumns
			// again for later changes to the preset set to show.
			RebuildPresetColumns();
		}
		public void RebuildPresetColumns(){
			columnsHost.Clear();
			UI.Control[] array = new UI.Control[2];
			int num;
			// Interleaves a Fill spacer between shrink-sized columns but not after the last one,
			// so the columns sit at both edges with the free space between them.
			for(int i = 0; i < array.Length; i = num + 1){
				array[i] = columnsHost.AddGet(new UI.Control {
					HorizontalLayoutMode = UI.LayoutMode.Shrink,
					VerticalLayoutMode = UI.LayoutMode.Shrink,
					LayoutDirection = UI.LayoutDirection.Vertical
				});
				if(i < array.Length - 1)
					_ = columnsHost.AddGet(new UI.Control {
						LayoutMode = UI.LayoutMode.Fill
					});
				num = i;
			}
			int num2 = 0;
			// num2 keeps counting across root files and directory files: with three root files,
			// the tiles go to columns 0, 1, 0, and the first directory file continues in column 1.
			foreach(PresetFile ofile in WorldCreator3.WorldCreator.User.PresetManager.ProjectPresets.Files) array[num2++ % array.Length].Add(CreatePresetTile((PresetFileText)(object)ofile, false));
			foreach(PresetDirectory odirectory in WorldCreator3.WorldCreator.User.PresetManager.ProjectPresets.Directories){
				foreach(PresetFile ofile2 in odirectory.Files) array[num2++ % array.Length].Add(CreatePresetTile((PresetFileText)(object)ofile2, odirectory.IsAssemblyResourceFolder));
			}
			UI.Control[] array2 = array;
			foreach(UI.Control control in array2){
				// Clears the trailing tile's 15-pixel bottom margin so a column does not end with
				// an empty gap.
				if(control.Count > 0) control[control.Count - 1].Margin = new UI.Margin(0f);
			}
		}
		private UI.Control CreatePresetTile(PresetFileText presetFile, bool isAssemblyResource){
			UI.Control tile = new UI.Control {
				HorizontalLayoutMode = UI.LayoutMode.Shrink,
				VerticalLayoutMode = UI.LayoutMode.Shrink,
				LayoutDirection = UI.LayoutDirection.Vertical,
				Margin = new UI.Margin(0f, 0f, 0f, 15f),
				StyleName = UI.StyleNames.PresetItem,
				Cursor = Veldrid.Sdl2.SDL_SystemCursor.Hand
			};
			UI.Control thumbnailControl = tile.AddGet(new UI.Control {
				AbsoluteSize = new Vector2(180f, 102f),
				Margin = new UI.Margin(0f, 0f, 0f, 0f),
				LayoutMode = UI.LayoutMode.Absolute
			});
			// Runs after each render of the tile, so the preset is loaded and its thumbnail
			// fetched on every frame the tile draws; the Save/Restore pair keeps the 2-pixel
			// rounded clip from affecting later drawing.
			tile.OnAfterRenderControl += delegate(UI.UIRenderInfo info, UI.Control control){
				SKRect skRect = thumbnailControl.GlobalBounds.ToSkiaRect();
				info.Canvas.Save();
				using SKPaint sKPaint = new SKPaint {
					FilterQuality = SKFilterQuality.Medium
				};
				info.Canvas.ClipRoundRect(new SKRoundRect(skRect, 2f), SKClipOperation.Intersect, true);
				presetFile.Load();
				SKBitmap sKBitmap;
				// Presets in assembly resource folders have no file on disk, so their thumbnail
				// comes from the loaded text rather than from a path.
				if(isAssemblyResource)
					sKBitmap = UIContent.GetProjectThumbnailFromText(presetFile.TextData);
				else
					sKBitmap = UIContent.GetProjectThumbnail(presetFile.FileInfo.FullName);
				info.Canvas.DrawBitmap(sKBitmap, skRect, sKPaint);
				info.Canvas.Restore();
			};
			_ = tile.AddGet(new UI.Control {
				Text = Path.GetFileNameWithoutExtension(presetFile.Name),
				StyleName = UI.StyleNames.PresetItemTitle,
				LayoutMode = UI.LayoutMode.Content,
				Margin = new UI.Margin(0f, 4f),
				HorizontalAlignment = 0f,
				VerticalAlignment = 0f
			});
			// Load runs before TextData is read, so subscribers receive the current contents.
			tile.OnClick += delegate{
				presetFile.Load();
				PresetOpened?.Invoke(presetFile.TextData);
			};
			return tile;
		}
	}
}
