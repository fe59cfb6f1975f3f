/*
 * Uploads CPU-side data into Veldrid uniform and structured buffers, wraps a rebuildable graphics
 * pipeline, and generates GLSL block declarations from struct fields by reflection. Uniform buffer
 * sizes are rounded up to a multiple of 16 bytes, and buffers are created lazily on the first
 * Update. They are recreated when the needed size changes. Each Update either writes straight
 * through the GraphicsDevice or records the write into a CommandList, followed by a barrier from
 * host write to shader access. Every wrapper takes its device from WorldCreator.Renderer.Graphics,
 * so that renderer must exist before the first Update or Rebuild.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;

using Veldrid;

using Vulkan;

using WorldCreator;

namespace WorldCreator3.Render
{
    [Localizable(false)]
    public static class ConstantBufferHelper
    {
        /// <summary>
        /// Maps a .NET field type to a GLSL type name by matching the type's Name, with enums
        /// replaced by their underlying integer type. For generic vector and quaternion types, the
        /// element type picks the prefix, so Vector3 of Double gives "dvec3". Unmatched types fall
        /// through to the final return.
        /// </summary>
        public static string GetGLSLType(Type t)
        {
            if (t.IsEnum)
                t = t.GetEnumUnderlyingType();
            string typeName = t.Name;
            // Strips the generic arity suffix, for example "Vector2`1" becomes "Vector2", so
            // generic and non-generic names hit the same case.
            if (t.GenericTypeArguments.Length > 0)
                typeName = typeName[0..^2];
            switch (typeName)
            {
                case "Int32":
                    return "int";
                case "Vector2":
                    {
                        var type = t.GenericTypeArguments[0].Name;
                        switch (type)
                        {
                            case "Single":
                                return "vec2";
                            case "Double":
                                return "dvec2";
                            case "Int32":
                                return "ivec2";
                        }
                        break;
                    }
                case "Vector3":
                    {
                        var type = t.GenericTypeArguments[0].Name;
                        switch (type)
                        {
                            case "Single":
                                return "vec3";
                            case "Double":
                                return "dvec3";
                            case "Int32":
                                return "ivec3";
                        }
                        break;
                    }
                case "Vector4":
                    return "vec4";
                case "Quaternion":
                    {
                        var type = t.GenericTypeArguments[0].Name;
                        switch (type)
                        {
                            case "Single":
                                return "quat";
                            case "Double":
                                return "dquat";
                        }
                        break;
                    }
                case "Matrix4x4":
                    return "mat4x4";
                case "Boolean":
                    return "bool";
                case "Single":
                    return "float";
            }
            return "";
        }

        /// <summary>
        /// Emits a GLSL uniform block named after the type, with one member per public field, and
        /// names the instance g_&lt;lowercased type name&gt;_context. For example, struct Camera
        /// with a Matrix4x4 View field at set 0, binding 1 yields "uniform Camera { mat4x4 View; }
        /// g_camera_context;".
        /// </summary>
        public static string GetShaderCode(this Type t, int set, int binding)
        {
            string code = $"layout(set = {set}, binding = {binding}) uniform {t.Name} {{\n";
            foreach (var f in t.GetFields())
            {
                // A field whose type name ends in "C" is declared as a vec4 array sized by its
                // marshalled byte size divided by 16. A 64-byte field becomes vec4 Name[4].
                // Integer division drops any remainder.
                if (f.FieldType.Name.EndsWith("C"))
                    code += $"    vec4 {f.Name}[{Marshal.SizeOf(f.FieldType) / 16}];\n";
                else
                    code += $"    {GetGLSLType(f.FieldType)} {f.Name}\t;\n";
            }
            return code + $"}} g_{t.Name.ToLower()}_context;\n\n";
        }
    }
    /// <summary>
    /// Holds one struct of T in Data. Callers edit Data in place and then call Update, which copies
    /// the whole struct into a uniform buffer.
    /// </summary>
    public class ManagedConstantBuffer<T> : IDisposable where T : struct
    {
        public T Data;
        public readonly uint Size;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DeviceBuffer DeviceBuffer { get; private set; }
        public ManagedConstantBuffer()
        {
            // Rounds the marshalled size up to a multiple of 16. For example, 20 bytes gives
            // ceil(1.25) = 2, so 32 bytes. It is computed once, so the buffer is never resized.
            Size = ((uint)Math.Ceiling(Marshal.SizeOf(Data) / 16f)) * 16;
        }

        public void Update(CommandList cl = null)
        {
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;
            if (DeviceBuffer == null)
            {
                DeviceBuffer = gd.ResourceFactory.CreateBuffer(new BufferDescription(Size, BufferUsage.UniformBuffer | BufferUsage.Dynamic));
            }
            if (cl == null)
                gd.UpdateBuffer(DeviceBuffer, 0, ref Data);
            else
            {
                // Only this overload begins an unbegun list. The other Update methods here record
                // into the list as given.
                if (!cl.CommandBufferBegun)
                    cl.Begin();
                cl.UpdateBuffer(DeviceBuffer, 0, ref Data);
                // Makes the host write visible to shader reads in any later pipeline stage.
                cl.Barrier(VkAccessFlags.HostWrite, VkAccessFlags.ShaderRead, VkPipelineStageFlags.Host, VkPipelineStageFlags.AllCommands);
            }
        }
        public void Dispose()
        {
            // Clearing the reference means a later Update allocates a fresh buffer instead of
            // using a disposed one.
            DeviceBuffer?.Dispose();
            DeviceBuffer = null;
        }
    }
    /// <summary>
    /// An untyped uniform buffer whose size follows the data passed in. Each Update returns true
    /// when it replaced DeviceBuffer, which means anything still holding the old buffer now holds a
    /// disposed one.
    /// </summary>
    public class ManagedConstantBuffer : IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint bufferSize;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DeviceBuffer backingBuffer;

        public uint Size { get => bufferSize; private set => bufferSize = value; }
        public DeviceBuffer DeviceBuffer { get => backingBuffer; private set => backingBuffer = value; }

        public bool Update(byte[] src, CommandList cl = null)
        {
            bool recreated = false;
            var newSize = ((uint)Math.Ceiling(src.Length / 16f)) * 16;
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;
            // This byte[] overload recreates the buffer on any size change, shrinking as well as
            // growing. For example, 40 bytes gives 48; a later 20-byte update gives 32, which
            // differs from 48, so the buffer is rebuilt.
            if (DeviceBuffer == null || newSize != Size)
            {
                Size = newSize;
                DeviceBuffer?.Dispose();
                DeviceBuffer = gd.ResourceFactory.CreateBuffer(new BufferDescription(Size, BufferUsage.UniformBuffer | BufferUsage.Dynamic));
                recreated = true;
            }
            if (cl == null)
                gd.UpdateBuffer(DeviceBuffer, 0, src);
            else
            {
                cl.UpdateBuffer(DeviceBuffer, 0, src);
                cl.Barrier(VkAccessFlags.HostWrite, VkAccessFlags.ShaderRead, VkPipelineStageFlags.Host, VkPipelineStageFlags.AllCommands);
            }
            return recreated;
        }
        public bool Update(IntPtr src, uint len, CommandList cl = null)
        {
            bool recreated = false;
            var newSize = ((uint)Math.Ceiling(len / 16f)) * 16;
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;
            // The pointer overload only grows the buffer. A smaller write reuses the larger
            // buffer, writes len bytes at offset 0 and leaves the remaining bytes as they were.
            if (DeviceBuffer == null || newSize > Size)
            {
                Size = newSize;
                DeviceBuffer?.Dispose();
                DeviceBuffer = gd.ResourceFactory.CreateBuffer(new BufferDescription(Size, BufferUsage.UniformBuffer | BufferUsage.Dynamic));
                recreated = true;
            }
            if (cl == null)
                gd.UpdateBuffer(DeviceBuffer, 0, src, len);
            else
            {
                cl.UpdateBuffer(DeviceBuffer, 0, src, len);
                cl.Barrier(VkAccessFlags.HostWrite, VkAccessFlags.ShaderRead, VkPipelineStageFlags.Host, VkPipelineStageFlags.AllCommands);
            }
            return recreated;
        }
        public bool Update<T>(T src, CommandList cl = null) where T : struct
        {
            bool recreated = false;
            // The byte count comes from the marshalled layout of T, and the whole struct is
            // written even when the buffer is larger.
            uint srcSize = (uint)Marshal.SizeOf<T>();
            var newSize = ((uint)Math.Ceiling(srcSize / 16f)) * 16;
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;
            if (DeviceBuffer == null || newSize > Size)
            {
                Size = newSize;
                DeviceBuffer?.Dispose();
                DeviceBuffer = gd.ResourceFactory.CreateBuffer(new BufferDescription(Size, BufferUsage.UniformBuffer | BufferUsage.Dynamic));
                recreated = true;
            }
            if (cl == null)
                gd.UpdateBuffer(DeviceBuffer, 0, ref src, srcSize);
            else
            {
                cl.UpdateBuffer(DeviceBuffer, 0, ref src, srcSize);
                cl.Barrier(VkAccessFlags.HostWrite, VkAccessFlags.ShaderRead, VkPipelineStageFlags.Host, VkPipelineStageFlags.AllCommands);
            }
            return recreated;
        }

        public void Dispose()
        {
            DeviceBuffer?.Dispose();
            DeviceBuffer = null;
        }
    }
    /// <summary>
    /// Uploads an array of T into a structured buffer whose element stride is the marshalled size
    /// of T. The constructor flag fixes whether the buffer is created read-write or read-only.
    /// </summary>
    [Localizable(false)]
    public class ManagedDataBuffer<T> where T : struct
    {
        public T[] Data;
        /// <summary>
        /// The per-element byte size, computed once per T by the static constructor.
        /// </summary>
        public static readonly uint Size;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DeviceBuffer DeviceBuffer { get; private set; }
        /// <summary>
        /// The element count the current DeviceBuffer was created for. It is compared against
        /// Data.Length to detect a resize.
        /// </summary>
        private int last = 0;
        private bool writeOption;
        public ManagedDataBuffer(bool allowWrite = false)
        {
            writeOption = allowWrite;
        }

        static ManagedDataBuffer()
        {
            Size = (uint)Marshal.SizeOf<T>();
        }

        public void Update(CommandList cl = null)
        {
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;
            // Data must be set before Update. Any change in element count, up or down, replaces
            // the buffer.
            if (DeviceBuffer == null || Data.Length != last)
            {
                DeviceBuffer?.Dispose();
                // The renderer is flushed after the old buffer is disposed and before its
                // replacement is created.
                WorldCreator.Renderer.FlushCommandsAndWait(null, true, false);
                // The total size is stride times count. For example, a 16-byte struct with 100
                // elements gives 1600 bytes with a stride of 16.
                DeviceBuffer = gd.ResourceFactory.CreateBuffer(new BufferDescription((uint)(Size * Data.Length), (writeOption ? BufferUsage.StructuredBufferReadWrite : BufferUsage.StructuredBufferReadOnly), Size));
                last = Data.Length;
            }
            if (cl == null)
                gd.UpdateBuffer(DeviceBuffer, 0, Data);
            else
            {
                cl.UpdateBuffer(DeviceBuffer, 0, Data);
                // Unlike the uniform buffers, the barrier also covers shader writes, matching the
                // read-write option.
                cl.Barrier(VkAccessFlags.HostWrite, VkAccessFlags.ShaderWrite | VkAccessFlags.ShaderRead, VkPipelineStageFlags.Host, VkPipelineStageFlags.AllCommands);
            }
        }

        public void Dispose()
        {
            DeviceBuffer?.Dispose();
            DeviceBuffer = null;
        }

        /// <summary>
        /// Declares a GLSL storage buffer block with one member per public field of T, with the
        /// instance named g_&lt;lowercased type name&gt;_list. Fields whose type name ends in "C"
        /// get no special array treatment here.
        /// </summary>
        public string GetShaderCode(int set, int binding)
        {
            Type t = typeof(T);
            string code = $"layout(set = {set}, binding = {binding}) buffer {t.Name} {{\n";
            foreach (var f in t.GetFields())
            {
                code += $"    {ConstantBufferHelper.GetGLSLType(f.FieldType)} {f.Name}\t;\n";
            }
            return code + $"}} g_{t.Name.ToLower()}_list;\n\n";
        }
    }
    /// <summary>
    /// Callers fill Description and then call Rebuild, which disposes any previous pipeline and
    /// creates a new one from the current Description.
    /// </summary>
    public class ManagedGraphicsPipeline : IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Pipeline Pipeline { get; private set; }
        public GraphicsPipelineDescription Description;

        public void Rebuild()
        {
            Pipeline?.Dispose();
            Pipeline = WorldCreator.Renderer.Graphics.ResourceFactory.CreateGraphicsPipeline(Description);
        }
        /// <summary>
        /// Lets the wrapper be passed wherever a Pipeline is expected. Before the first Rebuild,
        /// this yields null.
        /// </summary>
        public static implicit operator Pipeline(ManagedGraphicsPipeline managed) { return managed.Pipeline; }

        public void Dispose()
        {
            Pipeline?.Dispose();
        }
    }
}
