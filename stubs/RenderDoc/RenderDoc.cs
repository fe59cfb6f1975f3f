// Stand-in for Veldrid's RenderDoc frame-capture hook (not served by any registry): no capture tool
// is ever attached, so nothing is captured.
namespace Veldrid
{
	public class RenderDoc
	{
		public bool IsTargetControlConnected() => false;
		public void StartFrameCapture() { }
		public void EndFrameCapture() { }
	}
}
