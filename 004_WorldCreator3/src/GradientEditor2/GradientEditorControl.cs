/*
 * Provides a gradient editor: a bar shows the gradient split into five clickable, draggable
 * segments, and a panel edits the selected segment. The gradient is read on each use from the
 * control's first data function as a GradientAsset, so most handlers do nothing when no gradient
 * is bound. The selected segment index is shared state: clicks set it, ShowSegment rebuilds the
 * property panel for it, and the export, import, preset, colour-capture and swap code all act on
 * it. Colour capture runs in a full-screen dialog that samples screen pixels into CaptureColor and
 * writes them into the segment through EvaluateColor.
 */
using App.Dropdowns;
using Dispatch;
using PresetEditing;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using WorldCreator3;
using WorldCreator3.Properties;
using WorldCreator3.Render.Gradient;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Skin;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Platform;
using static WorldCreator3.Settings.GradientAsset;

namespace GradientEditor2;

using WorldCreator = WorldCreator3.WorldCreator;

internal class GradientEditorControl : Control
{
	/// <summary>
	/// One outline paint per segment bar, indexed by the bar's Tag, so each bar keeps its own
	/// fading colour between frames.
	/// </summary>
	private SKPaint[] selectedPaint = new SKPaint[5];
	private Control segmentControl;
	/// <summary>
	/// Screen colours sampled in the capture dialog, in pick order; EvaluateColor spreads them
	/// evenly across the segment.
	/// </summary>
	public List<SKColor> CaptureColor = new();
	/// <summary>
	/// Mouse position at the last sample, so holding Ctrl without moving adds no duplicate colour.
	/// </summary>
	private Vector2 lastMouse = Vector2.Zero;
	/// <summary>
	/// -1 means no segment is selected yet; the export callback does nothing in that state.
	/// </summary>
	private int SelectedSegment = -1;
	/// <summary>
	/// Whole-gradient colours copied when the capture dialog opens, used as the "before" state of
	/// the undo step on close.
	/// </summary>
	private SKColor[] CachedColors;
	private Vector2 DragStart = Vector2.Zero;
	private Control DraggedSegment = null;

	public GradientEditorControl()
	{
		var browseButton = this.AddGet(new Control
		{
			HorizontalLayoutMode = LayoutMode.Absolute,
			AbsoluteWidth = 100f,
			VerticalLayoutMode = LayoutMode.Content,
			HorizontalAlignment = 1f,
			Margin = new(0, 0, 4, 8),
			StyleName = StyleNames.BrowseButton,
			Text = Serializer.Term_Browse
		});
		browseButton.OnClick += SetImage;

		var root = this.AddGet(new Control());
		HorizontalLayoutMode = root.HorizontalLayoutMode = LayoutMode.Fill;
		VerticalLayoutMode = LayoutMode.Shrink;
		LayoutDirection = LayoutDirection.Vertical;
		root.VerticalLayoutMode = LayoutMode.Absolute;
		// DrawGradient paints over the five segment bars after they render, so the bars act as
		// invisible hit areas over the gradient image.
		root.OnAfterRenderControl += DrawGradient;
		root.AbsoluteHeight = 32;

		for (int i = 0; i < 5; i++)
		{
			// The Tag holds the segment index 0 to 4 that every handler casts back to int.
			var control = root.AddGet(new Control
			{
				LayoutMode = LayoutMode.Fill,
				Tag = i,
				StyleName = StyleNames.GradientBar
			});
			control.OnAfterRenderControl += DrawSQ;
			control.OnMouseDown += SelectSegment;
			control.OnDragStart += DragSegmentStart;
			control.OnDragEnd += DragSegmentEnd;
			control.DragEnabled = true;
			// The shared name is what the drag code's pick filter matches to find a drop target.
			control.Name = "segmentControl";
			selectedPaint[i] = new SKPaint
			{
				Color = SKColors.Transparent,
				IsStroke = true
			};
		}
		var vlayout = AddGet(new Control
		{
			HorizontalLayoutMode = LayoutMode.Fill,
			VerticalLayoutMode = LayoutMode.Shrink,
			LayoutDirection = LayoutDirection.Vertical,
			Padding = new(5)
		});
		vlayout.AddGet(new Control
		{
			StyleName = StyleNames.Label,
			Text = Strings.Property_Segment
		});
		segmentControl = vlayout.AddGet(new Control
		{
			HorizontalLayoutMode = LayoutMode.Fill,
			VerticalLayoutMode = LayoutMode.Shrink,
			LayoutDirection = LayoutDirection.Vertical
		});
	}

