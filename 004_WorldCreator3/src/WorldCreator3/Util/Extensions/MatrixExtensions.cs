/*
 * Helpers on System.Numerics matrices: Euler angles in degrees read from an inverted 4x4 matrix,
 * row-vector transforms, inverses that fall back to Identity, and flattening a 4x4 matrix into 16
 * floats.
 */
using System;
using System.Numerics;
using Veldrid.Utilities;
using Dispatch;

namespace WorldCreator3.Util.Extensions
{
	public static class MatrixExtensions
	{
		public static Vector3 GetAngles(this Matrix4x4 mat)
		{
			// The angles describe the rotation of the inverse, not of mat; only the quaternion
			// from Decompose is used.
			Matrix4x4.Invert(mat, out var inverted);

			Matrix4x4.Decompose(inverted, out Vector3 scale, out Quaternion rotation, out Vector3 translation);

			float sinr_cosp = 2 * (rotation.W * rotation.X + rotation.Y * rotation.Z);
			float cosr_cosp = 1 - 2 * (rotation.X * rotation.X + rotation.Y * rotation.Y);
			float pitch = MathF.Atan2(sinr_cosp, cosr_cosp);

			// yaw (y-axis rotation)
			float sinp = 2 * (rotation.W * rotation.Y - rotation.Z * rotation.X);
			// Rounding can push |sinp| to 1 or past it, where Asin would give NaN, so the result
			// is set to ±90 degrees with sinp's sign.
			float yaw = MathF.Abs(sinp) >= 1 ? MathF.CopySign(MathF.PI / 2, sinp) : MathF.Asin(sinp);

			// roll (z-axis rotation)
			float siny_cosp = 2 * (rotation.W * rotation.Z + rotation.X * rotation.Y);
			float cosy_cosp = 1 - 2 * (rotation.Y * rotation.Y + rotation.Z * rotation.Z);
			float roll = MathF.Atan2(siny_cosp, cosy_cosp);
			return new Vector3(pitch.RadiansToDegrees(), yaw.RadiansToDegrees(), roll.RadiansToDegrees());
		}

		public static Vector2 Transform(this Matrix3x2 m, Vector2 position)
		{
			// Row-vector convention, x*M11 + y*M21 + M31, so M31 and M32 carry the translation.
			return new Vector2(m.M11 * position.X + m.M21 * position.Y + m.M31, m.M12 * position.X + m.M22 * position.Y + m.M32);
		}

		public static Matrix3x2 Invert(this Matrix3x2 m)
		{
			// A non-invertible matrix yields Identity instead of a failure flag.
			return Matrix3x2.Invert(m, out var v) ? v : Matrix3x2.Identity;
		}

		public static Matrix4x4 Invert(this Matrix4x4 m)
		{
			return Matrix4x4.Invert(m, out var v) ? v : Matrix4x4.Identity;
		}

		/// <summary>
		/// Row 4 is added as translation with an implied w of 1, and w is dropped, so no
		/// perspective divide happens.
		/// </summary>
		public static Vector3 Transform(this Matrix4x4 m, Vector3 position)
		{
			return
				new Vector3(
				position.X * m.M11 + position.Y * m.M21 + position.Z * m.M31 + m.M41,
				position.X * m.M12 + position.Y * m.M22 + position.Z * m.M32 + m.M42,
				position.X * m.M13 + position.Y * m.M23 + position.Z * m.M33 + m.M43);
		}

		public static Vector4 Transform(this Matrix4x4 m, Vector4 position)
		{
			return
				new Vector4(
				position.X * m.M11 + position.Y * m.M21 + position.Z * m.M31 + position.W * m.M41,
				position.X * m.M12 + position.Y * m.M22 + position.Z * m.M32 + position.W * m.M42,
				position.X * m.M13 + position.Y * m.M23 + position.Z * m.M33 + position.W * m.M43,
				position.X * m.M14 + position.Y * m.M24 + position.Z * m.M34 + position.W * m.M44);
		}

		public static void FillArray(this Matrix4x4 m, float[] a)
		{
			// Row-major layout: Mrc goes to index (r-1)*4 + (c-1); a needs at least 16 slots.
			a[0] = m.M11;
			a[1] = m.M12;
			a[2] = m.M13;
			a[3] = m.M14;
			a[4] = m.M21;
			a[5] = m.M22;
			a[6] = m.M23;
			a[7] = m.M24;
			a[8] = m.M31;
			a[9] = m.M32;
			a[10] = m.M33;
			a[11] = m.M34;
			a[12] = m.M41;
			a[13] = m.M42;
			a[14] = m.M43;
			a[15] = m.M44;
		}
	}

}
