namespace WorldCreator3.Generating.Export;

public enum ExportFormat
{
    Png,
    Jpeg,
    Targa,
    Bmp,
    Tiff,
    Raw,
    Exr,
}

public enum MeshExportFormat
{
    Obj,
    Collada,
    Gltf2,
    Fbx,
    Stl,
}

/// <summary>
/// A value n stands for 8·2^n bits per sample, as RawImportSettings.GetFileSize reads it.
/// </summary>
public enum RawBitDepth
{
    Int8,
    Int16,
    Float32,
}

/// <summary>
/// Cast to ExrConverter.PixelType (Int, Half, Float) when the file is written; any nonzero depth
/// is a float type.
/// </summary>
public enum ExrBitDepth
{
    Int32,
    Float16,
    Float32,
}

public enum TiffExportFormat
{
    Int8,
    Int16,
    Float32,
}

public enum RawByteOrder
{
    LittleEndian,
    BigEndian,
}

/// <summary>
/// The value is the channel count that ExportInfoRaw.MaxChannels reports.
/// </summary>
public enum ExportChannels
{
    R = 1,
    Rgb = 3,
    Rgba = 4,
}

/// <summary>
/// Blend, the default, makes the splatmap shader use channel mode 1.
/// </summary>
public enum SplatmapType
{
    Blend,
    Layered,
}
