/*
 * Builds a skin editing panel: a tab view with four categories (styles, draw elements, shapes,
 * paint), each holding a dictionary list, next to a column of preview editors and a style preview
 * area. Picking a skin in the style tab's file selector loads it through the asset loader, moves
 * the shape and shading selectors to that skin's files, and passes the skin to the previews.
 * Picking a list entry selects it by key in the matching preview and enables it, and any tab
 * switch disables all four previews. Save As buttons ask for a name and write the skin, shape file
 * or shading file into the skin's directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using ShadingEditor;
using ShadingEditor2;
using ShapeEditor;
using SkinStyleEditor;
using UIAssets;
using WorldCreator3.Core.Types.Collections;
using WorldCreator3.UI.Base;
using WorldCreator3.UI.Controls;

namespace WorldCreator3.UI.Editor;

[Localizable(false)]
public class SkinEditor : Control
{
	private ShapePanel viewShape;
	private ShadingPanel shadingPreview;
	private ShadingEditorControl drawElementPreview;
	private SkinStylePanel viewStyle;
	private Control stylePreviewContainer;
	/// <summary>
	/// The currently loaded skin, replaced whenever the skin selector changes; the shape and
	/// shading handlers and every Save As dialog read it, so they rely on a skin having been
	/// selected first.
	/// </summary>
	private UISkin skin;

	public UISkin Skin => skin;

	public SkinEditor()
	{
		LayoutMode = LayoutMode.Shrink;

		Control cLeft = AddGet(new Control
		{
			HorizontalLayoutMode = LayoutMode.Absolute, VerticalLayoutMode = LayoutMode.Absolute, Padding = new Margin(4), AbsoluteWidth = 1000, AbsoluteHeight = 1000, LayoutDirection = LayoutDirection.Vertical, StyleName = "panel-Text"
		});

		Control c1 = cLeft.AddGet(new Control
		{
			LayoutDirection = LayoutDirection.Horizontal, LayoutMode = LayoutMode.Shrink
		});

		Control c2 = cLeft.AddGet(new Control
		{
			LayoutMode = LayoutMode.Fill, LayoutDirection = LayoutDirection.Horizontal
		});

		var tv = c2.AddGet<TabView>(new TabView(LayoutMode.Content, 0, null, false)
		{
			LayoutMode = LayoutMode.Fill, MinWidth = 240
		}); ;

		// A preview is switched back on only by selecting an entry in its own list after the tab
		// change.
		tv.OnTabChanged += (a) =>
		{
			shadingPreview.Enabled = false;
			drawElementPreview.Enabled = false;
			viewShape.Enabled = false;
			viewStyle.Enabled = false;
		};

		// Only categories given a file extension get a file selector and Save As button; draw
		// elements get neither, so both are discarded here.
		var (vbStyles, cbStyles, cbStyle) = SetupFlatEditor<UIStyle>("Style", "uistyle");
		vbStyles.OnSelected += (a) =>
		{
			viewStyle.Select(a.Item2?.Key);
			viewStyle.Enabled = true;
		};

		var (vbDrawElements, _, _) = SetupFlatEditor<UIDrawElement>("Draw Elements");
		vbDrawElements.OnSelected += (a) =>
		{
			drawElementPreview.Select(a.Item2?.Key);
			drawElementPreview.Enabled = true;
		};

		var (vbShapes, cbShapes, cbShape) = SetupFlatEditor<UIShape>("Shaping", "uishape");
		vbShapes.OnSelected += (a) =>
		{
			viewShape.Select(a.Item2?.Key);
			viewShape.Enabled = true;
		};
		
		var (vbShadings, cbShadings, cbShading) = SetupFlatEditor<UIShading>("Paint", "uishading");
		vbShadings.OnSelected += (a) =>
		{
			shadingPreview.Select(a.Item2?.Key);
			shadingPreview.Enabled = true;
		};

		Control r = c2.AddGet(new Control { HorizontalLayoutMode = LayoutMode.Shrink, VerticalLayoutMode = LayoutMode.Fill, StyleName = "panel-Text" });

		// The target is the current skin's directory plus the typed name plus ".uiskin", e.g. a
		// skin in "skins" with input "dark" gives "skins/dark.uiskin"; an existing file makes the
		// dialog Abort instead of overwriting.
		cbStyle.OnClick += (_, _) => Canvas.ShowDialog(UIDialog.CreateTextField("Save As", Path.GetFileNameWithoutExtension(skin.FileName),(a) =>
		{
			if (a.DialogResult != UIDialog.DialogResult.Ok) return;
			string path = Path.GetDirectoryName(skin.FilePath) + Path.DirectorySeparatorChar + a.Text + ".uiskin";

			if (File.Exists(path))
			{
				a.Abort();
			}
			else
			{
				skin.SaveAs(path);
			}
		}));


		cbStyles.OnSelectionChanged += (e, u) =>
		{
			// The skin is fetched first because every following step, and the handlers fired
			// later, read this.skin.
			this.skin = UIAssetLoader.Get.GetSkin(e);
			cbShadings.Select(this.skin.ShadingFileName);
			cbShapes.Select(this.skin.ShapeFileName);
			viewStyle.SetSkin(this.skin);
			drawElementPreview.SetSkin(this.skin);
			// The callbacks passed to Fill run when the list creates an element, relinking the
			// skin and refreshing styles in the running UI.
			Fill(vbStyles, this.skin.Styles, (a) =>
			{
				this.skin.RefreshLinks();
				WorldCreator.UIManager.RefreshStyles();

			});
			Fill(vbDrawElements, this.skin.DrawElements, (a) =>
			{
				this.skin.RefreshLinks();
				WorldCreator.UIManager.RefreshStyles();
			});
		};
		var skinnames = from t in UIAssetLoader.Get.EnumerateSkins()
			select t.Item1;
		cbStyles.SetElements(skinnames.ToArray());
		// The name proposed is the shape file's own, but the new ".layout" file is written into
		// the skin's directory.
		cbShape.OnClick += (_, _) => Canvas.ShowDialog(UIDialog.CreateTextField("Save As", Path.GetFileNameWithoutExtension(skin.ShapeFileName),(a) =>
		{
			// The dialog also reports Cancel when it closes, which saves nothing.
			if (a.DialogResult != UIDialog.DialogResult.Ok) return;
			string path = Path.GetDirectoryName(skin.FilePath) + Path.DirectorySeparatorChar + a.Text + ".layout";

			if (File.Exists(path))
			{
				a.Abort();
			}
			else
			{
				skin.ShapeFile.SaveAs(path);
			}
		}));
		cbShapes.OnSelectionChanged += (e, u) =>
		{
			// The file name is assigned before ShapeFile is read, so the list is filled from the
			// newly chosen shape file.
			skin.ShapeFileName = e;
			Fill(vbShapes, skin.ShapeFile.Shapes, (_) => skin.RefreshLinks());
			viewShape.SetSkin(skin);
		};
		cbShapes.SetElements((from t in UIAssetLoader.Get.EnumerateShapeFiles()
			select t.Item1).ToArray());

		cbShading.OnClick += (_, _) => Canvas.ShowDialog(UIDialog.CreateTextField("Save As", Path.GetFileNameWithoutExtension(skin.ShadingFileName),(a) =>
		{
			if (a.DialogResult != UIDialog.DialogResult.Ok) return;
			string path = Path.GetDirectoryName(skin.FilePath) + Path.DirectorySeparatorChar + a.Text + ".shading";

			if (File.Exists(path))
			{
				a.Abort();
			}
			else
			{
				skin.ShadingFile.SaveAs(path);
			}

		}));
		cbShadings.OnSelectionChanged += (e, u) =>
		{
			// As with shapes, the name must change before ShadingFile is read so the list and
			// preview use the new file.
			skin.ShadingFileName = e;
			Fill(vbShadings, skin.ShadingFile.Shading, (_) => skin.RefreshLinks());
			shadingPreview.ApplySkin(skin);
		};

		cbShadings.SetElements((from t in UIAssetLoader.Get.EnumerateShadingFiles()
			select t.Item1).ToArray());

		// The previews are created after all handlers are attached; the handlers dereference these
		// fields, so they must exist before the first skin is selected below.
		r.Add(shadingPreview = new ShadingPanel() { Enabled = false });
		drawElementPreview = r.AddGet(new ShadingEditorControl() { Enabled = false });
		viewStyle = r.AddGet(new SkinStylePanel() { Enabled = false });
		viewShape = r.AddGet(new ShapePanel() { Enabled = false });
		viewStyle.StyleChanged += (_) => WorldCreator.UIManager.RefreshStyles();
		stylePreviewContainer = c2.AddGet(new Control
		{
			LayoutMode = LayoutMode.Fill, HorizontalFillPercentage = 40, Text = "Preview Style Container",

		});
		stylePreviewContainer.Margin = new Margin(50);
		// A second selection handler applies the chosen style's value to the preview container; a
		// null selection yields a null style.
		vbStyles.OnSelected += (a) =>
		{
			stylePreviewContainer.CustomStyle = a.Item2?.Value;
		};
		// Loading the first skin is the last step, once every preview and handler is in place.
		cbStyles.Select(0);

		(DictionaryBox<T> list, ComboBox<string> fileselect, Control btnSave) SetupFlatEditor<T>(string category, string fileExtension = null) where T : class
		{
			// Builds one tab's content: an optional row with a file selector and Save As button
			// above the dictionary list, then registers it with the tab view under the category
			// name.
			Control c = new Control { LayoutMode = LayoutMode.Fill, LayoutDirection = LayoutDirection.Vertical };

			ComboBox<string> fileSelector = null;

			Control btnSave = null;

			DictionaryBox<T> k = new DictionaryBox<T>()
			{
				LayoutMode = LayoutMode.Fill
			};


			if (fileExtension != null)
			{

				Control c0 = c.AddGet(new Control()
				{
					HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Horizontal
				});
				fileSelector = c0.AddGet(new ComboBox<string>());
				btnSave = c0.AddGet(new Control { LayoutMode = LayoutMode.Content, Text = "Save As", StyleName = "panel-Title" });

				fileSelector.OnSelectionChanged += (element, user) =>
				{
				};
			}

			c.Add(k);

			tv.AddCategory(category, category, c);

			return (k, fileSelector, btnSave);
		}
	}

	private static void Fill<T>(DictionaryBox<T> list, EventDictionary<string, T> dict, Action<KeyValuePair<string, T>> elementCreatedAction = null) where T : class
	{
		// The list is reset from the dictionary first; with a null action no handler is attached.
		list.Set(dict);
		if (elementCreatedAction != null)
		{
			list.OnElementCreated += elementCreatedAction;
		}
	}

	/// <summary>
	/// Yields lazily the same skin names the skin selector is filled with in the constructor.
	/// </summary>
	internal static IEnumerable<string> EnumerateSkinNames()
	{
		foreach (var t in UIAssetLoader.Get.EnumerateSkins())
		{
			yield return t.Item1;
		}
	}
}
