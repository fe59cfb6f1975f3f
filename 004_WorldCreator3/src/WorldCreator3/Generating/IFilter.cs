using System;
using System.Collections.Generic;
using WorldCreator3.Generating.Filter;
using WorldCreator3.Generating.Texturing;
using WorldCreator3.Settings;

namespace WorldCreator3.Generating;

/// <summary>
/// A heightmap filter as the generator runs it: Begin, the distribution, the Process steps, End.
/// </summary>
public interface IFilter : IDisposable
{
    FilterArea Area { get; }
    FilterDistributionPipeline DistributionPipeline { get; }
    bool Invert { get; }
    FilterOperationCompare OperationCompare { get; }
    void Initialize();
    void Begin(GeneratorData data);
    void DoDistribution(FilterProperties properties);
    IEnumerable<float> Process();
    void End();
    bool IsActive(int stepIndex);
    TimeSpan GetGeneratorTime(int index);
    int GetHighestLevelStep();
}
