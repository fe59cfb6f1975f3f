namespace WorldCreator3.Core.Types;
/// <summary>
/// An integer size or position, such as the size of one mip level.
/// </summary>
public struct Point2 {
   public int X;
   public int Y;
   public Point2(int x, int y) { this.X = x; this.Y = y; }
}
