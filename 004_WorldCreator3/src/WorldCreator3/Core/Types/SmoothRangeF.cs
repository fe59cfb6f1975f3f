namespace WorldCreator3.Core.Types;
public struct SmoothRangeF {
   public float MinSmooth;
   public float Min;
   public float Max;
   public float MaxSmooth;

   /// <summary>
   /// Gets/sets the inner min/max range without changing the offset of min/max smooth
   /// </summary>
   public RangeF InnerRange {
      get => new(this.Min, this.Max);
      set {
         // Both offsets are read before Min and Max change and reapplied afterwards, so the smooth
         // edges move with the inner range. For example, Min 10 with MinSmooth 8 has offset 2, and
         // setting Min to 20 gives MinSmooth 18.
         float minSmoothOffset = this.MinSmoothOffset;
         float maxSmoothOffset = this.MaxSmoothOffset;
         this.Min = value.Min;
         this.Max = value.Max;
         this.MinSmoothOffset = minSmoothOffset;
         this.MaxSmoothOffset = maxSmoothOffset;
      }
   }

   /// <summary>
   /// Gets/sets the max offset of MaxSmooth from Max
   /// </summary>
   public float MaxSmoothOffset {
      get => this.MaxSmooth - this.Max;
      set => this.MaxSmooth = this.Max + value;
   }
   /// <summary>
   /// Gets/sets the min offset of MinSmooth from Min
   /// </summary>
   public float MinSmoothOffset {
      get => this.Min - this.MinSmooth;
      set => this.MinSmooth = this.Min - value;
   }

   /// <summary>
   /// Is this range valid?
   /// <para>This checks that min is not above max and min smooth and max smooth contain the current range</para>
   /// </summary>
   public bool IsValid => this.Max >= this.Min && this.MinSmooth < this.Min && this.MaxSmooth > this.Max;

   /// <summary>
   /// The parameter order (min, max, minSmooth, maxSmooth) differs from the field order.
   /// </summary>
   public SmoothRangeF(float min, float max, float minSmooth, float maxSmooth) {
      this.MinSmooth = minSmooth;
      this.MaxSmooth = maxSmooth;
      this.Min = min;
      this.Max = max;
   }
   /// <summary>
   /// A range without smooth edges: MinSmooth and MaxSmooth sit on Min and Max.
   /// </summary>
   public SmoothRangeF(float min, float max) : this(min, max, min, max) { }
   /// <summary>
   /// Returns an instance with all values clamped inside the given range
   /// </summary>
   public SmoothRangeF Clamp(float min, float max) {
      SmoothRangeF result = this;
      if (result.Min < min)
         result.Min = min;
      else if (result.Min > max)
         result.Min = max;
      if (result.MinSmooth < min)
         result.MinSmooth = min;
      else if (result.MinSmooth > max)
         result.MinSmooth = max;

      if (result.Max > max)
         result.Max = max;
      else if (result.Max < min)
         result.Max = min;
      if (result.MaxSmooth > max)
         result.MaxSmooth = max;
      else if (result.MaxSmooth < min)
         result.MaxSmooth = min;

      return result;
   }
}
