using System;
using System.Numerics;

namespace WorldCreator3.Core.Types;
/// <summary>
/// A rectangle given by its top-left corner and size, with Y growing downward. Used for control
/// bounds in pixels and for areas in normalized 0..1 space.
/// </summary>
public struct RectF : IEquatable<RectF> {
   public float X;
   public float Y;
   public float Width;
   public float Height;

   public RectF(float x, float y, float width, float height) {
      this.X = x;
      this.Y = y;
      this.Width = width;
      this.Height = height;
   }

   public float Left => this.X;
   public float Top => this.Y;
   public float Right => this.X + this.Width;
   public float Bottom => this.Y + this.Height;

   /// <summary>
   /// The top-left corner. Setting it moves the rectangle and keeps its size.
   /// </summary>
   public Vector2 Position {
      get => new(this.X, this.Y);
      set {
         this.X = value.X;
         this.Y = value.Y;
      }
   }
   public Vector2 Size {
      get => new(this.Width, this.Height);
      set {
         this.Width = value.X;
         this.Height = value.Y;
      }
   }
   public Vector2 RightBottom => new(this.Right, this.Bottom);
   public Vector2 Center => new(this.X + this.Width / 2, this.Y + this.Height / 2);

   /// <summary>
   /// Sets the rectangle from its left, top, right and bottom edges.
   /// </summary>
   public void Set(float left, float top, float right, float bottom) {
      this.X = left;
      this.Y = top;
      this.Width = right - left;
      this.Height = bottom - top;
   }

   /// <summary>
   /// Cuts rect down to the part that lies inside this one. A rect outside this one ends with zero
   /// width or height, so nothing of it is left to draw or visit.
   /// </summary>
   public void Clip(ref RectF rect) {
      float left = MathF.Max(rect.Left, this.Left);
      float top = MathF.Max(rect.Top, this.Top);
      float right = MathF.Min(rect.Right, this.Right);
      float bottom = MathF.Min(rect.Bottom, this.Bottom);
      rect = new RectF(left, top, MathF.Max(right - left, 0), MathF.Max(bottom - top, 0));
   }

   /// <summary>
   /// Returns this rectangle extended by amount on every side, so 25 makes it 50 wider and higher.
   /// </summary>
   public RectF Grow(float amount) => new(this.X - amount, this.Y - amount, this.Width + amount * 2, this.Height + amount * 2);

   /// <summary>
   /// Returns this rectangle with size added to its size, around the same center.
   /// </summary>
   public RectF ResizeCentered(Vector2 size) => new(this.X - size.X / 2, this.Y - size.Y / 2, this.Width + size.X, this.Height + size.Y);

   public RectF Translate(Vector2 offset) => new(this.X + offset.X, this.Y + offset.Y, this.Width, this.Height);

   /// <summary>
   /// Returns the rectangle with its edges rounded to whole pixels.
   /// </summary>
   public RectF Round() {
      float left = MathF.Round(this.Left), top = MathF.Round(this.Top);
      return new RectF(left, top, MathF.Round(this.Right) - left, MathF.Round(this.Bottom) - top);
   }

   /// <summary>
   /// Places a rectangle given in this one's normalized 0..1 space into this one's space. For
   /// example, (0.5, 0, 0.5, 1) inside (100, 0, 200, 50) gives (200, 0, 100, 50).
   /// </summary>
   public RectF AlignNormalizedRect(RectF normalized) =>
      new(this.X + normalized.X * this.Width, this.Y + normalized.Y * this.Height, normalized.Width * this.Width, normalized.Height * this.Height);

   /// <summary>
   /// True for points on the left and top edges and inside; the right and bottom edges belong to
   /// the next rectangle.
   /// </summary>
   public bool Contains(Vector2 point) => point.X >= this.Left && point.X < this.Right && point.Y >= this.Top && point.Y < this.Bottom;

   public bool Equals(RectF other) => this.X == other.X && this.Y == other.Y && this.Width == other.Width && this.Height == other.Height;
   public override bool Equals(object obj) => obj is RectF other && this.Equals(other);
   public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Width, this.Height);
   public static bool operator ==(RectF a, RectF b) => a.Equals(b);
   public static bool operator !=(RectF a, RectF b) => !a.Equals(b);
}
