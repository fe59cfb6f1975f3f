/*
 * Builds and runs a tree of GPU compute passes that evaluate a biome's distribution properties and
 * their active effects. The constructor expands one property into child passes: one per remaining
 * effect, a chain of follower passes for an effect's extra outputs, and one per nested property
 * that has effects. Each node then generates compute-shader code for its pass and a pipeline from
 * a shared template. Dispatch runs depth first, so children run and submit before their parent,
 * and each level reports progress through an iterator. The tree must be built before
 * BuildPipeline, and BuildPipeline must run before dispatching.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Dispatch;
using ResourceLayouts2;
using StringExtensions;
using Veldrid;
using Vulkan;
using WorldCreator3.Generating;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.Util;

namespace DistributionPasses;

[Localizable(false)]
internal class DistributionPass
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ManagedComputePipeline _pipeline;
    private ShaderGenerator _shaderGenerator;
    /// <summary>
    /// Passes built from this one; each runs before this pass during dispatch.
    /// </summary>
    public readonly List<DistributionPass> Children;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DistributionProperty _property;
    private ResourceSet _satelliteResourceSet;
    private ResourceLayoutSet _layoutSet;
    /// <summary>
    /// Pass number this node writes to. It is used as an offset into previousResults in the
    /// generated code.
    /// </summary>
    private int _pass;
    /// <summary>
    /// Outputs still left to emit for the current effect; each follower child takes one less, down
    /// to 0.
    /// </summary>
    private int _outputCount;
    private readonly int _passCount;
    /// <summary>
    /// Index of the active effect counted from the end of ActiveEffects, so 0 selects the last
    /// entry.
    /// </summary>
    private readonly int _effect;
    private readonly int _channels;
    /// <summary>
    /// Shader body computed once at the end of construction and reused by BuildPipeline.
    /// </summary>
    private readonly string _workGroupCalculation;
    /// <summary>
    /// Satellite texture that _satelliteResourceSet was created for, compared on each dispatch to
    /// detect a change.
    /// </summary>
    private Texture _boundSatelliteTexture;
    private Biome _biome;

    public ManagedComputePipeline Pipeline
    {
        get
        {
            return _pipeline;
        }
        private set
        {
            _pipeline = value;
        }
    }

    public DistributionProperty Property
    {
        get
        {
            return _property;
        }
        private set
        {
            _property = value;
        }
    }

    /// <summary>
    /// Recursively creates all child passes of an enabled property; a disabled property gets no
    /// children but still generates its (empty) code.
    /// </summary>
    public DistributionPass(Biome biome, ResourceLayoutSet layoutSet, DistributionProperty prop, int effect, int passCount, int pass, int outputCount, int channels, bool isFollower = false)
    {
        Children = new List<DistributionPass>();
        _biome = biome;
        _layoutSet = layoutSet;
        _pass = pass;
        Property = prop;
        _passCount = passCount;
        _effect = effect;
        _outputCount = outputCount;
        _channels = channels;
        if (prop.Enabled)
        {
            // With outputs remaining, this node only adds a follower for the next lower pass;
            // children for further effects and properties hang off the last follower.
            if (outputCount == 0)
            {
                int passes;
                if (!isFollower)
                {
                    passes = pass;
                }
                else
                {
                    // A follower's pass is lower than the effect's base pass, so the effect's
                    // PassCount - 1 is added back. Example: base pass P with PassCount 3 gives
                    // followers at P-1 and P-2, and the last one restores P-2 + 3 - 1 = P.
                    List<DistributionEffect> activeEffects = prop.ActiveEffects;
                    passes = pass + activeEffects[activeEffects.Count - (effect + 1)].PassCount - 1;
                }
                // Further effects are chained one per level, each placed PassCount passes after
                // the previous one and starting with PassCount - 1 outputs.
                if (effect + 1 < prop.ActiveEffects.Count)
                {
                    List<DistributionEffect> activeEffects2 = prop.ActiveEffects;
                    DistributionEffect distributionEffect = activeEffects2[activeEffects2.Count - (effect + 2)];
                    Children.Add(new DistributionPass(biome, layoutSet, prop, effect + 1, passCount, passes + distributionEffect.PassCount, distributionEffect.PassCount - 1, channels));
                }
                else
                {
                    // After the last effect, each other property found by the walk that has active
                    // effects gets its own child pass. Its last effect is used, and it is placed
                    // after all passes counted so far; clearing inside is handed back to the
                    // walker for that property.
                    prop.WalkProperties(delegate (DistributionProperty distributionProperty, ref bool inside)
                    {
                        if (!ReferenceEquals(distributionProperty, Property) && distributionProperty.ActiveEffects.Count > 0)
                        {
                            inside = false;
                            List<DistributionEffect> activeEffects3 = distributionProperty.ActiveEffects;
                            DistributionEffect distributionEffect2 = activeEffects3[activeEffects3.Count - 1];
                            passes += distributionEffect2.PassCount;
                            Children.Add(new DistributionPass(biome, layoutSet, distributionProperty, 0, passCount, passes, distributionEffect2.PassCount - 1, channels));
                        }
                    }, true);
                }
            }
            else
            {
                Children.Add(new DistributionPass(biome, layoutSet, prop, effect, passCount, --pass, --outputCount, channels, isFollower: true));
            }
        }
        // Runs after the children exist, because code generation looks up passes among the
        // descendants.
        _workGroupCalculation = GetWorkGroupCalculation();
    }

    /// <summary>
    /// Returns one more than the highest pass number in the subtree, or 0 if that is not positive.
    /// Example: passes 0, 2 and 5 give 6.
    /// </summary>
    public int GetPassCount()
    {
        int num = 0;
        foreach (DistributionPass item in Descendants())
        {
            if (item._pass + 1 > num)
            {
                num = item._pass + 1;
            }
        }
        return num;
    }

    /// <summary>
    /// Post-order walk: every descendant of a child comes before the child, and this node is
    /// yielded last.
    /// </summary>
    public IEnumerable<DistributionPass> Descendants()
    {
        foreach (DistributionPass child in Children)
        {
            foreach (DistributionPass descendant in child.Descendants())
            {
                yield return descendant;
            }
        }
        yield return this;
    }

    /// <summary>
    /// Creates this node's compute pipeline from the shared template and this node's generated
    /// code, then does the same for every child.
    /// </summary>
    public void BuildPipeline(ResourceLayout resourceLayout, string template)
    {
        Pipeline = new ManagedComputePipeline();
        // 32x32 threads per group; DispatchWithProgress divides the image size by 32 to match.
        Pipeline.Description.ThreadGroupSizeX = 32u;
        Pipeline.Description.ThreadGroupSizeY = 32u;
        Pipeline.Description.ThreadGroupSizeZ = 1u;
        Pipeline.Description.ResourceLayouts = _layoutSet.Layouts;
        string dataPath = WorldCreator3.WorldCreator.DataPath;
        _shaderGenerator = new ShaderGenerator(Pipeline, dataPath, "Generating/DistributionProperty.comp.glsl");
        // Fills the template slots: the caller's distribution code, this pass's generated body,
        // and the channel count as the binding text.
        _shaderGenerator.Add("distribution", new TextWatcherString(null)
        {
            Text = template
        });
        _shaderGenerator.Add("workgroupcalc", new TextWatcherString(null)
        {
            Text = _workGroupCalculation
        });
        _shaderGenerator.Add("binding", new TextWatcherString(null)
        {
            Text = $"{_channels}"
        });
        // The shader template file is chosen by the layout set's name under the data path.
        _shaderGenerator.SetTemplate(ResourceHelper.GetTextWatcher(dataPath + _layoutSet.Name), true);
        _shaderGenerator.Rebuild();
        foreach (DistributionPass item in Children)
        {
            item.BuildPipeline(resourceLayout, template);
        }
    }

    /// <summary>
    /// Recursively builds shader source for a property and its active sub-properties. It returns an
    /// empty string for disabled properties. forceProcessor makes the code come from that effect
    /// instead of the property itself.
    /// </summary>
    private string GenerateCode(DistributionProperty prop, DistributionEffect forceProcessor, int pass, bool first, DistributionProperty forceParent = null)
    {
        if (!prop.Enabled)
        {
            return "";
        }
        string text = "";
        // Result processors write their output through the pass that owns them as an effect, found
        // by instance in this subtree. forceParent is read here, so the caller must pass it on
        // this path.
        if (prop.IsResultProcessor)
        {
            DistributionPass processorPass = FindPass(prop);
            text += $"    accResult = resultProcessor{processorPass._pass + prop.PassCount - 1}(accResult);";
            text += prop.GetResultLogic(processorPass._pass, 0);
            text = text + "props." + prop.GetFieldName("m_BiomeTerrainPropertyMap") + "[index]";
            // Set when forceParent is the first entry of its parent's list.
            bool flag = forceParent.Parent?.IndexOf(forceParent) == 0;
            if (forceParent.Parent == null && forceParent.ActiveEffects.IndexOf(prop as DistributionEffect) == 0)
            {
                text += $"    previousResults[pass - {pass}].{forceParent.GetFieldName("m_BiomeTerrainPropertyMap")}[index] = accResult;";
            }
            else if (flag)
            {
                text += $"    previousResults[pass - {pass} + passCount].{pass}[index] = accResult;\n    previousResults[pass - ].{forceParent.GetFieldName("m_BiomeTerrainPropertyMap")}[index] = accResult;";
            }
            else
            {
                text += $"    previousResults[pass - {pass}].{pass}[index] = accResult;";
                text = text + forceParent.GetOperationCode($"resultProcessor{pass}", "");
                text += $"    previousResults[pass - {pass}].{pass}[index] = resultProcessor{pass};\n    props.{forceParent.GetFieldName("m_BiomeTerrainPropertyMap")}[index] = ;";
            }
            return text;
        }
        // The original property is kept because its logic and effect list are still needed after
        // prop is swapped for the forced effect.
        DistributionProperty distributionProperty = prop;
        if (forceProcessor != null)
        {
            prop = forceProcessor;
        }
        bool flag2 = true;
        // Only the first sub-property is generated with first set. When the original property has
        // no effects, children use the property's Index + 1 as their pass.
        foreach (DistributionProperty item in prop.GetActiveProperties(true, false))
        {
            int nextPass = pass;
            if (distributionProperty.ActiveEffects.Count == 0)
            {
                nextPass = prop.Index + 1;
            }
            text += GenerateCode(item, null, nextPass, flag2, prop);
            flag2 = false;
        }
        // Final logic is emitted only for nodes without effects of their own, and only when
        // forceProcessor is absent or is the original's first effect (IndexOf gives -1 or 0).
        if (prop.ActiveEffects.Count == 0 && distributionProperty.ActiveEffects.IndexOf(forceProcessor) <= 0)
        {
            if (forceProcessor == null)
            {
                text += $"    previousResults[pass - {pass}].accumulation[index] = accResult;";
            }
            // When sub-properties were emitted, accResult is aliased by a define that the appended
            // #undef removes again.
            if (!flag2)
            {
                text = $"    #define accResult previousResults[{prop.Index + 1}].{prop.Index + 1}[index]\n" + text;
                text += $"distribution{pass}Out{prop.Index + 1}";
            }
            text = text + distributionProperty.GetLogic() + "\n#undef accResult";
            // The first sibling stores its result in the property's map field; later siblings
            // combine through the property's operation code.
            if (first)
            {
                text += $"    previousResults[pass - {pass}].{prop.GetFieldName("m_BiomeTerrainPropertyMap")}[index] = accResult;";
            }
            else
            {
                text = text + prop.GetOperationCode($"distribution{pass}", "");
            }
            if (prop.Parent == null && !prop.IsResultProcessor)
            {
                text += $"    previousResults[pass - {pass}].{pass}[index] = distribution;\n    props.{prop.GetFieldName("m_BiomeTerrainPropertyMap")} = props.{prop.GetFieldName("m_BiomeTerrainPropertyMap")};";
            }
            else if (forceProcessor == null)
            {
                text += $"    previousResults[pass - {pass}].{pass}[index] = processor;\n    props.{prop.GetFieldName("m_BiomeTerrainPropertyMap")}[index] = ;";
            }
        }
        return text + "\n";
    }

    /// <summary>
    /// Produces the indented shader body for this node. It has two forms: full property code for a
    /// base pass, or one effect's result logic for an output pass.
    /// </summary>
    private string GetWorkGroupCalculation()
    {
        string text;
        if (_outputCount == 0)
        {
            text = "\n";
            DistributionEffect forceProcessor = null;
            // Selects the effect this node handles, counted from the end of ActiveEffects.
            if (_effect >= 0)
            {
                List<DistributionEffect> effects = Property.ActiveEffects;
                forceProcessor = effects[effects.Count - (_effect + 1)];
            }
            text += GenerateCode(Property, forceProcessor, 0, first: true);
            text += "            ";
            // A pass of -1 reads the accumulation stored _passCount passes back.
            if (_pass == -1)
            {
                text += $"    accResult = previousResults[pass - {_passCount}].accumulation[index];";
            }
            else
            {
                // Reads from the effect's last pass. Example: _pass 4 with a 3-pass effect reads
                // slot 6.
                int num = _pass;
                if (Property.ActiveEffects.Count > 0)
                {
                    List<DistributionEffect> activeEffects = Property.ActiveEffects;
                    num = num + (activeEffects[activeEffects.Count - (_effect + 1)].PassCount - 1);
                }
                text += $"    accResult = previousResults[pass - passCount].{num}[index];\n#define accResult previousResults[pass - passCount].{num}[index]";
            }
        }
        else
        {
            // Output passes emit the effect's result logic for this output and store the
            // accumulation one pass back.
            List<DistributionEffect> activeEffects2 = Property.ActiveEffects;
            text = activeEffects2[activeEffects2.Count - (_effect + 1)].GetResultLogic(_pass, _outputCount);
            text += $"    previousResults[pass - {_pass - 1}].accumulation[index] = accResult;";
        }
        text = StringHelpers.Indent(text, 4);
        return text;
    }

    /// <summary>
    /// Returns the first pass in post-order whose selected effect is the given instance, or null if
    /// none matches.
    /// </summary>
    private DistributionPass FindPass(DistributionProperty prop)
    {
        foreach (DistributionPass item in Descendants())
        {
            if (item.Property.ActiveEffects.Count != 0)
            {
                List<DistributionEffect> activeEffects = item.Property.ActiveEffects;
                if (ReferenceEquals(prop, activeEffects[activeEffects.Count - (item._effect + 1)]))
                {
                    return item;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Lazy iterator: nothing is recorded until it is enumerated, and this node's dispatch happens
    /// only after the last progress value is consumed.
    /// </summary>
    public IEnumerable<float> DispatchWithProgress(CommandList cl, ResourceSet[] resourceSets, uint width, uint height)
    {
        // Children share the first half of the range. Example: with 2 children, step is 0.25, so
        // child 1 at 0.5 reports 0.375.
        float step = 0.5f / Children.Count;
        float baseProgress = 0f;
        for (int i = 0; i < Children.Count; i++)
        {
            foreach (float progress in Children[i].DispatchWithProgress(cl, resourceSets, width, height))
            {
                yield return i * step + progress * step;
            }
        }
        // baseProgress stays 0, so property updates report progress * 0.5, in 0 to 0.5.
        foreach (float progress in Property.Update(cl, width, height))
        {
            yield return baseProgress + progress * 0.5f;
        }
        foreach (DistributionProperty orderedProperty in Property.OrderedProperties)
        {
            foreach (float progress in orderedProperty.Update(cl, width, height))
            {
                yield return baseProgress + progress * 0.5f;
            }
        }
        bool begun = cl.CommandBufferBegun;
        if (!begun)
        {
            cl.Begin();
        }
        // The caller's resource sets take slots 0 to n-1, and the satellite set takes slot n using
        // the pipeline's last layout.
        cl.SetPipeline((Veldrid.Pipeline)Pipeline);
        for (int i = 0; i < resourceSets.Length; i++)
        {
            cl.SetComputeResourceSet((uint)i, resourceSets[i]);
        }
        // The set is rebuilt only when missing or when the map's satellite texture instance
        // changed.
        if (_satelliteResourceSet == null || _boundSatelliteTexture != _biome.Map.SatelliteTexture)
        {
            _satelliteResourceSet?.Dispose();
            ResourceFactory factory = WorldCreator3.WorldCreator.Renderer.Graphics.ResourceFactory;
            ResourceLayout[] layouts = Pipeline.Description.ResourceLayouts;
            ResourceLayout satelliteLayout = layouts[layouts.Length - 1];
            // Without a satellite texture the renderer's empty texture is bound, while null is
            // recorded as bound, so the set is reused until a texture appears.
            Texture satelliteTexture = _biome.Map.SatelliteTexture ?? WorldCreator3.WorldCreator.Renderer.EmptyTexture;
            _satelliteResourceSet = factory.CreateResourceSet(new ResourceSetDescription(satelliteLayout, satelliteTexture));
            _boundSatelliteTexture = _biome.Map.SatelliteTexture;
        }
        cl.SetComputeResourceSet((uint)resourceSets.Length, _satelliteResourceSet);
        // Barriers on both sides order this dispatch after earlier compute writes and before later
        // compute reads.
        cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
        // Rounds up so partial tiles are covered. Example: width 100 gives 4 groups, or 128
        // threads.
        cl.Dispatch(FloatExtensions.CeilUInt(width / 32f), FloatExtensions.CeilUInt(height / 32f), 1u);
        cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
        cl.End();
        WorldCreator3.WorldCreator.Renderer.Graphics.SubmitCommands(cl);
        // The list was already open on entry, so it is reopened for the caller after this pass is
        // submitted.
        if (begun)
        {
            cl.Begin();
        }
    }

    /// <summary>
    /// Waits for the device to go idle so the pipeline is not disposed while in use, then releases
    /// the whole subtree.
    /// </summary>
    public void ReleaseResources()
    {
        WorldCreator3.WorldCreator.Renderer.Graphics.WaitForIdle();
        Pipeline?.Dispose();
        _shaderGenerator?.Dispose();
        foreach (DistributionPass child in Children)
        {
            child.ReleaseResources();
        }
    }
}