	void ShowSegment(int index)
	{
		// Rebuilds the whole segment panel from scratch, so it is called only when the selection
		// changes or after a swap.
		var gradient = GetFirstDataFunction(true)?.GetData() as GradientAsset;
		if (gradient == null) return;

		segmentControl.ClearAndDelete();

		GradientSegment segment = gradient.GetSegment(index);

		var positionControl = segmentControl.AddGet(new Control
		{
			HorizontalLayoutMode = LayoutMode.Fill,
			VerticalLayoutMode = LayoutMode.Shrink,
			LayoutDirection = LayoutDirection.Horizontal,
			Margin = new(0, 5, 0, 0)
		});
		positionControl.AddGet(new Control
		{
			StyleName = StyleNames.Label,
			LayoutMode = LayoutMode.Content,
			Margin = new(0, 4, 0, 0),
			Text = Strings.Word_Position
		});
		positionControl.AddGet(new Control
		{
			LayoutMode = LayoutMode.Fill,
		});
		// These locals are filled when PresetsChanged fires and read by the later preset handlers,
		// which assume it has already run.
		GradientAsset gradientAsset = null;
		int segmentIndex = -1;
		SKColor[] originalColors = null;
		var uiControl = positionControl.AddGet(new PresetSelectorBar(s =>
		{
			// Uses the selection at export time, not the index passed to ShowSegment.
			if (SelectedSegment < 0) return;

			try
			{
				GradientAsset sourceGradient = (GradientAsset)GetFirstDataFunction(true)!.GetData()!;
				SKColor[] data = sourceGradient.GetGradientData(SelectedSegment);

				using SKBitmap generatedImage = new(64, 1, SKColorType.Rgba8888, SKAlphaType.Opaque);
				for (int i = 0; i < data.Length; i++)
					generatedImage.SetPixel(i, 0, data[i]);

				using SKData imageData = generatedImage.Encode(SKEncodedImageFormat.Png, 12);
				File.WriteAllBytes(s, imageData.ToArray());
			}
			catch (Exception e)
			{
				Logger.Log("Failed to export gradient", e, LogType.Error);
			}
		}));
		uiControl.DataObjectFunc = new UIDataInfoDelegates(null, () => WorldCreator.User.PresetManager.GradientPresets, null, PropertyChangedType.Nothing);
		uiControl.PresetsChanged += () =>
		{
			gradientAsset = (GradientAsset)GetFirstDataFunction(true)!.GetData()!;
			segmentIndex = SelectedSegment;
			// Snapshot of the segment's colours before any preview, so a cancelled popup can put
			// them back.
			originalColors = gradientAsset.GetGradientData(segmentIndex);
		};
		uiControl.PresetChosen += s =>
		{
			try
			{
				if (s is not PresetFileGradient presetFile)
				{
					// A chosen item that is not a gradient preset file resamples the snapshot;
					// with 64 colours, pos 0.5 floors to index 32.
					gradientAsset!.UpdateGradient((pos) => originalColors![FloatExtensions.FloorInt(pos * originalColors.Length)], segmentIndex, false);
				}
				else
				{
					presetFile.Load();

					if (presetFile.Bitmap == null) return;

					var presetBitmap = presetFile.Bitmap;
					var presetWidth = presetBitmap.Width;
					// Samples the preset image's first row by nearest pixel across its full width.
					gradientAsset!.UpdateGradient((pos) => presetBitmap.GetPixel(FloatExtensions.FloorInt(pos * presetWidth), 0), segmentIndex, false);
				}
				WorldCreator.Change(PropertyChangedType.GradientChanged);
			}
			catch (Exception)
			{
				Logger.Log("Failed to import gradient", LogType.Error);
			}
		};
		uiControl.PresetPopupClosed += selected =>
		{
			// Closing the popup without a selection undoes the preview by restoring the snapshot.
			if (!selected)
			{
				gradientAsset!.SetGradientData(segmentIndex, originalColors);
				WorldCreator.Change(PropertyChangedType.GradientChanged);
			}
		};

		var plusButton = positionControl.AddGet(new Control
		{
			LayoutMode = LayoutMode.Content,
			Margin = new(2),
			StyleName = StyleNames.WhiteButton,
			Text = "+"
		});
		plusButton.OnClick += ShowGradientGenerator;

		var minusButton = positionControl.AddGet(new Control
		{
			LayoutMode = LayoutMode.Content,
			Margin = new(2),
			StyleName = StyleNames.WhiteButton,
			Text = "-"
		});
		minusButton.OnClick += ImportSegmentImage;

		// Builds the editors for the segment's own properties, bound to the local segment fetched
		// above.
		UIBuilder.BuildUI(segmentControl, typeof(GradientSegment), null, new UIPropertyInfo(() => segment, null, PropertyChangedType.Nothing), PropertyChangedType.Nothing, true);

		var controlParent = segmentControl.AddGet(new Control
		{
			LayoutDirection = LayoutDirection.Vertical,
			HorizontalLayoutMode = LayoutMode.Fill,
			VerticalLayoutMode = LayoutMode.Shrink,
		});
		UIBuilder.BuildUI(controlParent, segment.DistributionType.GetType(), null, new UIPropertyInfo(() => segment.DistributionType, null, PropertyChangedType.GradientChanged), PropertyChangedType.Nothing, true);

		// Finds the dropdown bound to a GradientDistribution among the controls just built, so its
		// change can rebuild the distribution editor below.
		var distributionDropdown = segmentControl.FindControl(c => (c as DropdownControl)?.GetFirstDataFunction(true)?.GetData() is GradientDistribution, true, false);
		distributionDropdown.SetCustomProperty("OnValueChanged", new Action<object>(o =>
		{
			// The old distribution editor is deleted first; a null value leaves the area empty.
			controlParent.ClearAndDelete();
			if (o == null) return;
			UIBuilder.BuildUI(controlParent, o.GetType(), null, new UIPropertyInfo(() => o, null, PropertyChangedType.GradientChanged), PropertyChangedType.Nothing, true);
		}));
	}

