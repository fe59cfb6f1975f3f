namespace WorldCreator3.Properties {
    internal partial class Strings {

        internal static string Enum_Compression_Fastest {
            get {
                return ResourceManager.GetString("Enum_Compression_Fastest", b3msg0Ac37);
            }
        }

        internal static string Enum_Compression_Smallest {
            get {
                return ResourceManager.GetString("Enum_Compression_Smallest", b3msg0Ac37);
            }
        }

        internal static string Enum_ConditionType_Always {
            get {
                return ResourceManager.GetString("Enum_ConditionType_Always", b3msg0Ac37);
            }
        }

        internal static string Enum_ConditionType_GreaterThan {
            get {
                return ResourceManager.GetString("Enum_ConditionType_GreaterThan", b3msg0Ac37);
            }
        }

        internal static string Enum_ConditionType_LessThan {
            get {
                return ResourceManager.GetString("Enum_ConditionType_LessThan", b3msg0Ac37);
            }
        }

        internal static string Enum_DistributionOperation_Add {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Add", b3msg0Ac37);
            }
        }

        internal static string Enum_DistributionOperation_Blend {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Blend", b3msg0Ac37);
            }
        }

        internal static string Enum_DistributionOperation_Max {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Max", b3msg0Ac37);
            }
        }

        internal static string Enum_DistributionOperation_Min {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Min", b3msg0Ac37);
            }
        }

        internal static string Enum_DistributionOperation_Multiply {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Multiply", b3msg0Ac37);
            }
        }

        internal static string Enum_DistributionOperation_Subtract {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Subtract", b3msg0Ac37);
            }
        }

        internal static string Enum_EditModeType_Add {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Add", b3msg0Ac37);
            }
        }
        internal static string Enum_EditModeType_Align {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Align", b3msg0Ac37);
            }
        }

        internal static string Enum_EditModeType_Duplicate {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Duplicate", b3msg0Ac37);
            }
        }

        internal static string Enum_EditModeType_Pull {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Pull", b3msg0Ac37);
            }
        }

        internal static string Enum_EditModeType_Push {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Push", b3msg0Ac37);
            }
        }

        internal static string Enum_EditModeType_Rotate {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Rotate", b3msg0Ac37);
            }
        }

        internal static string Enum_EditModeType_Scale {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Scale", b3msg0Ac37);
            }
        }

        internal static string Enum_EditModeType_Subtract {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Subtract", b3msg0Ac37);
            }
        }
        internal static string Enum_EditModeType_Tilt {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Tilt", b3msg0Ac37);
            }
        }
        internal static string Enum_ExportChannels_All {
            get {
                return ResourceManager.GetString("Enum_ExportChannels_All", b3msg0Ac37);
            }
        }

        internal static string Enum_ExportChannels_R {
            get {
                return ResourceManager.GetString("Enum_ExportChannels_R", b3msg0Ac37);
            }
        }

        internal static string Enum_ExportChannels_Rgb {
            get {
                return ResourceManager.GetString("Enum_ExportChannels_Rgb", b3msg0Ac37);
            }
        }

        internal static string Enum_ExportChannels_Rgba {
            get {
                return ResourceManager.GetString("Enum_ExportChannels_Rgba", b3msg0Ac37);
            }
        }

        internal static string Enum_ExrBitDepth_Float16 {
            get {
                return ResourceManager.GetString("Enum_ExrBitDepth_Float16", b3msg0Ac37);
            }
        }

        internal static string Enum_ExrBitDepth_Float32 {
            get {
                return ResourceManager.GetString("Enum_ExrBitDepth_Float32", b3msg0Ac37);
            }
        }

        internal static string Enum_ExrBitDepth_Int32 {
            get {
                return ResourceManager.GetString("Enum_ExrBitDepth_Int32", b3msg0Ac37);
            }
        }

        internal static string Enum_FalloffModeType_Linear {
            get {
                return ResourceManager.GetString("Enum_FalloffModeType_Linear", b3msg0Ac37);
            }
        }

        internal static string Enum_FalloffModeType_Sharp {
            get {
                return ResourceManager.GetString("Enum_FalloffModeType_Sharp", b3msg0Ac37);
            }
        }

        internal static string Enum_FalloffModeType_Smooth {
            get {
                return ResourceManager.GetString("Enum_FalloffModeType_Smooth", b3msg0Ac37);
            }
        }

        internal static string Enum_FalloffModeType_Sphere {
            get {
                return ResourceManager.GetString("Enum_FalloffModeType_Sphere", b3msg0Ac37);
            }
        }

        internal static string Enum_FilterOperationCompare_All {
            get {
                return ResourceManager.GetString("Enum_FilterOperationCompare_All", b3msg0Ac37);
            }
        }

        internal static string Enum_FilterOperationCompare_Max {
            get {
                return ResourceManager.GetString("Enum_FilterOperationCompare_Max", b3msg0Ac37);
            }
        }

        internal static string Enum_FilterOperationCompare_Min {
            get {
                return ResourceManager.GetString("Enum_FilterOperationCompare_Min", b3msg0Ac37);
            }
        }

        internal static string Enum_FractalType_FBM {
            get {
                return ResourceManager.GetString("Enum_FractalType_FBM", b3msg0Ac37);
            }
        }

        internal static string Enum_FractalType_Ridged {
            get {
                return ResourceManager.GetString("Enum_FractalType_Ridged", b3msg0Ac37);
            }
        }

        internal static string Enum_FractalType_Single {
            get {
                return ResourceManager.GetString("Enum_FractalType_Single", b3msg0Ac37);
            }
        }

        internal static string Enum_GradientOperationMode_Add {
            get {
                return ResourceManager.GetString("Enum_GradientOperationMode_Add", b3msg0Ac37);
            }
        }

        internal static string Enum_GradientOperationMode_Blend {
            get {
                return ResourceManager.GetString("Enum_GradientOperationMode_Blend", b3msg0Ac37);
            }
        }

        internal static string Enum_GradientOperationMode_Subtract {
            get {
                return ResourceManager.GetString("Enum_GradientOperationMode_Subtract", b3msg0Ac37);
            }
        }

        internal static string Enum_GradientType_Biome {
            get {
                return ResourceManager.GetString("Enum_GradientType_Biome", b3msg0Ac37);
            }
        }

        internal static string Enum_GradientType_Custom {
            get {
                return ResourceManager.GetString("Enum_GradientType_Custom", b3msg0Ac37);
            }
        }

        internal static string Enum_GradientType_None {
            get {
                return ResourceManager.GetString("Enum_GradientType_None", b3msg0Ac37);
            }
        }

        internal static string Enum_ImportTextureType_Albedo {
            get {
                return ResourceManager.GetString("Enum_ImportTextureType_Albedo", b3msg0Ac37);
            }
        }

        internal static string Enum_ImportTextureType_AmbientOcclusion {
            get {
                return ResourceManager.GetString("Enum_ImportTextureType_AmbientOcclusion", b3msg0Ac37);
            }
        }

        internal static string Enum_ImportTextureType_Displacement {
            get {
                return ResourceManager.GetString("Enum_ImportTextureType_Displacement", b3msg0Ac37);
            }
        }

        internal static string Enum_ImportTextureType_Normal {
            get {
                return ResourceManager.GetString("Enum_ImportTextureType_Normal", b3msg0Ac37);
            }
        }

        internal static string Enum_ImportTextureType_Roughness {
            get {
                return ResourceManager.GetString("Enum_ImportTextureType_Roughness", b3msg0Ac37);
            }
        }

        internal static string Enum_IslandDistribution_Number {
            get {
                return ResourceManager.GetString("Enum_IslandDistribution_Number", b3msg0Ac37);
            }
        }

        internal static string Enum_IslandDistribution_Percentage {
            get {
                return ResourceManager.GetString("Enum_IslandDistribution_Percentage", b3msg0Ac37);
            }
        }

        internal static string Enum_IslandDistribution_Single {
            get {
                return ResourceManager.GetString("Enum_IslandDistribution_Single", b3msg0Ac37);
            }
        }

        internal static string Enum_Language_Danish {
            get {
                return ResourceManager.GetString("Enum_Language_Danish", b3msg0Ac37);
            }
        }

        internal static string Enum_Language_Deutsch {
            get {
                return ResourceManager.GetString("Enum_Language_Deutsch", b3msg0Ac37);
            }
        }

        internal static string Enum_Language_English {
            get {
                return ResourceManager.GetString("Enum_Language_English", b3msg0Ac37);
            }
        }

        internal static string Enum_MapPreviewType_Continuous {
            get {
                return ResourceManager.GetString("Enum_MapPreviewType_Continuous", b3msg0Ac37);
            }
        }

        internal static string Enum_MapPreviewType_MovementFinished {
            get {
                return ResourceManager.GetString("Enum_MapPreviewType_MovementFinished", b3msg0Ac37);
            }
        }

        internal static string Enum_MapPreviewType_RightClick {
            get {
                return ResourceManager.GetString("Enum_MapPreviewType_RightClick", b3msg0Ac37);
            }
        }

        internal static string Enum_MapType_Height {
            get {
                return ResourceManager.GetString("Enum_MapType_Height", b3msg0Ac37);
            }
        }

        internal static string Enum_MapType_Satellite {
            get {
                return ResourceManager.GetString("Enum_MapType_Satellite", b3msg0Ac37);
            }
        }

        internal static string Enum_MaskResolution_Resolution_1024 {
            get {
                return ResourceManager.GetString("Enum_MaskResolution_Resolution_1024", b3msg0Ac37);
            }
        }

        internal static string Enum_MaskResolution_Resolution_2048 {
            get {
                return ResourceManager.GetString("Enum_MaskResolution_Resolution_2048", b3msg0Ac37);
            }
        }

        internal static string Enum_MaskResolution_Resolution_4096 {
            get {
                return ResourceManager.GetString("Enum_MaskResolution_Resolution_4096", b3msg0Ac37);
            }
        }

        internal static string Enum_MaskResolution_Resolution_512 {
            get {
                return ResourceManager.GetString("Enum_MaskResolution_Resolution_512", b3msg0Ac37);
            }
        }

        internal static string Enum_MaterialType_Color {
            get {
                return ResourceManager.GetString("Enum_MaterialType_Color", b3msg0Ac37);
            }
        }

        internal static string Enum_MaterialType_Gradient {
            get {
                return ResourceManager.GetString("Enum_MaterialType_Gradient", b3msg0Ac37);
            }
        }

        internal static string Enum_MaterialType_None {
            get {
                return ResourceManager.GetString("Enum_MaterialType_None", b3msg0Ac37);
            }
        }

        internal static string Enum_MaterialType_Substance {
            get {
                return ResourceManager.GetString("Enum_MaterialType_Substance", b3msg0Ac37);
            }
        }

        internal static string Enum_MaterialType_Textures {
            get {
                return ResourceManager.GetString("Enum_MaterialType_Textures", b3msg0Ac37);
            }
        }

        internal static string Enum_NoiseType_Perlin {
            get {
                return ResourceManager.GetString("Enum_NoiseType_Perlin", b3msg0Ac37);
            }
        }

        internal static string Enum_NoiseType_Simplex {
            get {
                return ResourceManager.GetString("Enum_NoiseType_Simplex", b3msg0Ac37);
            }
        }

        internal static string Enum_NoiseType_Value {
            get {
                return ResourceManager.GetString("Enum_NoiseType_Value", b3msg0Ac37);
            }
        }

        internal static string Enum_NoiseType_Voronoi {
            get {
                return ResourceManager.GetString("Enum_NoiseType_Voronoi", b3msg0Ac37);
            }
        }

        internal static string Enum_NoiseType_Wave {
            get {
                return ResourceManager.GetString("Enum_NoiseType_Wave", b3msg0Ac37);
            }
        }

        internal static string Enum_NoiseType_WhiteNoise {
            get {
                return ResourceManager.GetString("Enum_NoiseType_WhiteNoise", b3msg0Ac37);
            }
        }

        internal static string Enum_OperationModeType_Max {
            get {
                return ResourceManager.GetString("Enum_OperationModeType_Max", b3msg0Ac37);
            }
        }

        internal static string Enum_OperationModeType_Min {
            get {
                return ResourceManager.GetString("Enum_OperationModeType_Min", b3msg0Ac37);
            }
        }

        internal static string Enum_OperationModeType_Set {
            get {
                return ResourceManager.GetString("Enum_OperationModeType_Set", b3msg0Ac37);
            }
        }

        internal static string Enum_OperationType_Add {
            get {
                return ResourceManager.GetString("Enum_OperationType_Add", b3msg0Ac37);
            }
        }

        internal static string Enum_OperationType_Divide {
            get {
                return ResourceManager.GetString("Enum_OperationType_Divide", b3msg0Ac37);
            }
        }

        internal static string Enum_OperationType_Multiply {
            get {
                return ResourceManager.GetString("Enum_OperationType_Multiply", b3msg0Ac37);
            }
        }

        internal static string Enum_OperationType_Power {
            get {
                return ResourceManager.GetString("Enum_OperationType_Power", b3msg0Ac37);
            }
        }

        internal static string Enum_OperationType_Subtract {
            get {
                return ResourceManager.GetString("Enum_OperationType_Subtract", b3msg0Ac37);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_1 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_1", b3msg0Ac37);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_1_16 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_1_16", b3msg0Ac37);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_1_2 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_1_2", b3msg0Ac37);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_1_4 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_1_4", b3msg0Ac37);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_1_8 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_1_8", b3msg0Ac37);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_2 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_2", b3msg0Ac37);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_4 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_4", b3msg0Ac37);
            }
        }

        internal static string Enum_ProjectType_Folder {
            get {
                return ResourceManager.GetString("Enum_ProjectType_Folder", b3msg0Ac37);
            }
        }

        internal static string Enum_ProjectType_Package {
            get {
                return ResourceManager.GetString("Enum_ProjectType_Package", b3msg0Ac37);
            }
        }

        internal static string Enum_ProjectType_WorkingFileAbsolutePaths {
            get {
                return ResourceManager.GetString("Enum_ProjectType_WorkingFileAbsolutePaths", b3msg0Ac37);
            }
        }

        internal static string Enum_ProjectType_WorkingFileRelativePaths {
            get {
                return ResourceManager.GetString("Enum_ProjectType_WorkingFileRelativePaths", b3msg0Ac37);
            }
        }

        internal static string Enum_RawBitDepth_Float32 {
            get {
                return ResourceManager.GetString("Enum_RawBitDepth_Float32", b3msg0Ac37);
            }
        }

        internal static string Enum_RawBitDepth_Int16 {
            get {
                return ResourceManager.GetString("Enum_RawBitDepth_Int16", b3msg0Ac37);
            }
        }

        internal static string Enum_RawBitDepth_Int8 {
            get {
                return ResourceManager.GetString("Enum_RawBitDepth_Int8", b3msg0Ac37);
            }
        }

        internal static string Enum_RawByteOrder_BigEndian {
            get {
                return ResourceManager.GetString("Enum_RawByteOrder_BigEndian", b3msg0Ac37);
            }
        }

        internal static string Enum_RawByteOrder_LittleEndian {
            get {
                return ResourceManager.GetString("Enum_RawByteOrder_LittleEndian", b3msg0Ac37);
            }
        }

        internal static string Enum_SeamlessOperation_Average {
            get {
                return ResourceManager.GetString("Enum_SeamlessOperation_Average", b3msg0Ac37);
            }
        }

        internal static string Enum_SeamlessOperation_Max {
            get {
                return ResourceManager.GetString("Enum_SeamlessOperation_Max", b3msg0Ac37);
            }
        }

        internal static string Enum_SeamlessOperation_Min {
            get {
                return ResourceManager.GetString("Enum_SeamlessOperation_Min", b3msg0Ac37);
            }
        }

        internal static string Enum_SplatmapType_Blend {
            get {
                return ResourceManager.GetString("Enum_SplatmapType_Blend", b3msg0Ac37);
            }
        }

        internal static string Enum_SplatmapType_Layered {
            get {
                return ResourceManager.GetString("Enum_SplatmapType_Layered", b3msg0Ac37);
            }
        }

        internal static string Enum_TiffDeflateCompressionLevel_Default {
            get {
                return ResourceManager.GetString("Enum_TiffDeflateCompressionLevel_Default", b3msg0Ac37);
            }
        }

        internal static string Enum_TiffDeflateCompressionLevel_Fastest {
            get {
                return ResourceManager.GetString("Enum_TiffDeflateCompressionLevel_Fastest", b3msg0Ac37);
            }
        }
    }
}
