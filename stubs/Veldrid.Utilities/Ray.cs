// Stand-in for Veldrid.Utilities (not served by any registry): the ray the project casts into its
// scene (an origin and a direction).
using System.Numerics;

namespace Veldrid.Utilities
{
	public struct Ray
	{
		public Vector3 Origin;
		public Vector3 Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			Origin = origin;
			Direction = direction;
		}

		public Vector3 GetPosition(float distance) => Origin + Direction * distance;
	}
}