	void ShowGradientGenerator(Control sender, InputEvent e)
	{
		CaptureColor.Clear();
		lastMouse = WorldCreator.UIManager.MousePosition;

		var bar = new Control
		{
			LayoutMode = LayoutMode.Fill,
			Tag = sender
		};
		// Copied before any capture, because the dialog changes the gradient in place while it is
		// open.
		CachedColors = (GetFirstDataFunction(true)?.GetData() as GradientAsset)?.Colors.Clone() as SKColor[];
		bar.OnAfterRenderAll += DoShowGradientGenerator;
		// The bar's Tag keeps the button that opened the dialog; the bar redraws and polls input
		// on every render through DoShowGradientGenerator.
		WorldCreator.UIManager.Canvases[0].ShowDialog(bar);
	}

	void ImportSegmentImage(Control c, InputEvent e)
	{
		if (!FileDialog.OpenFile(ref WorldCreator.User.TextureFolder, out string filename, new FileDialog.Filter(Strings.Word_ImageFile_Noun, ".png", ".bmp", ".jpg", ".jpeg", ".tga", ".hdr", ".exr")))
			return;

		var bitmap = UIContent.LoadBitmapFile(filename);
		try
		{
			if (bitmap == null) return;

			(GetFirstDataFunction(true)?.GetData() as GradientAsset)?.UpdateGradient(pos =>
			{
				// Linear sampling along the image's first row: for a width of 5, pos 0.3 gives x
				// 1.2, which blends pixels 1 and 2 at 0.2.
				float x = pos * (bitmap.Width - 1);
				int leftIndex = (int)x;
				int rightIndex = IntExtensions.Min(leftIndex + 1, bitmap.Width - 1);
				return bitmap.GetPixel(leftIndex, 0).Interpolate(bitmap.GetPixel(rightIndex, 0), x - leftIndex);
			}, SelectedSegment, true);
		}
		finally
		{
			// The bitmap is disposed even when the gradient is missing or the update throws.
			bitmap?.Dispose();
		}
	}

	SKColor EvaluateColor(float pos)
	{
		// With no samples the segment turns white, which is what pressing R in the dialog
		// produces.
		if (CaptureColor.Count == 0) return SKColors.White;
		if (CaptureColor.Count == 1) return CaptureColor[0];

		// Lerp the colors to get the gradient at normalized time t
		var posScaled = pos * (CaptureColor.Count - 1);
		int leftIndex = (int)posScaled;
		float t = posScaled - leftIndex;
		return CaptureColor[leftIndex].Interpolate(CaptureColor[leftIndex + 1], t);
	}

	private void DrawGradient(UIRenderInfo info, Control control)
	{
		var gradient = GetFirstDataFunction(true)?.GetData() as GradientAsset;
		if (gradient == null) return;

		using SKPaint paint = new();
		paint.FilterQuality = SKFilterQuality.Low;
		// Stretches the gradient bitmap over the bar's global bounds with low filtering.
		info.Canvas.DrawBitmap(gradient.GetBitmap(), control.GlobalBounds.ToSkiaRect(), paint);
	}

