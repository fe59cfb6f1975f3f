using System;

namespace WorldCreator3.Settings;

/// <summary>
/// What an edit changed. WorldCreator.Change ORs these into the pending set, and its update loop
/// tests each flag to pick what to regenerate. Every member but Nothing (and its alias None) is
/// its own bit, so any combination can be held and tested. AllChanged asks for a full
/// regeneration, ForceGenerate regenerates even when realtime generation is off, and Dynamic marks
/// distribution settings, which biome and texture distributions share.
/// </summary>
[Flags]
public enum PropertyChangedType
{
    Nothing = 0,
    None = Nothing,
    FilterChanged = 1 << 0,
    BaseShapeChanged = 1 << 1,
    GradientChanged = 1 << 2,
    TextureSettingsChanged = 1 << 3,
    TextureDistributionChanged = 1 << 4,
    BiomeDistributionChanged = 1 << 5,
    BiomeDistributionSettingsChanged = 1 << 6,
    RenderSettingsChanged = 1 << 7,
    CameraMoved = 1 << 8,
    ExportPreviewChanged = 1 << 9,
    SatelliteColorChanged = 1 << 10,
    SubstanceChanged = 1 << 11,
    HeatmapChanged = 1 << 12,
    ForceGenerate = 1 << 13,
    AllChanged = 1 << 14,
    Dynamic = 1 << 15,
}
