namespace WorldCreator3.Properties {
    internal partial class Strings {

        internal static string Enum_Compression_Fastest {
            get {
                return ResourceManager.GetString("Enum_Compression_Fastest", resourceCulture);
            }
        }

        internal static string Enum_Compression_Smallest {
            get {
                return ResourceManager.GetString("Enum_Compression_Smallest", resourceCulture);
            }
        }

        internal static string Enum_ConditionType_Always {
            get {
                return ResourceManager.GetString("Enum_ConditionType_Always", resourceCulture);
            }
        }

        internal static string Enum_ConditionType_GreaterThan {
            get {
                return ResourceManager.GetString("Enum_ConditionType_GreaterThan", resourceCulture);
            }
        }

        internal static string Enum_ConditionType_LessThan {
            get {
                return ResourceManager.GetString("Enum_ConditionType_LessThan", resourceCulture);
            }
        }

        internal static string Enum_DistributionOperation_Add {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Add", resourceCulture);
            }
        }

        internal static string Enum_DistributionOperation_Blend {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Blend", resourceCulture);
            }
        }

        internal static string Enum_DistributionOperation_Max {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Max", resourceCulture);
            }
        }

        internal static string Enum_DistributionOperation_Min {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Min", resourceCulture);
            }
        }

        internal static string Enum_DistributionOperation_Multiply {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Multiply", resourceCulture);
            }
        }

        internal static string Enum_DistributionOperation_Subtract {
            get {
                return ResourceManager.GetString("Enum_DistributionOperation_Subtract", resourceCulture);
            }
        }

        internal static string Enum_EditModeType_Add {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Add", resourceCulture);
            }
        }
        internal static string Enum_EditModeType_Align {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Align", resourceCulture);
            }
        }

        internal static string Enum_EditModeType_Duplicate {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Duplicate", resourceCulture);
            }
        }

        internal static string Enum_EditModeType_Pull {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Pull", resourceCulture);
            }
        }

        internal static string Enum_EditModeType_Push {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Push", resourceCulture);
            }
        }

        internal static string Enum_EditModeType_Rotate {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Rotate", resourceCulture);
            }
        }

        internal static string Enum_EditModeType_Scale {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Scale", resourceCulture);
            }
        }

        internal static string Enum_EditModeType_Subtract {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Subtract", resourceCulture);
            }
        }
        internal static string Enum_EditModeType_Tilt {
            get {
                return ResourceManager.GetString("Enum_EditModeType_Tilt", resourceCulture);
            }
        }
        internal static string Enum_ExportChannels_All {
            get {
                return ResourceManager.GetString("Enum_ExportChannels_All", resourceCulture);
            }
        }

        internal static string Enum_ExportChannels_R {
            get {
                return ResourceManager.GetString("Enum_ExportChannels_R", resourceCulture);
            }
        }

        internal static string Enum_ExportChannels_Rgb {
            get {
                return ResourceManager.GetString("Enum_ExportChannels_Rgb", resourceCulture);
            }
        }

        internal static string Enum_ExportChannels_Rgba {
            get {
                return ResourceManager.GetString("Enum_ExportChannels_Rgba", resourceCulture);
            }
        }

        internal static string Enum_ExrBitDepth_Float16 {
            get {
                return ResourceManager.GetString("Enum_ExrBitDepth_Float16", resourceCulture);
            }
        }

        internal static string Enum_ExrBitDepth_Float32 {
            get {
                return ResourceManager.GetString("Enum_ExrBitDepth_Float32", resourceCulture);
            }
        }

        internal static string Enum_ExrBitDepth_Int32 {
            get {
                return ResourceManager.GetString("Enum_ExrBitDepth_Int32", resourceCulture);
            }
        }

        internal static string Enum_FalloffModeType_Linear {
            get {
                return ResourceManager.GetString("Enum_FalloffModeType_Linear", resourceCulture);
            }
        }

        internal static string Enum_FalloffModeType_Sharp {
            get {
                return ResourceManager.GetString("Enum_FalloffModeType_Sharp", resourceCulture);
            }
        }

        internal static string Enum_FalloffModeType_Smooth {
            get {
                return ResourceManager.GetString("Enum_FalloffModeType_Smooth", resourceCulture);
            }
        }

        internal static string Enum_FalloffModeType_Sphere {
            get {
                return ResourceManager.GetString("Enum_FalloffModeType_Sphere", resourceCulture);
            }
        }

        internal static string Enum_FilterOperationCompare_All {
            get {
                return ResourceManager.GetString("Enum_FilterOperationCompare_All", resourceCulture);
            }
        }

        internal static string Enum_FilterOperationCompare_Max {
            get {
                return ResourceManager.GetString("Enum_FilterOperationCompare_Max", resourceCulture);
            }
        }

        internal static string Enum_FilterOperationCompare_Min {
            get {
                return ResourceManager.GetString("Enum_FilterOperationCompare_Min", resourceCulture);
            }
        }

        internal static string Enum_FractalType_FBM {
            get {
                return ResourceManager.GetString("Enum_FractalType_FBM", resourceCulture);
            }
        }

        internal static string Enum_FractalType_Ridged {
            get {
                return ResourceManager.GetString("Enum_FractalType_Ridged", resourceCulture);
            }
        }

        internal static string Enum_FractalType_Single {
            get {
                return ResourceManager.GetString("Enum_FractalType_Single", resourceCulture);
            }
        }

        internal static string Enum_GradientOperationMode_Add {
            get {
                return ResourceManager.GetString("Enum_GradientOperationMode_Add", resourceCulture);
            }
        }

        internal static string Enum_GradientOperationMode_Blend {
            get {
                return ResourceManager.GetString("Enum_GradientOperationMode_Blend", resourceCulture);
            }
        }

        internal static string Enum_GradientOperationMode_Subtract {
            get {
                return ResourceManager.GetString("Enum_GradientOperationMode_Subtract", resourceCulture);
            }
        }

        internal static string Enum_GradientType_Biome {
            get {
                return ResourceManager.GetString("Enum_GradientType_Biome", resourceCulture);
            }
        }

        internal static string Enum_GradientType_Custom {
            get {
                return ResourceManager.GetString("Enum_GradientType_Custom", resourceCulture);
            }
        }

        internal static string Enum_GradientType_None {
            get {
                return ResourceManager.GetString("Enum_GradientType_None", resourceCulture);
            }
        }

        internal static string Enum_ImportTextureType_Albedo {
            get {
                return ResourceManager.GetString("Enum_ImportTextureType_Albedo", resourceCulture);
            }
        }

        internal static string Enum_ImportTextureType_AmbientOcclusion {
            get {
                return ResourceManager.GetString("Enum_ImportTextureType_AmbientOcclusion", resourceCulture);
            }
        }

        internal static string Enum_ImportTextureType_Displacement {
            get {
                return ResourceManager.GetString("Enum_ImportTextureType_Displacement", resourceCulture);
            }
        }

        internal static string Enum_ImportTextureType_Normal {
            get {
                return ResourceManager.GetString("Enum_ImportTextureType_Normal", resourceCulture);
            }
        }

        internal static string Enum_ImportTextureType_Roughness {
            get {
                return ResourceManager.GetString("Enum_ImportTextureType_Roughness", resourceCulture);
            }
        }

        internal static string Enum_IslandDistribution_Number {
            get {
                return ResourceManager.GetString("Enum_IslandDistribution_Number", resourceCulture);
            }
        }

        internal static string Enum_IslandDistribution_Percentage {
            get {
                return ResourceManager.GetString("Enum_IslandDistribution_Percentage", resourceCulture);
            }
        }

        internal static string Enum_IslandDistribution_Single {
            get {
                return ResourceManager.GetString("Enum_IslandDistribution_Single", resourceCulture);
            }
        }

        internal static string Enum_Language_Danish {
            get {
                return ResourceManager.GetString("Enum_Language_Danish", resourceCulture);
            }
        }

        internal static string Enum_Language_Deutsch {
            get {
                return ResourceManager.GetString("Enum_Language_Deutsch", resourceCulture);
            }
        }

        internal static string Enum_Language_English {
            get {
                return ResourceManager.GetString("Enum_Language_English", resourceCulture);
            }
        }

        internal static string Enum_MapPreviewType_Continuous {
            get {
                return ResourceManager.GetString("Enum_MapPreviewType_Continuous", resourceCulture);
            }
        }

        internal static string Enum_MapPreviewType_MovementFinished {
            get {
                return ResourceManager.GetString("Enum_MapPreviewType_MovementFinished", resourceCulture);
            }
        }

        internal static string Enum_MapPreviewType_RightClick {
            get {
                return ResourceManager.GetString("Enum_MapPreviewType_RightClick", resourceCulture);
            }
        }

        internal static string Enum_MapType_Height {
            get {
                return ResourceManager.GetString("Enum_MapType_Height", resourceCulture);
            }
        }

        internal static string Enum_MapType_Satellite {
            get {
                return ResourceManager.GetString("Enum_MapType_Satellite", resourceCulture);
            }
        }

        internal static string Enum_MaskResolution_Resolution_1024 {
            get {
                return ResourceManager.GetString("Enum_MaskResolution_Resolution_1024", resourceCulture);
            }
        }

        internal static string Enum_MaskResolution_Resolution_2048 {
            get {
                return ResourceManager.GetString("Enum_MaskResolution_Resolution_2048", resourceCulture);
            }
        }

        internal static string Enum_MaskResolution_Resolution_4096 {
            get {
                return ResourceManager.GetString("Enum_MaskResolution_Resolution_4096", resourceCulture);
            }
        }

        internal static string Enum_MaskResolution_Resolution_512 {
            get {
                return ResourceManager.GetString("Enum_MaskResolution_Resolution_512", resourceCulture);
            }
        }

        internal static string Enum_MaterialType_Color {
            get {
                return ResourceManager.GetString("Enum_MaterialType_Color", resourceCulture);
            }
        }

        internal static string Enum_MaterialType_Gradient {
            get {
                return ResourceManager.GetString("Enum_MaterialType_Gradient", resourceCulture);
            }
        }

        internal static string Enum_MaterialType_None {
            get {
                return ResourceManager.GetString("Enum_MaterialType_None", resourceCulture);
            }
        }

        internal static string Enum_MaterialType_Substance {
            get {
                return ResourceManager.GetString("Enum_MaterialType_Substance", resourceCulture);
            }
        }

        internal static string Enum_MaterialType_Textures {
            get {
                return ResourceManager.GetString("Enum_MaterialType_Textures", resourceCulture);
            }
        }

        internal static string Enum_NoiseType_Perlin {
            get {
                return ResourceManager.GetString("Enum_NoiseType_Perlin", resourceCulture);
            }
        }

        internal static string Enum_NoiseType_Simplex {
            get {
                return ResourceManager.GetString("Enum_NoiseType_Simplex", resourceCulture);
            }
        }

        internal static string Enum_NoiseType_Value {
            get {
                return ResourceManager.GetString("Enum_NoiseType_Value", resourceCulture);
            }
        }

        internal static string Enum_NoiseType_Voronoi {
            get {
                return ResourceManager.GetString("Enum_NoiseType_Voronoi", resourceCulture);
            }
        }

        internal static string Enum_NoiseType_Wave {
            get {
                return ResourceManager.GetString("Enum_NoiseType_Wave", resourceCulture);
            }
        }

        internal static string Enum_NoiseType_WhiteNoise {
            get {
                return ResourceManager.GetString("Enum_NoiseType_WhiteNoise", resourceCulture);
            }
        }

        internal static string Enum_OperationModeType_Max {
            get {
                return ResourceManager.GetString("Enum_OperationModeType_Max", resourceCulture);
            }
        }

        internal static string Enum_OperationModeType_Min {
            get {
                return ResourceManager.GetString("Enum_OperationModeType_Min", resourceCulture);
            }
        }

        internal static string Enum_OperationModeType_Set {
            get {
                return ResourceManager.GetString("Enum_OperationModeType_Set", resourceCulture);
            }
        }

        internal static string Enum_OperationType_Add {
            get {
                return ResourceManager.GetString("Enum_OperationType_Add", resourceCulture);
            }
        }

        internal static string Enum_OperationType_Divide {
            get {
                return ResourceManager.GetString("Enum_OperationType_Divide", resourceCulture);
            }
        }

        internal static string Enum_OperationType_Multiply {
            get {
                return ResourceManager.GetString("Enum_OperationType_Multiply", resourceCulture);
            }
        }

        internal static string Enum_OperationType_Power {
            get {
                return ResourceManager.GetString("Enum_OperationType_Power", resourceCulture);
            }
        }

        internal static string Enum_OperationType_Subtract {
            get {
                return ResourceManager.GetString("Enum_OperationType_Subtract", resourceCulture);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_1 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_1", resourceCulture);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_1_16 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_1_16", resourceCulture);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_1_2 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_1_2", resourceCulture);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_1_4 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_1_4", resourceCulture);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_1_8 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_1_8", resourceCulture);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_2 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_2", resourceCulture);
            }
        }

        internal static string Enum_PrecisionEnum_Meter_4 {
            get {
                return ResourceManager.GetString("Enum_PrecisionEnum_Meter_4", resourceCulture);
            }
        }

        internal static string Enum_ProjectType_Folder {
            get {
                return ResourceManager.GetString("Enum_ProjectType_Folder", resourceCulture);
            }
        }

        internal static string Enum_ProjectType_Package {
            get {
                return ResourceManager.GetString("Enum_ProjectType_Package", resourceCulture);
            }
        }

        internal static string Enum_ProjectType_WorkingFileAbsolutePaths {
            get {
                return ResourceManager.GetString("Enum_ProjectType_WorkingFileAbsolutePaths", resourceCulture);
            }
        }

        internal static string Enum_ProjectType_WorkingFileRelativePaths {
            get {
                return ResourceManager.GetString("Enum_ProjectType_WorkingFileRelativePaths", resourceCulture);
            }
        }

        internal static string Enum_RawBitDepth_Float32 {
            get {
                return ResourceManager.GetString("Enum_RawBitDepth_Float32", resourceCulture);
            }
        }

        internal static string Enum_RawBitDepth_Int16 {
            get {
                return ResourceManager.GetString("Enum_RawBitDepth_Int16", resourceCulture);
            }
        }

        internal static string Enum_RawBitDepth_Int8 {
            get {
                return ResourceManager.GetString("Enum_RawBitDepth_Int8", resourceCulture);
            }
        }

        internal static string Enum_RawByteOrder_BigEndian {
            get {
                return ResourceManager.GetString("Enum_RawByteOrder_BigEndian", resourceCulture);
            }
        }

        internal static string Enum_RawByteOrder_LittleEndian {
            get {
                return ResourceManager.GetString("Enum_RawByteOrder_LittleEndian", resourceCulture);
            }
        }

        internal static string Enum_SeamlessOperation_Average {
            get {
                return ResourceManager.GetString("Enum_SeamlessOperation_Average", resourceCulture);
            }
        }

        internal static string Enum_SeamlessOperation_Max {
            get {
                return ResourceManager.GetString("Enum_SeamlessOperation_Max", resourceCulture);
            }
        }

        internal static string Enum_SeamlessOperation_Min {
            get {
                return ResourceManager.GetString("Enum_SeamlessOperation_Min", resourceCulture);
            }
        }

        internal static string Enum_SplatmapType_Blend {
            get {
                return ResourceManager.GetString("Enum_SplatmapType_Blend", resourceCulture);
            }
        }

        internal static string Enum_SplatmapType_Layered {
            get {
                return ResourceManager.GetString("Enum_SplatmapType_Layered", resourceCulture);
            }
        }

        internal static string Enum_TiffDeflateCompressionLevel_Default {
            get {
                return ResourceManager.GetString("Enum_TiffDeflateCompressionLevel_Default", resourceCulture);
            }
        }

        internal static string Enum_TiffDeflateCompressionLevel_Fastest {
            get {
                return ResourceManager.GetString("Enum_TiffDeflateCompressionLevel_Fastest", resourceCulture);
            }
        }
    }
}
