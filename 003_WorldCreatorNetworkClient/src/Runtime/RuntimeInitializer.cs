/*
 * Internal hook whose static Initialize method has an empty body.
 */
namespace Runtime
{
	internal class RuntimeInitializer
	{
		private static bool initialized;

		internal static void Initialize()
		{
		}
	}
}
