/*
 * Plain storage structs that hold two, three or four values of one value type in public fields.
 * Each constructor sets every field.
 */
namespace WorldCreator3.Core.Types;
public struct StoreVector2<T> where T : struct {
   public T X;
   public T Y;
   public StoreVector2(T x, T y) { this.X = x; this.Y = y; }
}

internal struct StoreVector3<T> where T : struct {
   public T X;
   public T Y;
   public T Z;
   public StoreVector3(T x, T y, T z) { this.X = x; this.Y = y; this.Z = z; }
}

public struct StoreVector4<T> where T : struct {
   public T X;
   public T Y;
   public T Z;
   public T W;
   public StoreVector4(T x, T y, T z, T w) { this.X = x; this.Y = y; this.Z = z; this.W = w; }
}
