namespace WorldCreator3.Core.Types;
/// <summary>
/// A min/max pair of floats. The two fields are copied as they are into shader constants.
/// </summary>
public struct RangeF {
   public float Min;
   public float Max;

   public RangeF(float min, float max) {
      this.Min = min;
      this.Max = max;
   }
}
