// Stand-in for the Vulkan bindings used beside Veldrid (not served by any registry): plain handle
// values, flags and structs. There is no Vulkan driver behind them; queries report nothing.
using System.Runtime.InteropServices;

namespace Vulkan
{
	public struct VkInstance
	{
		public IntPtr Handle;
		public VkInstance(IntPtr handle) => Handle = handle;
		// No driver is loaded, so no entry point can be resolved.
		public IntPtr GetInstanceProcAddr(VkInstance instance, string name) => IntPtr.Zero;
		public IntPtr GetDeviceProcAddr(VkDevice device, string name) => IntPtr.Zero;
	}

	public struct VkDevice
	{
		public IntPtr Handle;
		public VkDevice(IntPtr handle) => Handle = handle;
	}

	public struct VkImage { public ulong Handle; }

	public struct VkDeviceMemory { public ulong Handle; }

	[Flags]
	public enum VkAccessFlags
	{
		ShaderRead = 0x20,
		ShaderWrite = 0x40,
		TransferRead = 0x800,
		TransferWrite = 0x1000,
		HostRead = 0x2000,
		HostWrite = 0x4000,
		VK_ACCESS_SHADER_READ_BIT = ShaderRead,
		VK_ACCESS_SHADER_WRITE_BIT = ShaderWrite,
		VK_ACCESS_TRANSFER_READ_BIT = TransferRead,
		VK_ACCESS_TRANSFER_WRITE_BIT = TransferWrite,
	}

	[Flags]
	public enum VkPipelineStageFlags
	{
		ComputeShader = 0x800,
		Transfer = 0x1000,
		Host = 0x4000,
		AllCommands = 0x10000,
		VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT = ComputeShader,
	}

	public enum VkFormat { R8G8B8A8Unorm = 37 }

	public enum VkImageLayout { ShaderReadOnlyOptimal = 5 }

	public enum VkImageTiling { Linear = 1 }

	public struct VkMemoryHeap { public ulong size; }

	public struct VkPhysicalDeviceMemoryProperties { public VkMemoryHeap memoryHeaps_0; }

	public struct VkPhysicalDeviceProperties
	{
		[StructLayout(LayoutKind.Sequential, Size = 256)]
		public struct DeviceNameBuffer { public byte FixedElementField; }

		public uint driverVersion;
		public uint vendorID;
		public DeviceNameBuffer deviceName;
	}

	public static unsafe class VulkanNative
	{
		// There is no physical device: the structs keep their zeroed values (no heap, empty name).
		public static void vkGetPhysicalDeviceMemoryProperties(IntPtr physicalDevice, VkPhysicalDeviceMemoryProperties* properties) { }
		public static void vkGetPhysicalDeviceProperties(IntPtr physicalDevice, VkPhysicalDeviceProperties* properties) { }
	}
}

namespace Vulkan.Initializers
{
	// Namespace imported by the callers; nothing from it is called.
	public static class VkInitializers { }
}
