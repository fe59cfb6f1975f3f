/*
 * GradientAsset keeps a 320-color strip split into five 64-color segments, each with a range,
 * blend settings, a combine mode and a distribution. Colors are edited through UpdateGradient,
 * SetGradientData or Swap, which keep a CPU bitmap in step; UpdateGradient can also register
 * actions that restore the colors before and after an edit. GetTexture rebuilds the GPU texture
 * only while the asset or a segment is dirty: it resamples each segment's range, blends it with an
 * earlier distributed segment and uploads the result through a staging texture.
 * GenerateDistribution turns the segments' distributions into a root FillDistribution, and Data
 * round-trips the colors as a PNG. The internal Gradient class is a separate list of color stops
 * that can be sampled at any position.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SkiaSharp;
using Veldrid;
using Controls.Ranges;
using Dispatch;
using Tuning;
using WorldCreator3.Core.Types;
using WorldCreator3.Render.Gradient;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util.Extensions;
using SortableList;

namespace WorldCreator3.Settings;

/// <summary>
/// A single color stop at a position between colors of a gradient.
/// </summary>
internal class GradientElement
{
	public float Position;
	public SKColor Color;

	public GradientElement(SKColor color, float position)
	{
		Position = position;
		Color = color;
	}
}

/// <summary>
/// Add and SetPosition keep the stops in ascending position, while Set(elements) stores the given
/// order as is. OnGradientChanged fires after Set, Remove, the color setter and SetPosition, but
/// not after Add.
/// </summary>
internal class Gradient
{
	private List<GradientElement> colors;

	public int Count => colors.Count;

	public Action<Gradient> OnGradientChanged;

	/// <summary>
	/// The stop is inserted before the first stop with a greater position, so one equal to an
	/// existing stop lands after it. Example: with stops at 0.2 and 0.5, Add(0.5) gets index 2.
	/// </summary>
	public int Add(float position, SKColor color)
	{
		var idx = FindIndex(position);
		colors.Insert(idx, new GradientElement(color, position));

		return idx;
	}

	public void Set(IEnumerable<GradientElement> elements)
	{
		colors.Clear();
		colors.AddRange(elements);

		OnGradientChanged?.Invoke(this);
	}

	public SKColor GetColor(int index) => colors[index].Color;

	public float GetPosition(int index) => colors[index].Position;

	public SKColor[] GetColorArray()
	{
		var keys = new SKColor[colors.Count];

		for (var i = 0; i < colors.Count; i++)
		{
			keys[i] = colors[i].Color;
		}

		return keys;
	}

	public float[] GetPositionArray()
	{
		var keys = new float[colors.Count];

		for (var i = 0; i < colors.Count; i++)
		{
			keys[i] = colors[i].Position;
		}

		return keys;
	}

	public IEnumerable<GradientElement> GetElements()
	{
		foreach (var color in colors)
		{
			yield return color;

		}
	}

	/// <summary>
	/// An index at or past Count is ignored.
	/// </summary>
	public void Remove(int index)
	{
		if (index < colors.Count)
		{
			colors.RemoveAt(index);
			OnGradientChanged?.Invoke(this);
		}
	}

	/// <summary>
	/// The stop is replaced rather than changed in place, and it keeps its old position.
	/// </summary>
	public void Set(int index, SKColor color)
	{
		if (index < 0 || !(index < this.Count)) return;
		colors[index] = new GradientElement(color, colors[index].Position);

		OnGradientChanged?.Invoke(this);
	}

	public GradientElement Get(int index)
	{
		return colors[index];
	}

	/// <summary>
	/// The stop is removed and re-added so the list stays sorted, and the new index is returned.
	/// Remove already raises OnGradientChanged, so listeners are notified twice.
	/// </summary>
	public int SetPosition(int index, float position)
	{
		var tmp = colors[index];
		Remove(index);
		var idx = Add(position, tmp.Color);

		OnGradientChanged?.Invoke(this);

		return idx;
	}

	/// <summary>
	/// The first stop past position is blended with the stop before it. Before the first stop or
	/// after the last, both indexes clamp to the same stop, so span is 0 and that color is
	/// returned. Example: with black at 0 and white at 1, position 0.25 gives idx 1, span 1 and fac
	/// 0.25.
	/// </summary>
	public SKColor Get(float position)
	{
		if (Count == 0)
			return SKColors.Black;

		var idx = FindIndex(position);

		var color1 = colors[(idx - 1).Clamp(0, colors.Count - 1)];
		var color2 = colors[idx.Clamp(0, colors.Count - 1)];

		var span = color2.Position - color1.Position;
		if (span == 0f)
			return color2.Color;
		var fac = ((position - color1.Position) / span).Clamp(0, 1);
		return color1.Color.Interpolate(color2.Color, fac);
	}

	/// <summary>
	/// A linear scan that expects ascending positions. It returns Count when no stop lies past pos.
	/// </summary>
	private int FindIndex(float pos)
	{
		for (var i = 0; i < colors.Count; i++)
		{
			if (pos < colors[i].Position)
				return i;
		}

		return colors.Count;
	}

	public Gradient()
	{
		colors = new List<GradientElement>();
	}

}

public class GradientAsset
{
	/// <summary>
	/// Changes to Range, Blend or BlendSmoothness set dirty only when the value differs.
	/// OperationMode and DistributionType do not set it. GradientAsset rebuilds its texture while
	/// any segment is dirty.
	/// </summary>
	public class GradientSegment
	{
		private RangeF range;
		private float blend;
		private float blendSmoothness;

		private bool dirty;

		[SortableList("OperationMode", PropertyChangedType.GradientChanged, true)]
		public GradientOperationMode OperationMode { get; set; }

		[RangeControl(0f, 1f, "Range", PropertyChangedType.GradientChanged, false)]
		public RangeF Range
		{
			get => range;
			set
			{
				if(range.Equals(value))return;

				range = value;
				dirty = true;
			}
		}
		
		[RangeSliderControl(0f, 1f, false, "Blend", PropertyChangedType.GradientChanged)]
		public float Blend
		{
			get => blend;
			set
			{
				if(blend == value)return;

				blend = value;
				dirty = true;
			}
		}
		
		[RangeSliderControl(0f, 1f, false, "BlendSmoothness", PropertyChangedType.GradientChanged)]
		public float BlendSmoothness
		{
			get => blendSmoothness;
			set
			{
				if(blendSmoothness == value)return;

				blendSmoothness = value;
				dirty = true;
			}
		}

		[JsonIgnore]
		public bool Dirty => dirty;

		/// <summary>
		/// GradientAsset calls this after uploading a rebuilt texture.
		/// </summary>
		public void Apply()
		{
			dirty = false;
		}
		
		[SortableList("DistributionType", PropertyChangedType.GradientChanged, true)]
		[UISkipInside]
		public GradientDistribution DistributionType { get; set; }
	}


	public GradientSegment[] Segments { get; set; }


	public GradientSegment GetSegment(int idx) => Segments[idx];


	/// <summary>
	/// Five 64-sample slices make 320 colors. The 0.2 step per slice in GenerateDistribution and
	/// UpdateTexture equals 1/GradientParts.
	/// </summary>
	public const int GradientSize = 64;
	public const int GradientParts = 5;
	public const int GradientTotalSize = GradientSize * GradientParts;

	[JsonIgnore] 
	public SKColor[] Colors => colors;

	readonly SKColor[] colors;
	readonly SKColor[] textureColors;
	SKBitmap bitmap;
	Texture texture;

	/// <summary>
	/// Every segment starts over the whole of its slice, with no distribution.
	/// </summary>
	public GradientAsset()
	{
		colors = new SKColor[GradientTotalSize];
		textureColors = new SKColor[GradientTotalSize];
		Segments = new GradientSegment[GradientParts];
		for (int i = 0; i < GradientParts; i++)
			Segments[i] = new GradientSegment { Range = new RangeF(0, 1), DistributionType = new NoneDistribution() };
	}

	/// <summary>
	/// Colors are written as a 320x1 PNG. The setter copies as many pixels as the decoded image is
	/// wide, so that image must be no wider than GradientTotalSize. It neither sets dirty nor
	/// refreshes the bitmap.
	/// </summary>
	public byte[] Data
	{
		get
		{
			using var bmp = new SKBitmap(GradientTotalSize, 1, SKColorType.Rgba8888, SKAlphaType.Opaque);

			for (var i = 0; i < bmp.Width; i++)
			{
				bmp.SetPixel(i, 0, colors[i]);
			}

			using var data = bmp.Encode(SKEncodedImageFormat.Png, 100);
			return data.ToArray();
		}

		set
		{
			using var bmp = SKBitmap.Decode(value);

			for (var i = 0; i < bmp.Width; i++)
			{
				colors[i] = bmp.GetPixel(i, 0);
			}
		}
	}

	/// <summary>
	/// Asset-level flag for color changes. IsDirty combines it with each segment's flag.
	/// </summary>
	bool dirty;

    /// <summary>
    /// Returns a copy of one slice: segment 2 reads colors[128..191].
    /// </summary>
    public SKColor[] GetGradientData(int segment)
    {
        SKColor[] c = new SKColor[GradientSize];

        for (var i = 0; i < GradientSize; i++)
        {
	        c[i] = colors[segment * GradientSize + i];
        }

        return c;
    }

    /// <summary>
    /// c needs at least 64 entries. The texture is rebuilt on the next GetTexture.
    /// </summary>
    public void SetGradientData(int segment, SKColor[] c)
    {
        for (var i = 0; i < GradientSize; i++)
        {
	        colors[segment * GradientSize + i] = c[i];
        }

        dirty = true;
        UpdateBitmap();
    }

    public void Swap(int i0, int i1)
    {
	    // The clone lets the loop below overwrite both slices in place without reading values it
	    // has already changed.
	    var oldColors = (SKColor[])Colors.Clone();
		var aux0 = i0 * GradientSize;
		var aux1 = i1 * GradientSize;
		
        var aux = Segments[i1];
        var aux2 = Segments[i0];

		Segments[i0] = aux;
		Segments[i1] = aux2;

		for (var i = 0; i < GradientSize; i++)
		{
			colors[aux0 + i] = oldColors[aux1 + i];
			colors[aux1 + i] = oldColors[aux0 + i];
		}

		dirty = true;
		
		// Marking both distributions dirty makes each one redo its work for its new slot.
		var dist0 = Segments[i0].DistributionType?.GetDistribution();
		var dist1 = Segments[i1].DistributionType?.GetDistribution();
		
		if (dist0 != null)
			dist0.IsDirty = true;
		
		if (dist1 != null)
			dist1.IsDirty = true;
		
		UpdateBitmap();
    }

    DistributionSettings distributionSettings;

    /// <summary>
    /// Returns one child per segment whose distribution is not null, under a root FillDistribution
    /// that is created once and kept.
    /// </summary>
    public DistributionSettings GenerateDistribution()
    {
	    distributionSettings ??= new DistributionSettings
	    {
		    RootDistribution = new FillDistribution() 
	    };

	    //Check if distributions havent changed
	    int idx = 0;
	    // The loop reaches its last iteration only if each distributed segment seen so far matches
	    // the root's child at the same position. In that case the root is disabled, emptied
	    // without disposing and returned. A mismatch breaks out to the rebuild below.
	    for (var i = 0; i < Segments.Length; i++)
	    {
		    var seg = Segments[i];
		    if (seg.DistributionType?.GetDistribution() != null)
		    {
			    if(distributionSettings.RootDistribution.Count <= idx || distributionSettings.RootDistribution[idx] != seg.DistributionType?.GetDistribution())
			    {
				    //not the same. need to recreate
				    break;
			    }
			    idx++;
		    }

		    if (i == Segments.Length - 1)
		    {
			    distributionSettings.RootDistribution.Enabled = false;
			    distributionSettings.RootDistribution.ClearWithoutDispose();
			    return distributionSettings;
		    }
	    }


	    distributionSettings.RootDistribution.Enabled = true;
	    distributionSettings.RootDistribution.ClearWithoutDispose();

	    // Each slice spans 0.2 less this 0.01 gap, so segment 2 remaps to 0.4..0.59.
	    float offset = 0.01f;
	    for (int i = 0; i < Segments.Length; i++)
	    {
		    GradientSegment seg = Segments[i];

		    if (seg.DistributionType?.GetDistribution() != null)
		    {
			    float start = i * 0.2f;
			    float end = start + 0.2f - offset;

			    FillDistribution dist = new FillDistribution();

			    dist.Operation = DistributionOperation.Max;

			    // Blend combines by Max after remapping into its own slice. For segments after the
			    // first it adds an effect with a LessThan condition at start + 0.01 that subtracts
			    // 1. Add and Subtract remap into 0..0.2 and combine by adding or subtracting.
			    switch (seg.OperationMode)
			    {
				    case GradientOperationMode.Blend:
					   dist.Effects.Add(new ClampDistributionEffect());
					   dist.Effects.Add(new RemapDistributionEffect(){Range = new RangeF(start, end)});
					   if (i > 0)
					   {
						   dist.Effects.Add(new OperationDistributionEffect()
						    {
							    Condition = OperationDistributionEffect.ConditionType.LessThan,
							    ConditionValue = start + offset,
							    Value = 1.0f,
							    Operation = OperationDistributionEffect.OperationType.Subtract
						    });
					   }
					   break;
				    case GradientOperationMode.Add:
					   dist.Operation = DistributionOperation.Add;
					   dist.Effects.Add(new ClampDistributionEffect());
					   dist.Effects.Add(new RemapDistributionEffect()
					    {
						    Range = new RangeF(0, 0.2f)
					    });
					   break;
				   case GradientOperationMode.Subtract:
					   dist.Operation = DistributionOperation.Subtract;
					   dist.Effects.Add(new ClampDistributionEffect());
					   dist.Effects.Add(new RemapDistributionEffect()
					   {
						   Range = new RangeF(0, 0.2f)
					   });
					   break;
			    }
			    
			    dist.AddGet(seg.DistributionType.GetDistribution());

			    distributionSettings.RootDistribution.Add(dist);
		    }
	    }

	    // Order and indices are recomputed from zeroed counters once all the children are in
	    // place.
	    distributionSettings.RootDistribution.UpdateOrder();

		int depthIdx = 0;
		int propertyIdx = 0;
		int globalIdx = 0;

		int offsetIdx = 0;
	    distributionSettings.RootDistribution.UpdateIndices(ref depthIdx, ref propertyIdx, ref globalIdx, offsetIdx);

	    return distributionSettings;
    }

    /// <summary>
    /// Unlike GenerateDistribution, Load and Unload do not null-check DistributionType, so every
    /// segment must have one.
    /// </summary>
    public void Load(CommandList cl)
    {
	    foreach (var segment in Segments)
		    segment.DistributionType.GetDistribution()?.Deserialization(cl);
    }

    public void Unload()
    {
	    foreach (var segment in Segments)
			segment.DistributionType.GetDistribution()?.Unload();
    }

    private bool IsDirty()
    {
	    if (dirty)
		    return true;

	    foreach (var segment in Segments)
	    {
		    if(segment.Dirty)
			    return true;
	    }
	    
	    return false;
    }
    
    /// <summary>
    /// The texture is created lazily and rebuilt while anything is dirty. UpdateTexture clears all
    /// the flags.
    /// </summary>
    public Texture GetTexture()
    {
	    if(texture == null || IsDirty())
		    UpdateTexture();

	    return texture;
    }

    /// <summary>
    /// The bitmap is built only once. Later edits reach it through UpdateBitmap or direct SetPixel
    /// calls.
    /// </summary>
    public SKBitmap GetBitmap()
    {
        if (bitmap == null)
            UpdateBitmap();

        return bitmap;
    }

    /// <summary>
    /// Registers two actions under "Gradient": the first copies newColors back, the second copies
    /// oldColors. Each also refreshes the bitmap, sets dirty and raises GradientChanged.
    /// </summary>
    public void UpdateGradientAction(SKColor[] oldColors, SKColor[] newColors)
    {
	    ActionManager.Get.Add("Gradient", () =>
	    {
		    newColors.CopyTo(colors, 0);
		    UpdateBitmap();
		    dirty = true;
		    WorldCreator.Change(PropertyChangedType.GradientChanged);
	    },
		() => 
		{
			oldColors.CopyTo(colors, 0);
			UpdateBitmap();
			dirty = true;
			WorldCreator.Change(PropertyChangedType.GradientChanged);
		});
    }

    /// <summary>
    /// func is sampled at i/320, so the last sample is at 319/320, not 1. Colors and bitmap are
    /// written together. When recording, the colors before and after are cloned into the action.
    /// </summary>
    public void UpdateGradient(Func<float, SKColor> func, bool recordAction)
    {
	    if (bitmap == null)
		    UpdateBitmap();

	    SKColor[] oldColors = recordAction ? (SKColor[]) colors.Clone() : null;

	    for (int i = 0; i < GradientTotalSize; i++)
	    {
		    var col = func.Invoke(i / (float) (GradientTotalSize));
		    colors[i] = col;
		    bitmap.SetPixel(i, 0, col);
	    }

	    dirty = true;

	    if(recordAction)
		    UpdateGradientAction(oldColors, (SKColor[])colors.Clone());
    }

    /// <summary>
    /// func gets positions local to the slice (i/64); idx 1 fills colors[64..127].
    /// </summary>
    public void UpdateGradient(Func<float, SKColor> func, int idx, bool recordAction)
    {
	    if (bitmap == null)
		    UpdateBitmap();

	    SKColor[] oldColors = recordAction ? (SKColor[]) colors.Clone() : null;

	    int offset = GradientSize * idx;

	    for (int i = 0; i < GradientSize; i++)
	    {
		    var col = func.Invoke(i / (float) GradientSize);
		    colors[offset + i] = col;
		    bitmap.SetPixel(offset + i, 0, col);
	    }

	    dirty = true;
	    
	    if(recordAction)
		    UpdateGradientAction(oldColors, (SKColor[])colors.Clone());
    }

	/// <summary>
	/// Creates a 320x1 non-opaque bitmap on first use and copies every color into it.
	/// </summary>
	public void UpdateBitmap()
	{
		if (bitmap == null)
			bitmap = new SKBitmap(GradientTotalSize, 1, false);

		for (int i = 0; i < bitmap.Width; i++)
		{
			bitmap.SetPixel(i, 0, colors[i]);
		}
	}

	void Apply()
	{
		dirty = false;

		foreach (var segment in Segments)
			segment.Apply();
	}

	/// <summary>
	/// Builds textureColors from colors one segment at a time, uploads the result, then clears
	/// every dirty flag.
	/// </summary>
	public void UpdateTexture()
	{
		var gd = WorldCreator.Renderer.Graphics;

		float segSize = 1 / (float)GradientParts;

		for (var i = 0; i < Segments.Length; i++)
		{
			var seg = Segments[i];

			int offset = GradientSize * i;

			for (var j = 0; j < GradientSize; j++)
			{
				var fac = j / (float)GradientSize;

				// The local position is mapped into the segment's Range, then into its fifth of
				// the strip. Example: segment 1 with Range 0.5..1 at j 0 gives 0.5, then
				// 0.5*0.2+0.2 = 0.3, which samples between colors[95] and colors[96].
				fac = fac * (seg.Range.Max - seg.Range.Min) + seg.Range.Min;
				fac = fac * segSize + i * segSize;

				textureColors[offset + j] = SampleColor(this.colors, fac);
			}


			if (seg.DistributionType is NoneDistribution)
                continue;

            // A segment that is not NoneDistribution blends with the nearest earlier segment that
            // is also not NoneDistribution. That earlier slice is already final, because segments
            // are processed in ascending order.
            for (int k = i - 1; k >= 0; k--)
			{
				var prevSeg = Segments[k];

				if (prevSeg.DistributionType is NoneDistribution)
					continue;

				// The first Blend fraction of this slice mixes with the tail of segment k. With
				// Blend 0.25, j runs 0..15 and reads k's colors from (k+0.75)*0.2 up to the slice
				// end. With Blend 0, the loop breaks at once, before any division.
				float blendSize = (1 - seg.Blend) * segSize;

				for (var j = 0; j < GradientSize; j++)
				{
					var relativeJ = j / (float) GradientSize;
					if (relativeJ >= seg.Blend)
						break;

					// With BlendSmoothness 1, the weight runs from 0 to just under 1 across the
					// zone. Lower smoothness shifts it down before Saturate, so c0 keeps the
					// earlier slice's color for longer.
					var blendFac = relativeJ / seg.Blend -
					            (1.0f - seg.BlendSmoothness);

					var c0 = SampleColor(textureColors, k * segSize + blendSize + relativeJ * segSize);
					float interpFac = Dispatch.FloatExtensions.Saturate(blendFac);

					c0 = c0.Interpolate(textureColors[j + offset], interpFac);

					textureColors[j + offset] = c0;
				}
				
				break;
			}
		}

		// The colors go into a temporary staging texture that is copied on the GPU into the
		// sampled texture. The sampled texture is created once and reused.
		using var bitmapTexture = gd.ResourceFactory.CreateTexture(new TextureDescription((uint)GradientTotalSize, 1, 1, 1, 1,
			PixelFormat.B8_G8_R8_A8_UNorm, TextureUsage.Staging, TextureType.Texture2D));
		gd.UpdateTexture(bitmapTexture, textureColors, 0, 0, 0, bitmapTexture.Width, bitmapTexture.Height, 1, 0, 0);

		if(texture == null)
		{
			texture = gd.ResourceFactory.CreateTexture(new TextureDescription((uint) GradientTotalSize, 1, 1, 1, 1,
				PixelFormat.B8_G8_R8_A8_UNorm, TextureUsage.Sampled,
				TextureType.Texture2D));
		}

		var cl = WorldCreator.Renderer.MainCommandList;

		// If the main command list is already recording, it is flushed first and restarted
		// afterwards, so the caller still finds it begun.
		var begun = cl.CommandBufferBegun;
		if (begun)
		{
			WorldCreator.Renderer.FlushCommandsAndWait(cl, false);
		}

		cl.Begin();
		cl.CopyTexture(bitmapTexture, texture);
		cl.End();
		gd.SubmitCommands(cl);

		if (begun)
			cl.Begin();

		Apply();
	}

	/// <summary>
	/// Treats c as evenly spaced over 0..1, with pos expected in that range. On 320 colors, pos 0.5
	/// gives f 159.5, which mixes c[159] and c[160] by 0.5. The upper neighbour is held at the last
	/// color.
	/// </summary>
	internal static SKColor SampleColor(SKColor[] c, float pos)
    {
	    if (c.Length == 0)
		    return SKColors.Black;

	    if (c.Length == 1)
		    return c[0];

        var f = pos * (c.Length - 1);
        var idx = (int)f;

        var d = f - idx;

        return c[idx].Interpolate(c[((idx + 1).Min(c.Length - 1))], d);
    }
}

/// <summary>
/// Selects how GenerateDistribution combines a segment's distribution into the root.
/// </summary>
public enum GradientOperationMode
{
	Blend,
	Add,
	Subtract
}