	private void SelectSegment(Control c, InputEvent e)
	{
		// Clicking the segment that is already selected keeps the existing panel and skips the
		// rebuild.
		if (SelectedSegment == (int)c.Tag) return;

		SelectedSegment = (int)c.Tag;
		ShowSegment(SelectedSegment);
	}

	void DoShowGradientGenerator(UIRenderInfo info, Control root)
	{
		var x = root;

		var btnsPadding = 30f;
		var panelWidth = 650f;
		// Moves the three text lines up by one and a half line spacings so the block is centred
		// vertically.
		var centerY = x.GlobalBounds.Height * 0.5f - btnsPadding * 3f * 0.5f;
		var centerX = x.GlobalBounds.Width * 0.5f;
		using var paint = new SKPaint()
		{
			TextSize = 28f,
			IsAntialias = true,
			Typeface = WorldCreator.UIManager.GlobalTypeFace,
			TextAlign = SKTextAlign.Center
		};
		paint.Color = new SKColor(0, 0, 0, 128);
		info.Canvas.DrawRoundRect(new SKRect(centerX - panelWidth / 2f, centerY - btnsPadding, centerX + panelWidth / 2f, centerY + btnsPadding * 2.4f), 15f, 15f, paint);
		paint.Color = SKColors.White;
		info.Canvas.DrawText(Strings.Phrase_LeftClick_ToChoose.ToUpperInvariant(), new SKPoint(x.GlobalBounds.Width * 0.5f, centerY), paint);
		info.Canvas.DrawText(Strings.Phrase_CloseThisDialog.ToUpperInvariant(), new SKPoint(x.GlobalBounds.Width * 0.5f, centerY + btnsPadding), paint);
		info.Canvas.DrawText(Strings.Phrase_CleanMe.ToUpperInvariant(), new SKPoint(x.GlobalBounds.Width * 0.5f, centerY + btnsPadding * 2f), paint);

		var gradientMod = GetFirstDataFunction(true)?.GetData() as GradientAsset;
		var bar = (Control)x.Tag!;

		// Any left or right click closes the dialog; this check runs before the R and Ctrl checks,
		// so a click on the same frame skips them.
		if (WorldCreator.Input.IsButtonDown(Veldrid.MouseButton.Left) || WorldCreator.Input.IsButtonDown(Veldrid.MouseButton.Right))
		{
			// Closing the dialog on the same frame as the click is deferred by one frame
			// so that the control beneath it isn't affected by the click action
			WorldCreator.DeferAction(() =>
			{
				x.RemoveAndDelete();

				// Records the cached colours and a copy of the current ones as one undoable
				// gradient change.
				gradientMod?.UpdateGradientAction(CachedColors!, (SKColor[])gradientMod.Colors.Clone()!);
			});
			return;
		}
		else if (WorldCreator.Input.IsKeyDown(Veldrid.Key.R))
		{
			CaptureColor.Clear();
			gradientMod?.UpdateGradient(EvaluateColor, SelectedSegment, false);
			WorldCreator.Change(PropertyChangedType.GradientChanged);
		}

		// Samples only while left Ctrl is held and the mouse has moved since the last sample.
		if (lastMouse == WorldCreator.UIManager.MousePosition || !WorldCreator.Input.IsKeyDown(Veldrid.Key.ControlLeft)) return;

		CaptureColor.Add(PixelGrabber.GetCursorPixel());

		lastMouse = WorldCreator.UIManager.MousePosition;

		gradientMod?.UpdateGradient(EvaluateColor, SelectedSegment, false);
		WorldCreator.Change(PropertyChangedType.GradientChanged);
	}

	void SetImage(Control c, InputEvent e)
	{
		if (!FileDialog.OpenFile(ref WorldCreator.User.TextureFolder, out string filename, new FileDialog.Filter(Strings.Word_ImageFile_Noun, ".png", ".bmp", ".jpg", ".jpeg", ".tga", ".hdr", ".exr")))
			return;

		var bitmap = UIContent.LoadBitmapFile(filename);
		try
		{
			if (bitmap == null) return;

			(GetFirstDataFunction(true)?.GetData() as GradientAsset)?.UpdateGradient(pos =>
			{
				// Same row sampling as ImportSegmentImage, but this update call takes no segment
				// index.
				float x = pos * (bitmap.Width - 1);

				// Position of left sample
				int leftIndex = (int)x;

				// Position of right sample
				int rightIndex = IntExtensions.Min(leftIndex + 1, bitmap.Width - 1);

				// Lerp the colors to get the gradient at normalized time t
				return bitmap.GetPixel(leftIndex, 0).Interpolate(bitmap.GetPixel(rightIndex, 0), x - leftIndex);
			}, true);
		}
		finally
		{
			bitmap?.Dispose();
		}
	}

