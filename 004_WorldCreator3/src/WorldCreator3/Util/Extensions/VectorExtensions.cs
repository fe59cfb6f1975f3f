using System;
using System.Numerics;
using WorldCreator3.Core.Types;

namespace WorldCreator3.Util.Extensions
{
	public static class VectorExtensions
	{
		/// <summary>
		/// Component index of v: 0 is X, 1 is Y.
		/// </summary>
		public static float Get(this Vector2 v, int index) => v[index];

		/// <summary>
		/// Componentwise maximum.
		/// </summary>
		public static Vector2 Max(this Vector2 a, Vector2 b) => Vector2.Max(a, b);

		/// <summary>
		/// A copy of v with component index set to value.
		/// </summary>
		public static Vector2 Set(this Vector2 v, float value, int index)
		{
			v[index] = value;
			return v;
		}

		public static Vector3 Set(this Vector3 v, float value, int index)
		{
			v[index] = value;
			return v;
		}

		/// <summary>
		/// Signed angle in radians that turns a onto b; positive from X towards Y.
		/// </summary>
		public static float GetAngle(this Vector2 a, Vector2 b) => MathF.Atan2(a.X * b.Y - a.Y * b.X, Vector2.Dot(a, b));

		/// <summary>
		/// Normalized Web Mercator (0..1 from west to east and from north to south, as map tiles
		/// run) to (longitude, latitude) in degrees. (0.5, 0.5) is (0, 0).
		/// </summary>
		public static Vector2 MercatorToLonLat(this Vector2 m)
		{
			double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * m.Y)));
			return new Vector2(m.X * 360f - 180f, (float)(lat * 180 / Math.PI));
		}

		public static Vector2 LonLatToMercator(this Vector2 lonLat)
		{
			double lat = lonLat.Y * Math.PI / 180;
			return new Vector2((lonLat.X + 180f) / 360f, (float)((1 - Math.Asinh(Math.Tan(lat)) / Math.PI) / 2));
		}

		/// <summary>
		/// W is 0.
		/// </summary>
		public static Vector4 ToVector4(this Vector3 v) => new Vector4(v, 0);

		public static StoreVector4<float> ToStoreVector4(this Vector4 v) => new StoreVector4<float>(v.X, v.Y, v.Z, v.W);
	}
}
