/*
 * Measures, draws and hit-tests a control's text line by line, applying masking or uppercasing
 * before any width is taken. GetShapeSize uses MeasureText for layout, and Render draws each line
 * one line height below the one before. The two conversion methods map between a point and a
 * character index, counting one extra character for each line break.
 */
using System;
using System.Linq;
using SkiaSharp;
using System.Numerics;
using WorldCreator3.UI.Skin.Shading;
using StringExtensions;
using Dispatch;
using Annotations;
using BoolEditors;

namespace WorldCreator3.UI
{
	// Draws text
	[Label("text")]
	internal class TextShape : UIShape
	{
		#region Parameters
		[BoolEditor(null)]
		public bool UpperCase { get; set; }

		[BoolEditor(null)]
		public bool Masked { get; set; }
		#endregion

		#region Variables
		private const char maskSymbol = '•';
		#endregion

		#region Functions
		private Vector2 MeasureText(string text, UIPaint paint)
		{
			float hei = GetLineHeight(paint.Paint);
			if (string.IsNullOrEmpty(text))
				return new Vector2(0, hei);

			if (Masked)
				text = new string(maskSymbol, text.Length); // replace all characters with a symbol
			if (UpperCase)
				text = text.ToUpperInvariant();

			float wid = 0;
			// Letter spacing is a percentage of the text size. LetterSpacing 10 at TextSize 20
			// adds 2 between characters, so a 5-character line gains 8.
			float ls = paint.LetterSpacing * 0.01f * paint.Paint.TextSize;
			foreach(string line in StringHelpers.SplitLines(text))
			{
				if(line.Length > 0)
					wid = MathF.Max(paint.Paint.MeasureText(line) + (line.Length - 1) * ls, wid);
			}
			// Lines are counted by '\n', giving one line height per line; for example, "a\nb" is
			// two line heights tall.
			return new Vector2(wid, hei * (text.Count(t => t == '\n') + 1));
		}
		protected override Vector2 GetShapeSize(Control c, UIPaint paintInfo)
		{
			return MeasureText(c.GetText(), paintInfo) + new Vector2(Padding.Width, Padding.Height);
		}

		public float GetLineHeight(SKPaint paint)
		{
			return -paint.FontMetrics.Ascent + paint.FontMetrics.Descent;
		}

		public int GetStringIndexFromLocation(string text, Vector2 pt, UIPaint paint)
		{
			if(Masked)
				text = new string(maskSymbol, text.Length); // replace all characters with a symbol
			if (UpperCase)
				text = text.ToUpperInvariant();

			float hei = GetLineHeight(paint.Paint);
			// A point above the text or below its last line is clamped to the first or last line.
			int height = FloatExtensions.FloorInt(pt.Y / hei);

			string[] lines = StringHelpers.SplitLines(text).ToArray();
			if(lines.Length == 0)
				return 0;

			height = Math.Clamp(height, 0, lines.Length - 1);

			float ls = paint.LetterSpacing * 0.01f * paint.Paint.TextSize;

			int l = 0;
			for (int i = 0; i < height; i++)
				l += lines[i].Length + 1;

			float w = 0;
			string line = lines[height];
			// Walks the line's characters until their summed width passes pt.X. With characters 10
			// wide, no spacing and X 15, it stops on the second character and returns its index. A
			// point past the end returns the index just after the line.
			for (int i = 0; i < line.Length; i++, l++)
			{
				w += paint.Paint.MeasureText(line[i].ToString() ?? "") + ls;

				if (pt.X < w)
				{
					break;
				}
			}
			return l;
		}

		public Vector2 GetLocationFromStringIndex(string text, int index, UIPaint paint)
		{
			if (Masked)
				text = new string(maskSymbol, text.Length); // replace all characters with a symbol
			if (UpperCase)
				text = text.ToUpperInvariant();

			float ls = paint.LetterSpacing * 0.01f * paint.Paint.TextSize;
			Vector2 pt = Vector2.Zero;

			int l = 0;
			foreach(string line in StringHelpers.SplitLines(text))
			{
				// An index equal to the line's end stays on this line, which puts the caret after
				// its last character instead of at the start of the next line.
				if(index > (l + line.Length))
				{
					l += line.Length + 1;
					pt.Y += GetLineHeight(paint.Paint);
				}
				else
				{
					// calculate width
					index -= l;
					pt.X += paint.Paint.MeasureText(line.Substring(0, index)) + ls * index;
					break;
				}
			}

			return pt;
		}
		#endregion

		#region Shape draw functions
		public override void Render(UIRenderInfo renderInfo, UIPaint paint, Control control)
		{
			if(!string.IsNullOrEmpty(control.GetText()))
			{
				SKPaint paintObj = paint.Paint;
				SKRect rect = AlignToControl(control, paint);
				// Moves from the rect's top down to the first baseline by adding the font's ascent
				// height.
				rect.Location += new SKPoint(Margin.Left, -paintObj.FontMetrics.Ascent + Margin.Top);
				float hei = GetLineHeight(paintObj);
				foreach (string singleLine in StringHelpers.SplitLines(control.GetText()))
				{
					string line = Masked ? new string(maskSymbol, singleLine.Length) : UpperCase ? singleLine.ToUpperInvariant() : singleLine;
					if(paint.Shaper != null)
						renderInfo.Canvas.DrawText(SkiaBufferManager.Get(string.IsNullOrEmpty(line) ? "." : line, paint.LetterSpacing, paint.Paint), rect.Location.X, rect.Location.Y, paint.Paint);
					else
						renderInfo.Canvas.DrawText(line, rect.Location, paintObj);
					rect.Location += new SKPoint(0, hei);
				}
			}
		}
		#endregion
	}
}