	private void DrawSQ(UIRenderInfo info, Control control)
	{
		// The clip bounds are taken now, because the deferred draw runs later when the canvas clip
		// may differ.
		var bounds = info.Canvas.DeviceClipBounds;
		control.Canvas.DeferDrawEvent(() =>
		{
			info.Canvas.Save();
			info.Canvas.ClipRect(bounds);
			// The fade step grows with frame time: at 0.02 s per frame the colour moves halfway to
			// its target.
			float dt = FloatExtensions.Saturate(WorldCreator.DeltaTime * 25);
			var tag = (int)control.Tag;
			var paint = selectedPaint[tag];

			var col = WorldCreator.User.Highlight;
			if (SelectedSegment == tag)
			{
				paint.StrokeWidth = 2;
				// The selected bar fades toward a brightened highlight with a 2-pixel outline.
				paint.Color = paint.Color.Interpolate(col.Multiply(1.5f), dt);
			}
			else
			{
				if (control.CurrentState == ControlInputState.Hover) paint.Color = paint.Color.Interpolate(col, dt);
				else paint.Color = paint.Color.Interpolate(new SKColor(col.Red, col.Green, col.Blue, 0), dt);
				paint.StrokeWidth = 0;
			}
			info.Canvas.DrawRect(control.GlobalBounds.ToSkiaRect(), paint);
			info.Canvas.Restore();
		}, UILayer.Default);
	}

	private void DragSegmentStart(Control arg1, InputEvent args)
	{
		// The preview handler stays subscribed until DragSegmentEnd removes it, so each drag start
		// must be paired with a drag end.
		WorldCreator.UIManager.Canvases[0].OnAfterControlsRender += UIManager_OnAfterControlsRender;

		DraggedSegment = arg1;
		DragStart = args.MousePosition;
	}

	private void UIManager_OnAfterControlsRender(UIRenderInfo info)
	{
		// Shifts the dragged bar's rectangle by the mouse offset since the drag began, so the
		// preview follows the cursor.
		var draggedPos = DraggedSegment.GlobalBounds.Translate(WorldCreator.Input.MousePosition - DragStart);
		// Green marks a valid drop target, meaning another segment bar is under the cursor.
		var hovering = WorldCreator.UIManager.Canvases[0].GetRoot(UILayer.Default).Pick(WorldCreator.Input.MousePosition, true, a => a.Name == "segmentControl" && a != DraggedSegment);
		// Render a selection
		using var selectionCol = new SKPaint()
		{
			Color = hovering == null ? WorldCreator.User.Highlight : SKColors.Green
		};
		selectionCol.Color = selectionCol.Color.WithAlpha(180);

		info.Canvas.DrawRect(draggedPos.ToSkiaRect(), selectionCol);
	}

	private void DragSegmentEnd(Control arg1, InputEvent args)
	{
		WorldCreator.UIManager.Canvases[0].OnAfterControlsRender -= UIManager_OnAfterControlsRender;
		// The same pick as the preview: dropping on the dragged bar itself or outside the bars
		// does nothing.
		var hovering = WorldCreator.UIManager.Canvases[0].GetRoot(UILayer.Default).Pick(WorldCreator.Input.MousePosition, true, a => a.Name == "segmentControl" && a != DraggedSegment);
		if (hovering == null) return;
		if (GetFirstDataFunction(true)?.GetData() is not GradientAsset g) return;

		int other = (int)hovering.Tag;
		int sel = (int)DraggedSegment.Tag;

		ActionManager.Get.Do(Strings.Word_Segment, () =>
		{
			// Swapping the same two indices again in the undo restores the order, and each
			// direction reselects the segment where the dragged one ends up.
			g.Swap(sel, other);

			SelectedSegment = other;
			ShowSegment(other);

			WorldCreator.Change(PropertyChangedType.GradientChanged);
		}, () =>
		{
			g.Swap(sel, other);

			SelectedSegment = sel;
			ShowSegment(sel);
			WorldCreator.Change(PropertyChangedType.GradientChanged);
		}, false, null);
	}

	public override void Dispose()
	{
		// Releases the five outline paints created in the constructor.
		foreach (var p in selectedPaint)
		{
			p.Dispose();
		}
	}
}
