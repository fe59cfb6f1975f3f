/*
 * Wraps GLSL or SPIR-V shader code for Veldrid so shaders can be rebuilt at run time and the
 * pipelines that use them are updated to match. Static factories build a graphics variant (vertex
 * plus fragment) or a compute variant, fed either by fixed bytecode or by an ITextWatcher. For
 * text sources, each text change runs include expansion, then macro insertion, stores the result
 * as UTF-8 in a ShaderDescription and calls Rebuild. Rebuild creates new Veldrid shaders, disposes
 * the old ones only after that succeeds, then pushes the new shaders into every registered
 * pipeline and rebuilds it. The Macros list is shared by both preprocessing steps and is applied
 * on each rebuild from text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using Veldrid;
using Veldrid.SPIRV;
using static WorldCreator3.WorldCreator;
using WorldCreator3.Util;

namespace WorldCreator3.Render
{
    /// <summary>
    /// Base type for the graphics and compute variants; callers get instances only through the
    /// static factories.
    /// </summary>
    [Localizable(false)]
    public abstract class ManagedShader : IDisposable
    {
        /// <summary>
        /// Each entry becomes one define line in the preprocessed source, so changes here take
        /// effect on the next rebuild from text, for example after Reload.
        /// </summary>
        public readonly List<string> Macros;

        /// <summary>
        /// Compile to Spir-V.
        /// </summary>
        public abstract byte[] CompileToSpirv(ShaderStages stage, string name = null);

        /// <summary>
        /// Reload file based shaders.
        /// </summary>
        public abstract void Reload();

        /// <summary>
        /// Rebuild the shader.
        /// </summary>
        public abstract void Rebuild();

        /// <summary>
        /// Dispose of the content.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Expands include markers recursively, reading each file through the same watcher, so an
        /// include inside an included file is also resolved before insertion.
        /// </summary>
        private string PreprocessIncludes(ITextWatcher textWatcher, string source)
        {
            int includeIndex = 0;
            // Searches from the start after every replacement, so the loop ends only when no
            // marker text is left in the source.
            while ((includeIndex = source.IndexOf(Localization.Get("shader.include"))) >= 0)
            {
                // The path starts right after the marker text. If the marker is at index 10 with
                // length L and the path is six characters long, then firstQuote is 10+L and the
                // closing quote is found at 16+L.
                int firstQuote = includeIndex + Localization.Get("shader.include").Length;
                int lastQuote = source.IndexOf('"', firstQuote + 1);
                string filePath = source.Substring(firstQuote, lastQuote - firstQuote);
                // The included text is expanded before it is spliced in, so the outer loop does
                // not need to revisit it.
                string fileText = PreprocessIncludes(textWatcher, textWatcher.ReadIncludeFile(filePath));
                // Cuts out the marker, the path and the closing quote (lastQuote - includeIndex +
                // 1 characters, which is 7+L in the example) and puts the file's text in their
                // place.
                source = source.Remove(includeIndex, lastQuote - includeIndex + 1).Insert(includeIndex, fileText);
            }

            return source;
        }

        private string PreprocessMacros(string source)
        {
            if (Macros.Count > 0)
            {
                // The version line is matched without regard to case, and the defines go directly
                // after the newline that ends it.
                int versionIndex = source.IndexOf(Localization.Get("shader.version"), StringComparison.InvariantCultureIgnoreCase);
                // For example, with Macros {"A", "B"}, two define lines naming A and B, each ended
                // by a newline, are placed right after the version line.
                int insertPosition = source.IndexOf('\n', versionIndex) + 1;

                string define = string.Empty;
                foreach (string macro in Macros)
                {
                    define += $"{Localization.Get("shader.define")} {macro}\n";
                }

                source = source.Insert(insertPosition, define);
            }

            return source;
        }

        /// <summary>
        /// Create a ManagedShader from bytecode.
        /// </summary>
        /// <param name="vertexShaderByteCode">Graphics vertex shader bytecode.</param>
        /// <param name="pixelShaderByteCode">Graphics pixel shader bytecode.</param>
        /// <param name="rebuildPipelines">Pipelines to rebuild when the shader is reloaded.</param>
        public static ManagedShader FromByteCodeFile(byte[] vertexShaderByteCode, byte[] pixelShaderByteCode, params ManagedGraphicsPipeline[] rebuildPipelines)
        {
            // Bytecode is already set in the descriptions, so an explicit Rebuild is needed to
            // create the shaders and update the pipelines.
            ManagedShader managedShader = new GraphicsShaderSource(vertexShaderByteCode, pixelShaderByteCode, rebuildPipelines);
            managedShader.Rebuild();
            return managedShader;
        }

        /// <summary>
        /// Create a ManagedShader from bytecode.
        /// </summary>
        /// <param name="computeShaderByteCode">Compute shader bytecode.</param>
        /// <param name="rebuildPipelines">Pipelines to rebuild when the shader is reloaded.</param>
        public static ManagedShader FromByteCodeFile(byte[] computeShaderByteCode, params ManagedComputePipeline[] rebuildPipelines)
        {
            // Uses the localized main-function name as the compute entry point.
            ManagedShader managedShader = new ComputeShaderSource(computeShaderByteCode, rebuildPipelines, entryPoint: Localization.Get("shader.main_function"));
            managedShader.Rebuild();
            return managedShader;
        }

        /// <summary>
        /// Create a ManagedShader from file.
        /// </summary>
        /// <param name="vertexShaderPath">Path to the graphics vertex shader code.</param>
        /// <param name="pixelShaderPath">Path to the graphics pixel shader code.</param>
        /// <param name="rebuildPipelines">Pipelines to rebuild when the shader is reloaded.</param>
        public static ManagedShader FromFile(string vertexShaderPath, string pixelShaderPath, params ManagedGraphicsPipeline[] rebuildPipelines)
        {
            // Has no explicit Rebuild. The constructor refreshes both watchers, and text changes
            // lead to rebuilds through the subscribed handlers.
            return new GraphicsShaderSource(new TextWatcherFile(vertexShaderPath), new TextWatcherFile(pixelShaderPath), rebuildPipelines);
        }

        /// <summary>
        /// Create a ManagedShader from file.
        /// </summary>
        /// <param name="computeShaderPath">Path to the compute shader code.</param>
        /// <param name="rebuildPipelines">Pipelines to rebuild when the shader is reloaded.</param>
        public static ManagedShader FromFile(string computeShaderPath, params ManagedComputePipeline[] rebuildPipelines)
        {
            return new ComputeShaderSource(new TextWatcherFile(computeShaderPath), compile: true, rebuildPipelines, entryPoint: Localization.Get("shader.main_function"));
        }

        /// <summary>
        /// Create a ManagedShader from file.
        /// </summary>
        /// <param name="computeShaderPath">Path to the compute shader code.</param>
        /// <param name="compile">Should compile at first initialization.</param>
        /// <param name="rebuildPipelines">Pipelines to rebuild when the shader is reloaded.</param>
        public static ManagedShader FromFile(string computeShaderPath, bool compile, params ManagedComputePipeline[] rebuildPipelines)
        {
            // With compile false, the watcher is not refreshed, so no shader exists until Reload
            // or a text change.
            return new ComputeShaderSource(new TextWatcherFile(computeShaderPath), compile, rebuildPipelines, entryPoint: Localization.Get("shader.main_function"));
        }

        /// <summary>
        /// Create a ManagedShader from file.
        /// </summary>
        /// <param name="computeShaderPath">Path to the compute shader code.</param>
        /// <param name="entryPoint">Entry point for the compute shader.</param>
        /// <param name="rebuildPipelines">Pipelines to rebuild when the shader is reloaded.</param>
        public static ManagedShader FromFile(string computeShaderPath, string entryPoint, params ManagedComputePipeline[] rebuildPipelines)
        {
            return new ComputeShaderSource(new TextWatcherFile(computeShaderPath), compile: true, rebuildPipelines, entryPoint: entryPoint);
        }

        /// <summary>
        /// Create a ManagedShader from text.
        /// </summary>
        /// <param name="vertexShader">Graphics vertex shader code.</param>
        /// <param name="pixelShader">Graphics pixel shader code.</param>
        /// <param name="rebuildPipelines">Pipelines to rebuild when the shader is reloaded.</param>
        public static ManagedShader FromText(string vertexShader, string pixelShader, params ManagedGraphicsPipeline[] rebuildPipelines)
        {
            // The localized names identify the in-memory watchers. Their text is assigned only
            // after the constructor has subscribed to changes.
            TextWatcherString vertexWatcher = new TextWatcherString(Localization.Get("shader.vertex_watcher"));
            TextWatcherString pixelWatcher = new TextWatcherString(Localization.Get("shader.pixel_watcher"));
            ManagedShader managedShader = new GraphicsShaderSource(vertexWatcher, pixelWatcher, rebuildPipelines);
            vertexWatcher.Text = vertexShader;
            pixelWatcher.Text = pixelShader;
            // An explicit Rebuild ensures that shaders are built once both texts are set.
            managedShader.Rebuild();
            return managedShader;
        }

        /// <summary>
        /// Create a ManagedShader from text.
        /// </summary>
        /// <param name="textWatcher">Text for the compute shader code.</param>
        /// <param name="rebuildPipelines">Pipelines to rebuild when the shader is reloaded.</param>
        public static ManagedShader FromText(ITextWatcher textWatcher, params ManagedComputePipeline[] rebuildPipelines)
        {
            ManagedShader managedShader = new ComputeShaderSource(textWatcher, compile: true, rebuildPipelines, entryPoint: Localization.Get("shader.main_function"));
            managedShader.Rebuild();
            return managedShader;
        }

        /// <summary>
        /// Create a ManagedShader from text.
        /// </summary>
        /// <param name="textWatcher">Text for the compute shader code.</param>
        /// <param name="entryPoint">Entry point for the compute shader.</param>
        /// <param name="rebuildPipelines">Pipelines to rebuild when the shader is reloaded.</param>
        public static ManagedShader FromText(ITextWatcher textWatcher, string entryPoint, params ManagedComputePipeline[] rebuildPipelines)
        {
            ManagedShader managedShader = new ComputeShaderSource(textWatcher, compile: true, rebuildPipelines, entryPoint: entryPoint);
            managedShader.Rebuild();
            return managedShader;
        }

        /// <summary>
        /// Protected so that only the nested variants can be created.
        /// </summary>
        protected ManagedShader()
        {
            Macros = new List<string>();
        }

        /// <summary>
        /// Holds a vertex and a fragment stage. Shaders exist only once both descriptions have an
        /// entry point.
        /// </summary>
        private class GraphicsShaderSource : ManagedShader
        {
            // these pipelines must be rebuild whenever the shader is rebuilt
            private ManagedGraphicsPipeline[] rebuildPipelines;

            /// <summary>
            /// These are null for bytecode instances, which is why Reload and Dispose use
            /// null-conditional calls.
            /// </summary>
            private ITextWatcher vertexTextWatcher;
            private ITextWatcher pixelTextWatcher;

            /// <summary>
            /// ShaderDescription is a struct, so its EntryPoint stays null until a stage has been
            /// assigned. Rebuild relies on this to wait for both stages.
            /// </summary>
            private ShaderDescription vertexDescription;
            private ShaderDescription pixelDescription;
            private Shader vertex;
            private Shader pixel;

            /// <summary>
            /// Preprocessed GLSL kept for CompileToSpirv, because the descriptions hold only bytes.
            /// </summary>
            private string vertexShaderSrc;
            private string pixelShaderSrc;

            internal GraphicsShaderSource(ITextWatcher vertex, ITextWatcher pixel, ManagedGraphicsPipeline[] rebuildPipelines)
            {
                this.rebuildPipelines = rebuildPipelines;

                vertexTextWatcher = vertex;
                pixelTextWatcher = pixel;

                // Subscribing before the refresh means the first text delivered by the refresh is
                // already compiled.
                vertex.OnTextChanged += RebuildVertex;
                pixel.OnTextChanged += RebuildPixel;

                // The vertex refresh can call Rebuild while the pixel description is still empty.
                // That call returns early, and the pixel refresh then performs the real build.
                vertexTextWatcher.Refresh();
                pixelTextWatcher.Refresh();
            }

            /// <summary>
            /// Stores both descriptions but builds nothing. FromByteCodeFile calls Rebuild
            /// afterwards.
            /// </summary>
            internal GraphicsShaderSource(byte[] vertex, byte[] pixel, ManagedGraphicsPipeline[] rebuildPipelines)
            {
                this.rebuildPipelines = rebuildPipelines;
                vertexDescription = new ShaderDescription(ShaderStages.Vertex, vertex, Localization.Get("shader.main_function"));
                pixelDescription = new ShaderDescription(ShaderStages.Fragment, pixel, Localization.Get("shader.main_function"));
            }

            private void RebuildVertex(string text)
            {
                // Includes are expanded before macros, so the version line searched for may come
                // from an included file.
                vertexShaderSrc = PreprocessMacros(PreprocessIncludes(vertexTextWatcher, text));
                vertexDescription = new ShaderDescription(ShaderStages.Vertex, Encoding.UTF8.GetBytes(vertexShaderSrc), Localization.Get("shader.main_function"));
                Rebuild();
            }

            private void RebuildPixel(string text)
            {
                pixelShaderSrc = PreprocessMacros(PreprocessIncludes(pixelTextWatcher, text));
                pixelDescription = new ShaderDescription(ShaderStages.Fragment, Encoding.UTF8.GetBytes(pixelShaderSrc), Localization.Get("shader.main_function"));
                Rebuild();
            }

            public override byte[] CompileToSpirv(ShaderStages stage, string name = null)
            {
                if (stage == ShaderStages.Vertex)
                {
                    // Compiles the stored preprocessed source again rather than reading the
                    // description bytes. The name is passed as the source file name.
                    return SpirvCompilation.CompileGlslToSpirv(vertexShaderSrc, name, stage, GlslCompileOptions.Default).SpirvBytes;
                }
                else if (stage == ShaderStages.Fragment)
                {
                    return SpirvCompilation.CompileGlslToSpirv(pixelShaderSrc, name, stage, GlslCompileOptions.Default).SpirvBytes;
                }
                else
                {
                    // Only the vertex and fragment stages are held, so any other stage is
                    // rejected.
                    throw new ArgumentException();
                }
            }

            public override void Reload()
            {
                vertexTextWatcher?.Refresh();
                pixelTextWatcher?.Refresh();
            }

            public override void Rebuild()
            {
                // Skips building until both stages have been given code. This also covers the
                // first of the two constructor refreshes.
                if (string.IsNullOrEmpty(pixelDescription.EntryPoint) || string.IsNullOrEmpty(vertexDescription.EntryPoint))
                {
                    return;
                }

                Shader[] s;
                try
                {
                    // Veldrid cross-compiles the SPIR-V or GLSL pair into backend shaders,
                    // flipping vertex Y output and adjusting clip-space Z for the target backend.
                    s = Graphics.ResourceFactory.CreateFromSpirv(vertexDescription, pixelDescription, new CrossCompileOptions(invertVertexOutputY: true, fixClipSpaceZ: true));
                }
                catch (Exception e)
                {
                    Logger.Log($"[{nameof(ManagedShader)}] Unable to build shader: {e}", LogType.Error);
                    // On failure the error is logged, the debugger breaks if one is attached, and
                    // the current shaders and pipelines stay in use.
                    Debugger.Break();
                    return;
                }

                // The old shaders are disposed only after the new pair was created successfully.
                vertex?.Dispose();
                pixel?.Dispose();

                // CreateFromSpirv returns the shaders in stage order, vertex first and fragment
                // second.
                vertex = s[0];
                pixel = s[1];

                CrossCompileTarget targetLang = CrossCompileTarget.GLSL;

                // This second compilation to GLSL is used only for its reflection data, which
                // supplies the vertex input elements and resource layouts for the pipelines.
                VertexFragmentCompilationResult res = SpirvCompilation.CompileVertexFragment(vertexDescription.ShaderBytes, pixelDescription.ShaderBytes, targetLang, new CrossCompileOptions(invertVertexOutputY: true, fixClipSpaceZ: true));

                // Lets the GPU finish its work before the pipelines that reference the old shaders
                // are rebuilt.
                Graphics.WaitForIdle();

                foreach (ManagedGraphicsPipeline pipeline in rebuildPipelines)
                {
                    // Each pipeline gets a single vertex layout built from the reflected vertex
                    // inputs, together with the new shader pair.
                    pipeline.Description.ShaderSet = new ShaderSetDescription(new VertexLayoutDescription[] { new VertexLayoutDescription(res.Reflection.VertexElements) }, s);

                    // One layout is created per reflected resource set, in reflection order, so
                    // that set indices match the shader.
                    pipeline.Description.ResourceLayouts = new ResourceLayout[res.Reflection.ResourceLayouts.Length];
                    for (int i = 0; i < pipeline.Description.ResourceLayouts.Length; i++)
                    {
                        pipeline.Description.ResourceLayouts[i] = Graphics.ResourceFactory.CreateResourceLayout(res.Reflection.ResourceLayouts[i]);
                    }

                    // Recreates the pipeline from the updated description.
                    pipeline.Rebuild();
                }
            }

            public override void Dispose()
            {
                // Waits for the GPU before disposing shaders it may still be using.
                Graphics.WaitForIdle();

                vertex?.Dispose();
                pixel?.Dispose();

                vertexTextWatcher?.Dispose();
                pixelTextWatcher?.Dispose();
            }
        }

        /// <summary>
        /// Holds one compute stage whose entry point is chosen at construction.
        /// </summary>
        private class ComputeShaderSource : ManagedShader
        {
            // these pipelines must be rebuild whenever the shader is rebuilt
            private ManagedComputePipeline[] rebuildPipelines;

            private ITextWatcher textWatcher;

            private ShaderDescription computeDescription;
            private Shader computeShader;
            private string entryPoint;
            private string shaderSrc;

            /// <summary>
            /// The compile flag decides whether the watcher is refreshed right away or only on a
            /// later Reload.
            /// </summary>
            internal ComputeShaderSource(ITextWatcher textWatcher, bool compile, ManagedComputePipeline[] rebuildPipelines, string entryPoint = "main")
            {
                this.rebuildPipelines = rebuildPipelines;
                this.entryPoint = entryPoint;

                this.textWatcher = textWatcher;

                // The text overload of Rebuild is the handler, so each change reprocesses the text
                // and then rebuilds.
                textWatcher.OnTextChanged += Rebuild;
                if (compile)
                    textWatcher.Refresh();
            }

            /// <summary>
            /// No watcher is set here, so Reload does nothing for bytecode instances.
            /// </summary>
            internal ComputeShaderSource(byte[] computeShader, ManagedComputePipeline[] rebuildPipelines, string entryPoint = "main")
            {
                this.rebuildPipelines = rebuildPipelines;

                computeDescription = new ShaderDescription(ShaderStages.Compute, computeShader, entryPoint);
                this.entryPoint = entryPoint;
            }

            private void Rebuild(string text)
            {
                // Empty or whitespace-only text is ignored, so the previous shader stays in place.
                if (string.IsNullOrWhiteSpace(text))
                {
                    return;
                }

                // Preprocessed in the same order as the graphics variant: includes first, then
                // macros.
                shaderSrc = PreprocessMacros(PreprocessIncludes(textWatcher, text));
                computeDescription = new ShaderDescription(ShaderStages.Compute, Encoding.UTF8.GetBytes(shaderSrc), entryPoint);

                Rebuild();
            }

            public override byte[] CompileToSpirv(ShaderStages stage, string name = null)
            {
                if (stage == ShaderStages.Compute)
                {
                    // Compiles the stored preprocessed source with default options. Any stage
                    // other than Compute is rejected.
                    GlslCompileOptions options = GlslCompileOptions.Default;
                    return SpirvCompilation.CompileGlslToSpirv(shaderSrc, name, stage, options).SpirvBytes;
                }
                else
                {
                    throw new ArgumentException();
                }
            }

            public override void Reload()
            {
                // Refreshing the watcher starts the text handler and, through it, a rebuild.
                textWatcher?.Refresh();
            }

            public override void Rebuild()
            {
                // Until text or bytecode has been set, the description has no entry point and
                // nothing is built.
                if (string.IsNullOrEmpty(computeDescription.EntryPoint))
                {
                    return;
                }

                // Unlike the graphics variant, this waits for the GPU before creating the shader.
                Graphics.WaitForIdle();

                Shader s;
                try
                {
                    s = Graphics.ResourceFactory.CreateFromSpirv(computeDescription, new CrossCompileOptions(invertVertexOutputY: true, fixClipSpaceZ: true));
                }
                catch (Exception e)
                {
                    // On failure the error is logged and the previous shader stays assigned to the
                    // pipelines.
                    Logger.Log($"[{nameof(ManagedShader)}] {Localization.Get("shader.failed_rebuilding")}", e, LogType.Error);
                    return;
                }

                // The old shader is replaced only after the new one was created successfully.
                computeShader?.Dispose();
                computeShader = s;

                // Each pipeline is given the new shader and then rebuilt from its description.
                foreach (ManagedComputePipeline pipeline in rebuildPipelines)
                {
                    pipeline.Description.ComputeShader = computeShader;
                    pipeline.Rebuild();
                }
            }

            public override void Dispose()
            {
                // Waits for the GPU before the watcher and shader are disposed.
                Graphics.WaitForIdle();
                textWatcher?.Dispose();
                computeShader?.Dispose();
            }
        }
    }
}
