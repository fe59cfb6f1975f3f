using System.Numerics;

namespace WorldCreator3.Core.Types;
/// <summary>
/// A curve on the unit square through control points sorted by X. Each segment is a cubic Bezier
/// from a point along its right tangent to the next point's left tangent; before the first and
/// after the last point the curve is flat. A new curve is the identity line from (0,0) to (1,1).
/// </summary>
public class Curve {
   public class ControlPoint {
      public Vector2 Position { get; set; }
      /// <summary>
      /// Offsets from Position; the left one points back (X &lt;= 0), the right one forward.
      /// </summary>
      public Vector2 LeftTangent { get; set; }
      public Vector2 RightTangent { get; set; }

      public ControlPoint Clone() => (ControlPoint)MemberwiseClone();
   }

   [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
   public List<ControlPoint> ControlPoints { get; set; }

   public Curve() {
      ControlPoints = new List<ControlPoint> { new() { Position = Vector2.Zero }, new() { Position = Vector2.One } };
      RecalcTangents(0);
      RecalcTangents(1);
   }

   public Curve Clone() {
      var c = new Curve();
      c.Set(this);
      return c;
   }

   /// <summary>
   /// Replaces the points with copies of the other curve's points.
   /// </summary>
   public void Set(Curve other) => ControlPoints = other.ControlPoints.Select(p => p.Clone()).ToList();

   /// <summary>
   /// Adds a point at pos (kept inside the unit square) where it keeps the X order, with fresh
   /// tangents.
   /// </summary>
   public void Insert(Vector2 pos) {
      pos = Vector2.Clamp(pos, Vector2.Zero, Vector2.One);
      int i = ControlPoints.FindIndex(p => p.Position.X > pos.X);
      if (i < 0) i = ControlPoints.Count;
      ControlPoints.Insert(i, new ControlPoint { Position = pos });
      RecalcTangents(i);
   }

   /// <summary>
   /// Catmull-Rom tangents: the slope through both neighbours, each handle a third of the way to
   /// its neighbour in X. An end point mirrors its inner handle.
   /// </summary>
   public void RecalcTangents(int i) {
      var p = ControlPoints[i];
      Vector2 prev = i > 0 ? ControlPoints[i - 1].Position : p.Position;
      Vector2 next = i < ControlPoints.Count - 1 ? ControlPoints[i + 1].Position : p.Position;
      float dx = next.X - prev.X;
      var dir = new Vector2(1, dx > 0 ? (next.Y - prev.Y) / dx : 0);
      float left = (p.Position.X - prev.X) / 3, right = (next.X - p.Position.X) / 3;
      if (i == 0) left = right;
      if (i == ControlPoints.Count - 1) right = left;
      p.LeftTangent = -left * dir;
      p.RightTangent = right * dir;
   }

   /// <summary>
   /// The four Bezier points of segment i (point i to point i + 1). A handle reaching past the
   /// other end in X is shortened along its direction, so X never runs backwards.
   /// </summary>
   public void GetClampedValues(int i, out Vector2 t1i, out Vector2 t2i, out Vector2 t1o, out Vector2 t2o) {
      ControlPoint a = ControlPoints[i], b = ControlPoints[i + 1];
      float dx = b.Position.X - a.Position.X;
      Vector2 r = a.RightTangent, l = -b.LeftTangent;
      if (r.X > dx) r *= dx / r.X;
      if (l.X > dx) l *= dx / l.X;
      t1i = a.Position;
      t2i = a.Position + new Vector2(MathF.Max(r.X, 0), r.Y);
      t1o = b.Position - new Vector2(MathF.Max(l.X, 0), l.Y);
      t2o = b.Position;
   }

   /// <summary>
   /// The curve's value at x, as the editor draws it. A segment whose handle has no X extent is a
   /// step: it keeps the start value until the end point's X.
   /// </summary>
   public float Get(float x) {
      var pts = ControlPoints;
      if (pts.Count == 0) return 0;
      if (x <= pts[0].Position.X) return pts[0].Position.Y;
      for (int i = 0; i < pts.Count - 1; i++) {
         if (x > pts[i + 1].Position.X) continue;
         GetClampedValues(i, out var p0, out var p1, out var p2, out var p3);
         if (p1.X == p0.X || p2.X == p3.X) return x < p3.X ? p0.Y : p3.Y;
         // X(t) rises monotonically once the handles are clamped, so bisection finds t.
         float lo = 0, hi = 1, t = 0.5f;
         for (int k = 0; k < 32; k++) {
            t = (lo + hi) * 0.5f;
            if (Bezier(p0, p1, p2, p3, t).X < x) lo = t; else hi = t;
         }
         return Bezier(p0, p1, p2, p3, t).Y;
      }
      return pts[^1].Position.Y;
   }

   /// <summary>
   /// Writes 256 samples evenly spaced over 0..1 (sample i at i / 255), the block the shaders read.
   /// </summary>
   public unsafe void PackData(float* data) {
      for (int i = 0; i < 256; i++)
         data[i] = Get(i / 255f);
   }

   private static Vector2 Bezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t) {
      float u = 1 - t;
      return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
   }
}
