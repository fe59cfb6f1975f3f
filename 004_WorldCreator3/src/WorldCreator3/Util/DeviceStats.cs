/*
 * Reads Vulkan physical-device properties once at construction to describe the GPU: size of the
 * first memory heap, device name, vendor label and driver version, which ToString formats for
 * display. The device is kept so that the allocated-memory figure is read fresh on each access.
 */
using System;
using System.Text;
using Vulkan;
using Veldrid;
using System.ComponentModel;

namespace WorldCreator3.Util
{
    [Localizable(false)]
    public class DeviceStats
    {
        public readonly ulong TotalDeviceMemory;
        public readonly string DeviceName;
        public readonly string DriverVersion;
        public readonly string VendorName;

        private GraphicsDevice device;

        /// <summary>
        /// Integer division truncates, e.g. 8589934592 bytes gives 8192 MB.
        /// </summary>
        public int TotalDeviceMemoryMB => (int)(TotalDeviceMemory / 1024 / 1024);
        public int TotalAllocatedMB => (int)(device.TotalAllocatedBytes / 1024 / 1024);

        /// <summary>
        /// Counts bytes up to and including the first zero, then decodes that count minus one as
        /// ASCII; a leading zero gives an empty string, and the buffer must contain a zero.
        /// </summary>
        private unsafe string ToByteStringUntilZeroNullTerminator(byte* ptr)
        {
            int len = 0;

            while (ptr[len++] != 0) ;

            return Encoding.ASCII.GetString(ptr, len - 1);
        }

        public unsafe DeviceStats(GraphicsDevice device)
        {
            device.GetVulkanInfo(out BackendInfoVulkan info);

            var props = new VkPhysicalDeviceMemoryProperties();
            VulkanNative.vkGetPhysicalDeviceMemoryProperties(info.PhysicalDevice, &props);
            TotalDeviceMemory = props.memoryHeaps_0.size;

            var properties = new VkPhysicalDeviceProperties();
            VulkanNative.vkGetPhysicalDeviceProperties(info.PhysicalDevice, &properties);

            DeviceName = ToByteStringUntilZeroNullTerminator(&properties.deviceName.FixedElementField);

            uint vendor = properties.driverVersion;

            // The vendor ID selects the vendor label; an unmatched ID shows the raw number.
            switch (properties.vendorID)
            {
                case 4098:
                    VendorName = "AMD";
                    DriverVersion = "0x" + vendor;
                    break;
                case 4318:
                    VendorName = "NVIDIA";
                    // The packed value splits into 10, 8, 8 and 6 bit fields, so
                    // (1<<22)|(2<<14)|(3<<6)|4 formats as 1.2.3.4.
                    uint major = (vendor >> 22) & 0x3ff;
                    uint minor = (vendor >> 14) & 0xff;
                    uint secondaryBranch = (vendor >> 6) & 0xff;
                    uint tertiaryBranch = vendor & 0x3f;
                    DriverVersion = $"{major}.{minor}.{secondaryBranch}.{tertiaryBranch}";
                    break;
                case 32902:
                    VendorName = "INTEL";
                    DriverVersion = "0x" + vendor;
                    break;
                default:
                    VendorName = "vendorID = " + properties.vendorID;
                    DriverVersion = "0x" + vendor;
                    break;
            }

            this.device = device;
        }

        public override string ToString()
        {
            return $"Device Stats\nDevice: {VendorName} {DeviceName}\nDriver Version: {DriverVersion}\nVRAM: {TotalDeviceMemoryMB} MB\n";
        }
    }
}
