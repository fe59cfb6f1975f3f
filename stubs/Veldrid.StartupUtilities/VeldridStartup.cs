// Stand-in for Veldrid.StartupUtilities (not served by any registry): creates the stand-in
// graphics device for a stand-in window; its swapchain has the window's size.
using Veldrid.Sdl2;

namespace Veldrid.StartupUtilities
{
	public static class VeldridStartup
	{
		public static GraphicsDevice CreateGraphicsDevice(Sdl2Window window, GraphicsDeviceOptions options, GraphicsBackend preferredBackend)
		{
			// The adapter list handed to the selection callback is empty: this machine has no GPU.
			options.SelectDeviceCallback?.Invoke(Array.Empty<string>());
			return new GraphicsDevice((uint)window.Bounds.Width, (uint)window.Bounds.Height);
		}
	}
}
