/*
 * Ray–plane test: false when the ray runs parallel to the plane or the hit lies at or behind the
 * origin; d is measured in multiples of Direction.
 */
using System;
using System.Numerics;
using Veldrid.Utilities;

namespace WorldCreator3.Util.Extensions
{
	public static class RayExtensions
	{
		public static bool Intersects(this Ray ray, Plane plane, out float d)
		{
			float denominator = Vector3.Dot(plane.Normal, ray.Direction);

			if (Math.Abs(denominator) <= float.Epsilon)
			{
				d = 0;
				return false;
			}

			d = (-Vector3.Dot(plane.Normal, ray.Origin) - plane.D) /
					denominator;

			if (d <= float.Epsilon)
				return false;

			return true;
		}
	}
}
