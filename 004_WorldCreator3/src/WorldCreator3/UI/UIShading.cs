/*
 * Holds one named entry of a UI style sheet: optional per-property drawing settings that resolve
 * against parent entries and built-in defaults into a cached SkiaSharp paint. Each public property
 * setter stores a local value and marks the entry stale; the getters go through Get, which
 * consults the local value, then the direct parents, then a default, but only while InheritValues
 * is true. Parent links come from the comma-separated Parents string, resolved by name against a
 * UIShadingFile in RefreshLinks. Reading Paint or UIPaint rebuilds the SKPaint when stale, and
 * Dirty pushes staleness down to every entry that lists this one as a parent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SkiaSharp;
using WorldCreator;
using WorldCreator3.UI.Skin.Shading;
using WorldCreator3.Util.Extensions;
using BoolEditors;
using EnumEditors;
using SliderFloatEditors;
using ColorEditors;
using PropertyEditors;
using Dispatch;
namespace WorldCreator3.UI;

public class UIShading : IDisposable
{
	/// <summary>
	/// When false, property getters return only locally set values (null if unset); Refresh,
	/// SetGlobalData and Get's callers flip it to true temporarily to read resolved values.
	/// </summary>
	[JsonIgnore]
	public bool InheritValues { get; set; }

	/// <summary>
	/// Set by RefreshLinks; the Parents setter relinks against it, so until RefreshLinks receives a
	/// file, assigning Parents clears the links and resolves nothing.
	/// </summary>
	UIShadingFile shadingFile;
	
	/// <summary>
	/// Staleness flag: set by every setter and by Dirty, cleared only at the end of Refresh; the
	/// Paint getter checks it.
	/// </summary>
	bool refresh;

	/// <summary>
	/// Marks this entry stale and recurses into each entry of the file whose direct parents include
	/// this one, so children and their children rebuild on next use. The parameter hides the field
	/// of the same name.
	/// </summary>
	public void Dirty(UIShadingFile shadingFile)
	{
		refresh = true;

		foreach (var shad in shadingFile.Shading)
		{
			if (shad.Value.parents.Contains(this))
				shad.Value.Dirty(shadingFile);
		}
	}
	
	[UIEditorAttributeString(null)]
	public string Parents
	{
		get => parentsString;
		set
		{
			parentsString = value;
			refresh = true;
			// Relinking immediately means parent changes take effect on the next resolved read,
			// not only after an explicit RefreshLinks.
			RefreshLinks(shadingFile);
		}
	}

	static readonly string? defaultParents = null;
	private string                      parentsString;
	

	[BoolEditor(null)]
	public bool? Antialiasing
	{
		get => Get(styleSheet => styleSheet.antialiasing, defaultAntialiasing)?.Value;
		set
		{
			antialiasing = value.HasValue ? new StyleValue<bool>(value.Value) : null;
			refresh      = true;
		}
	}

	StyleValue<bool>? antialiasing;

	private static readonly bool defaultAntialiasing = true;

	[EnumEditor(null)]
	public SKBlendMode? BlendMode
	{
		get => Get(styleSheet => styleSheet.blendMode, defaultBlendMode)?.Value;
		set
		{
			blendMode = value.HasValue ? new StyleValue<SKBlendMode>(value.Value) : null;
			refresh   = true;
		}
	}

	static readonly SKBlendMode defaultBlendMode = SKBlendMode.SrcATop;
	StyleValue<SKBlendMode>?           blendMode;

	[ColorEditor(null)]
	public SKColor? Color
	{
		get => Get(styleSheet => styleSheet.color, defaultColor)?.Value;
		set
		{
			color   = value.HasValue ? new StyleValue<SKColor>(value.Value) : null;
			refresh = true;
		}
	}

	static readonly SKColor defaultColor = SKColors.White;
	StyleValue<SKColor>?           color;

	static readonly float defaultBlurStrength = 0f;

	[BoolEditor(null)]
	public bool? IsStroke
	{
		get => Get(styleSheet => styleSheet.isStroke, defaultIsStroke)?.Value;
		set
		{
			isStroke = value.HasValue ? new StyleValue<bool>(value.Value) : null;
			refresh  = true;
		}
	}

	static readonly bool defaultIsStroke = false;
	StyleValue<bool>?   isStroke;

	[EnumEditor(null)]
	public SKStrokeCap? StrokeCap
	{
		get => Get(styleSheet => styleSheet.strokeCap, defaultStrokeCap)?.Value;
		set
		{
			strokeCap = value.HasValue ? new StyleValue<SKStrokeCap>(value.Value) : null;
			refresh   = true;
		}
	}

	static readonly SKStrokeCap defaultStrokeCap = SKStrokeCap.Round;
	StyleValue<SKStrokeCap>?    strokeCap;

	[EnumEditor(null)]
	public SKStrokeJoin? StrokeJoin
	{
		get => Get(styleSheet => styleSheet.strokeJoin, defaultStrokeJoin)?.Value;
		set
		{
			strokeJoin = value.HasValue ? new StyleValue<SKStrokeJoin>(value.Value) : null;
			refresh    = true;
		}
	}

	static readonly SKStrokeJoin defaultStrokeJoin = SKStrokeJoin.Miter;
	StyleValue<SKStrokeJoin>?    strokeJoin;

	[SliderFloatEditor(0f, 100f, null)]
	public float? StrokeMiter
	{
		get => Get(styleSheet => styleSheet.strokeMiter, defaultStrokeMiter)?.Value;
		set
		{
			strokeMiter = value.HasValue ? new StyleValue<float>(value.Value) : null;
			refresh     = true;
		}
	}

	static readonly float defaultStrokeMiter = 1f;
	StyleValue<float>?    strokeMiter;

	[SliderFloatEditor(0f, 100f, null)]
	public float? StrokeWidth
	{
		get => Get(styleSheet => styleSheet.strokeWidth, defaultStrokeWidth)?.Value;
		set
		{
			strokeWidth = value.HasValue ? new StyleValue<float>(value.Value) : null;
			refresh     = true;
		}
	}

	static readonly float defaultStrokeWidth = 2;
	StyleValue<float>?    strokeWidth;

	[SliderFloatEditor(0f, 100f, null)]
	public float? FontSize
	{
		get => Get(styleSheet => styleSheet.fontSize, defaultFontSize)?.Value;
		set
		{
			fontSize = value.HasValue ? new StyleValue<float>(value.Value) : null;
			refresh  = true;
		}
	}

	static readonly float defaultFontSize = 12;
	StyleValue<float>?    fontSize;

	[SliderFloatEditor(-300f, 500f, null)]
	public float? LetterSpacing
	{
		get => Get(styleSheet => styleSheet.letterSpacing, defaultLetterSpacing)?.Value;
		set
		{
			letterSpacing = value.HasValue ? new StyleValue<float>(value.Value) : null;
			refresh       = true;
		}
	}

	static readonly float defaultLetterSpacing = 0;
	StyleValue<float>?    letterSpacing;


	[BoolEditor(null)]
	public bool? FakeBold
	{
		get => Get(styleSheet => styleSheet.fakeBold, defaultFakeBold)?.Value;
		set
		{
			fakeBold = value.HasValue ? new StyleValue<bool>(value.Value) : null;
			refresh  = true;
		}
	}

	static readonly bool defaultFakeBold = false;
	StyleValue<bool>?   fakeBold;

	[UIEditorAttributeString(null)]
	public string? FontFamily
	{
		get => Get(styleSheet => styleSheet.fontFamily, defaultFontFamily)?.Value;
		set
		{
			fontFamily = value != null ? new StyleValue<string>(value) : null;
			refresh    = true;
		}
	}

	static readonly string defaultFontFamily = "window.denied";
	StyleValue<string>?    fontFamily;

	[EnumEditor(null)]
	public UIFontStyle? FontStyle
	{
		get => Get(styleSheet => styleSheet.fontStyle, defaultFontStyle)?.Value;
		set
		{
			fontStyle = value.HasValue ? new StyleValue<UIFontStyle>(value.Value) : null;
			refresh   = true;
		}
	}

	static readonly UIFontStyle defaultFontStyle = UIFontStyle.Normal;
	StyleValue<UIFontStyle>?    fontStyle;

	[TypeSelectorEditor(null)]
	public UIShader? Shader
	{
		get => Get(styleSheet => styleSheet.shader, defaultShader)?.Value;
		set
		{
			shader  = value != null ? new StyleValue<UIShader>(value) : null;
			refresh = true;
		}
	}

	/// <summary>
	/// A null default makes Get return null when no entry sets a shader, so Refresh leaves
	/// paint.Shader null.
	/// </summary>
	static readonly UIShader? defaultShader = null;
	StyleValue<UIShader>?     shader;


	[EnumEditor(null)]
	public SKBlurStyle? BlurType
	{
		get => Get(styleSheet => styleSheet.blurStyle, defaultBlurStyle)?.Value;
		set
		{
			blurStyle = value.HasValue ? new StyleValue<SKBlurStyle>(value.Value) : null;
			refresh   = true;
		}
	}

	static readonly SKBlurStyle defaultBlurStyle = SKBlurStyle.Normal;
	StyleValue<SKBlurStyle>?           blurStyle;

	[SliderFloatEditor(0f, 10f, null)]
	public float? BlurStrength
	{
		get => Get(styleSheet => styleSheet.blurStrength, defaultBlurStrength)?.Value;
		set
		{
			blurStrength = value.HasValue ? new StyleValue<float>(value.Value) : null;
			refresh      = true;
		}
	}

	private StyleValue<float>? blurStrength;

	/// <summary>
	/// Direct parents only, in the order written in Parents; Get searches them from last to first,
	/// so later names win.
	/// </summary>
	List<UIShading> parents = new();

	/// <summary>
	/// Lazily rebuilt: the first read after any change runs Refresh, so callers always get a paint
	/// matching current values.
	/// </summary>
	[JsonIgnore]
	public SKPaint Paint
	{
		get
		{
			if (refresh)
				Refresh();
			return paint;
		}
	}

	SKPaint paint;
	UIPaint uiPaint = new();

	/// <summary>
	/// Returns the same UIPaint instance each time, with its Paint updated from the (possibly
	/// refreshed) Paint getter.
	/// </summary>
	[JsonIgnore]
	public UIPaint UIPaint
	{
		get
		{
			uiPaint.Paint = Paint;
			return uiPaint;
		}
	}

	/// <summary>
	/// Lazy depth-first walk yielding each parent before that parent's own ancestors; an ancestor
	/// shared by two parents is yielded once per path.
	/// </summary>
	public IEnumerable<UIShading> GetAllParents()
	{
		foreach (var parent in parents)
		{
			yield return parent;

			foreach (var subParent in parent.GetAllParents())
				yield return subParent;
		}
	}

	public void RefreshLinks(UIShadingFile shadingFile)
	{
		this.shadingFile = shadingFile;

		// Clearing first means a null file or blank string leaves the entry with no parents rather
		// than stale ones.
		parents.Clear();
		if (this.shadingFile == null)
			return;
		if (string.IsNullOrWhiteSpace(parentsString))
			return;
		// Names are trimmed and looked up in the file; unknown names are skipped silently, and a
		// name listed twice is added twice. For "base, title" the list becomes [base, title].
		string[] split = parentsString.Split(',', StringSplitOptions.RemoveEmptyEntries);
		foreach (string s in split)
		{
			if (shadingFile.Shading.TryGetValue(s.Trim(), out var shad))
			{
				parents.Add(shad);
			}
		}
	}

	public void ApplyControl(Control control)
	{
		// Skipped until Refresh has created the paint at least once, and when no shader resolves
		// under the current InheritValues setting.
		if (paint != null && Shader != null)
		{
			if (Shader.ApplyControl(control))
			{
				// The old native shader is disposed before replacement only when the UIShader
				// reports a change for this control.
				paint.Shader?.Dispose();
				paint.Shader = Shader.CreateSKShader();
			}
		}
	}

	/// <summary>
	/// Builds target from two entries at position value: discrete settings are copied from start,
	/// floats and the color are interpolated toward end. The interpolated properties must resolve
	/// to non-null on both start and end, otherwise .Value throws. Each assignment becomes a local
	/// value on target and marks it stale.
	/// </summary>
	public static void Transition(UIShading start, UIShading end, UIShading target, float value)
	{
		target.Antialiasing   = start.Antialiasing;
		target.BlurStrength   = FloatExtensions.InterpolateFrom(start.BlurStrength.Value, end.BlurStrength.Value, value);
		target.BlendMode      = start.BlendMode;
		target.BlurType       = start.BlurType;
		target.Color          = start.Color.Value.Interpolate(end.Color.Value, value);
		target.FontFamily     = start.FontFamily;
		target.FontSize       = FloatExtensions.InterpolateFrom(start.FontSize.Value, end.FontSize.Value, value);
		target.FontStyle      = start.FontStyle;
		target.IsStroke       = start.IsStroke;
		target.Shader         = start.Shader;
		target.StrokeMiter    = FloatExtensions.InterpolateFrom(start.StrokeMiter.Value, end.StrokeMiter.Value, value);
		target.StrokeWidth    = FloatExtensions.InterpolateFrom(start.StrokeWidth.Value, end.StrokeWidth.Value, value);
		target.StrokeCap      = start.StrokeCap;
		target.StrokeJoin     = start.StrokeJoin;
		target.FakeBold       = start.FakeBold;
		target.LetterSpacing  = FloatExtensions.InterpolateFrom(start.LetterSpacing.Value, end.LetterSpacing.Value, value);
	}


	/// <summary>
	/// Copies only the source's locally set values, each in a fresh wrapper; properties the source
	/// leaves unset become unset here too, so this entry falls back to its own parents and
	/// defaults. Rebuilds the paint immediately.
	/// </summary>
	public void SetLocalData(UIShading shading)
	{
		bool a = shading.InheritValues;
		shading.InheritValues = false;
		antialiasing = shading.antialiasing?.Clone();
		blurStrength = shading.blurStrength?.Clone();
		blendMode    = shading.blendMode?.Clone();
		blurStyle    = shading.blurStyle?.Clone();
		color        = shading.color?.Clone();
		fontFamily   = shading.fontFamily?.Clone();
		fontSize     = shading.fontSize?.Clone();
		fontStyle    = shading.fontStyle?.Clone();
		isStroke     = shading.isStroke?.Clone();
		shader       = shading.shader?.Clone();
		strokeMiter  = shading.strokeMiter?.Clone();
		strokeWidth  = shading.strokeWidth?.Clone();
		strokeCap    = shading.strokeCap?.Clone();
		strokeJoin    = shading.strokeJoin?.Clone();
		letterSpacing = shading.letterSpacing?.Clone();
		fakeBold      = shading.fakeBold;

		shading.InheritValues = a;
		Refresh();
	}

	public void SetGlobalData(UIShading shading)
	{
		bool a = shading.InheritValues;
		// With inheritance on, each getter below returns the source's fully resolved value (local,
		// parent or default), and this entry stores it as its own local value, so it no longer
		// depends on its parents for those properties.
		shading.InheritValues = true;
		Antialiasing = shading.Antialiasing;
		BlurStrength = shading.BlurStrength;
		BlendMode    = shading.BlendMode;
		BlurType     = shading.BlurType;
		Color        = shading.Color;
		FontFamily   = shading.FontFamily;
		FontSize     = shading.FontSize;
		FakeBold     = shading.FakeBold;
		FontStyle    = shading.FontStyle;
		IsStroke     = shading.IsStroke;
		Shader       = shading.Shader;
		StrokeMiter  = shading.StrokeMiter;
		StrokeWidth  = shading.StrokeWidth;
		StrokeCap    = shading.StrokeCap;
		StrokeJoin    = shading.StrokeJoin;
		LetterSpacing = shading.LetterSpacing;
		shading.InheritValues = a;
		Refresh();
	}

	/// <summary>
	/// Rebuilds the cached paint from resolved values. The native shader, color filter and mask
	/// filter are disposed and nulled first so the paint never keeps a disposed object.
	/// </summary>
	public void Refresh()
	{
		if (paint == null)
			paint = new SKPaint();
		
		paint?.Shader?.Dispose();
		paint?.ColorFilter?.Dispose();
		paint?.MaskFilter?.Dispose();

		paint.Shader = null;
		paint.ColorFilter = null;
		paint.MaskFilter = null;
		
		// Inheritance is forced on while reading so parents and defaults apply, then restored at
		// the end.
		var  a = InheritValues;
		InheritValues       = true;
		paint.FilterQuality = SKFilterQuality.Low;
		paint.IsAntialias   = Antialiasing ?? true;
		paint.IsDither      = true;
		paint.BlendMode     = BlendMode ?? SKBlendMode.SrcATop;
		paint.Color         = Color ?? SKColors.White;
		paint.ColorFilter   = null;
		// With the default strength of 0 no blur mask is created; a blur needs both a style and a
		// strength above float.Epsilon.
		if (BlurType != null && BlurStrength is > float.Epsilon)
			paint.MaskFilter = SKMaskFilter.CreateBlur(BlurType.Value, BlurStrength.Value);
		paint.IsStroke           = IsStroke ?? false;
		paint.StrokeCap          = StrokeCap ?? SKStrokeCap.Round;
		paint.StrokeJoin         = StrokeJoin ?? SKStrokeJoin.Miter;
		paint.StrokeMiter        = StrokeMiter ?? 1;
		paint.StrokeWidth        = StrokeWidth ?? 2;
		paint.FakeBoldText       = FakeBold ?? defaultFakeBold;
		// The font size is scaled by the global UI font scale before rounding; for example 12 with
		// a scale of 1.5 gives 18, which is then passed through RoundFloat.
		paint.TextSize           = FloatExtensions.RoundFloat((FontSize ?? 12) * WorldCreator.UIManager.GlobalFontScale);
		paint.HintingLevel       = SKPaintHinting.Full;
		paint.SubpixelText       = true;
		// For special font languages the global typeface replaces the resolved family and style.
		if (!User.IsSpecialFontLanguage)
			paint.Typeface       = WorldCreator.UIManager.LoadFont(FontFamily, FontStyle);
		else
			paint.Typeface       = WorldCreator.UIManager.GlobalTypeFace;

		// A spacing that RoundInt maps to 0 counts as none and drops the shaper; otherwise a new
		// WCShaper replaces the old one on every refresh.
		if (LetterSpacing != null && FloatExtensions.RoundInt(LetterSpacing.Value) != 0)
		{
			uiPaint.LetterSpacing = LetterSpacing.Value;
			uiPaint.Shaper?.Dispose();
			uiPaint.Shaper = new WCShaper();
		}
		else
		{
			uiPaint.LetterSpacing = 0;
			uiPaint.Shaper?.Dispose();
			uiPaint.Shaper = null;
		}

		paint.Shader = Shader?.CreateSKShader();

		// Cleared only after the paint is fully rebuilt, so an exception part way leaves the entry
		// still stale.
		refresh = false;

		InheritValues = a;
	}


	/// <summary>
	/// Wrapper that lets a null reference mean "not set locally" even for value types and strings.
	/// Clone creates a new wrapper; a reference-type Value such as a UIShader is shared, not
	/// copied.
	/// </summary>
	class StyleValue<T>
	{
		public T Value;

		public StyleValue(T value)
		{
			this.Value = value;
		}

		public StyleValue<T> Clone()
		{
			return new StyleValue<T>(Value);
		}
	}


	/// <summary>
	/// Resolves one property: the local wrapper wins; with inheritance off an unset value yields
	/// null. Otherwise each direct parent's own field is checked from the last listed to the first,
	/// without searching grandparents, and finally a wrapper around the default, or null when the
	/// default is null. Example: with parents [base, title] both setting color, title's color is
	/// returned.
	/// </summary>
	StyleValue<T>? Get<T>(Func<UIShading, StyleValue<T>> action, T defaultValue)
	{
		StyleValue<T>? ret = action(this);
		if (ret != null)
			return ret;

		if (!InheritValues)
			return null;

		if (parents != null)
		{
			for (int i = parents.Count - 1; i >= 0; i--)
			{
				ret = action(parents[i]);
				if (ret != null)
					return ret;
			}
		}

		if (defaultValue == null)
			return null;

		return new StyleValue<T>(defaultValue);
	}

	/// <summary>
	/// Releases the native paint; the cached UIPaint and its shaper are not disposed here.
	/// </summary>
	public void Dispose()
	{
		paint?.Dispose();
	}
}
