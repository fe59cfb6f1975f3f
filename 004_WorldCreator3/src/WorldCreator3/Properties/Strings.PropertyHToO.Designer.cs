namespace WorldCreator3.Properties {
    using System;
    
    
    internal partial class Strings {
        
        /// <summary>
        ///   Looks up a localized string similar to Height Range.
        /// </summary>
        internal static string Property_HeightRange {
            get {
                return ResourceManager.GetString("Property_HeightRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height Scale.
        /// </summary>
        internal static string Property_HeightScale {
            get {
                return ResourceManager.GetString("Property_HeightScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click &amp; Drag to highlight.
        /// </summary>
        internal static string Property_Highlight {
            get {
                return ResourceManager.GetString("Property_Highlight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home.
        /// </summary>
        internal static string Property_Home {
            get {
                return ResourceManager.GetString("Property_Home", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Horizontal Angle.
        /// </summary>
        internal static string Property_HorizontalAngle {
            get {
                return ResourceManager.GetString("Property_HorizontalAngle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hydraulic Design.
        /// </summary>
        internal static string Property_HydraulicDesign {
            get {
                return ResourceManager.GetString("Property_HydraulicDesign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hydraulic Erosion.
        /// </summary>
        internal static string Property_HydraulicErosion {
            get {
                return ResourceManager.GetString("Property_HydraulicErosion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alpha.
        /// </summary>
        internal static string Property_IncludeAlphaChannel {
            get {
                return ResourceManager.GetString("Property_IncludeAlphaChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Colors.
        /// </summary>
        internal static string Property_IncludeColors {
            get {
                return ResourceManager.GetString("Property_IncludeColors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Normals.
        /// </summary>
        internal static string Property_IncludeNormals {
            get {
                return ResourceManager.GetString("Property_IncludeNormals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tangents.
        /// </summary>
        internal static string Property_IncludeTangents {
            get {
                return ResourceManager.GetString("Property_IncludeTangents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Texcoords.
        /// </summary>
        internal static string Property_IncludeTexcoords {
            get {
                return ResourceManager.GetString("Property_IncludeTexcoords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Texture Data.
        /// </summary>
        internal static string Property_IncludeTextureData {
            get {
                return ResourceManager.GetString("Property_IncludeTextureData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inertia.
        /// </summary>
        internal static string Property_Inertia {
            get {
                return ResourceManager.GetString("Property_Inertia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inherit Filters.
        /// </summary>
        internal static string Property_InheritFilters {
            get {
                return ResourceManager.GetString("Property_InheritFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial Water.
        /// </summary>
        internal static string Property_InitialWater {
            get {
                return ResourceManager.GetString("Property_InitialWater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inner Falloff.
        /// </summary>
        internal static string Property_InnerFalloff {
            get {
                return ResourceManager.GetString("Property_InnerFalloff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inner/Outer Scale.
        /// </summary>
        internal static string Property_InnerOuterScale {
            get {
                return ResourceManager.GetString("Property_InnerOuterScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inner Size.
        /// </summary>
        internal static string Property_InnerSize {
            get {
                return ResourceManager.GetString("Property_InnerSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inside Noise.
        /// </summary>
        internal static string Property_InsideNoise {
            get {
                return ResourceManager.GetString("Property_InsideNoise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Intensity.
        /// </summary>
        internal static string Property_Intensity {
            get {
                return ResourceManager.GetString("Property_Intensity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Interleaved.
        /// </summary>
        internal static string Property_Interleaved {
            get {
                return ResourceManager.GetString("Property_Interleaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invert.
        /// </summary>
        internal static string Property_Invert {
            get {
                return ResourceManager.GetString("Property_Invert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Irregularity.
        /// </summary>
        internal static string Property_Irregularity {
            get {
                return ResourceManager.GetString("Property_Irregularity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is 16 Bit.
        /// </summary>
        internal static string Property_Is16Bit {
            get {
                return ResourceManager.GetString("Property_Is16Bit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is Gloss.
        /// </summary>
        internal static string Property_IsGloss {
            get {
                return ResourceManager.GetString("Property_IsGloss", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Island Distribution.
        /// </summary>
        internal static string Property_IslandDistribution {
            get {
                return ResourceManager.GetString("Property_IslandDistribution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Island Size.
        /// </summary>
        internal static string Property_IslandSize {
            get {
                return ResourceManager.GetString("Property_IslandSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Island Steepness.
        /// </summary>
        internal static string Property_IslandSteepness {
            get {
                return ResourceManager.GetString("Property_IslandSteepness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Iterations.
        /// </summary>
        internal static string Property_Iterations {
            get {
                return ResourceManager.GetString("Property_Iterations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Label.
        /// </summary>
        internal static string Property_Label {
            get {
                return ResourceManager.GetString("Property_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Label Active.
        /// </summary>
        internal static string Property_LabelActive {
            get {
                return ResourceManager.GetString("Property_LabelActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lacunarity.
        /// </summary>
        internal static string Property_Lacunarity {
            get {
                return ResourceManager.GetString("Property_Lacunarity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Language.
        /// </summary>
        internal static string Property_Language {
            get {
                return ResourceManager.GetString("Property_Language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Large Distortion.
        /// </summary>
        internal static string Property_LargeDistortion {
            get {
                return ResourceManager.GetString("Property_LargeDistortion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Large Noise Scale.
        /// </summary>
        internal static string Property_LargeNoiseScale {
            get {
                return ResourceManager.GetString("Property_LargeNoiseScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Large Strength.
        /// </summary>
        internal static string Property_LargeStrength {
            get {
                return ResourceManager.GetString("Property_LargeStrength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Base Shape Import Folder.
        /// </summary>
        internal static string Property_LastBaseShapeImportFolder {
            get {
                return ResourceManager.GetString("Property_LastBaseShapeImportFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layer Rotation.
        /// </summary>
        internal static string Property_LayerRotation {
            get {
                return ResourceManager.GetString("Property_LayerRotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layers.
        /// </summary>
        internal static string Property_Layers {
            get {
                return ResourceManager.GetString("Property_Layers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layer Scale Factor.
        /// </summary>
        internal static string Property_LayerScaleFactor {
            get {
                return ResourceManager.GetString("Property_LayerScaleFactor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layer Scale Range.
        /// </summary>
        internal static string Property_LayerScaleRange {
            get {
                return ResourceManager.GetString("Property_LayerScaleRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layers Height.
        /// </summary>
        internal static string Property_LayersHeight {
            get {
                return ResourceManager.GetString("Property_LayersHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layers Range.
        /// </summary>
        internal static string Property_LayersRange {
            get {
                return ResourceManager.GetString("Property_LayersRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layer Strength.
        /// </summary>
        internal static string Property_LayerStrength {
            get {
                return ResourceManager.GetString("Property_LayerStrength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Length.
        /// </summary>
        internal static string Property_Length {
            get {
                return ResourceManager.GetString("Property_Length", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Length Modifier.
        /// </summary>
        internal static string Property_LengthModifier {
            get {
                return ResourceManager.GetString("Property_LengthModifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lenses Radius.
        /// </summary>
        internal static string Property_LensRadius {
            get {
                return ResourceManager.GetString("Property_LensRadius", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Level Erosion Multiplier.
        /// </summary>
        internal static string Property_LevelErosionMultiplier {
            get {
                return ResourceManager.GetString("Property_LevelErosionMultiplier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Level Step.
        /// </summary>
        internal static string Property_LevelStep {
            get {
                return ResourceManager.GetString("Property_LevelStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lighting.
        /// </summary>
        internal static string Property_Lighting {
            get {
                return ResourceManager.GetString("Property_Lighting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Limit FPS.
        /// </summary>
        internal static string Property_LimitFps {
            get {
                return ResourceManager.GetString("Property_LimitFps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load ....
        /// </summary>
        internal static string Property_Load {
            get {
                return ResourceManager.GetString("Property_Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Location.
        /// </summary>
        internal static string Property_Location {
            get {
                return ResourceManager.GetString("Property_Location", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login.
        /// </summary>
        internal static string Property_Login {
            get {
                return ResourceManager.GetString("Property_Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lower Cut.
        /// </summary>
        internal static string Property_LowerCut {
            get {
                return ResourceManager.GetString("Property_LowerCut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Main Background.
        /// </summary>
        internal static string Property_MainBackground {
            get {
                return ResourceManager.GetString("Property_MainBackground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Main Background Transparent.
        /// </summary>
        internal static string Property_MainBackgroundTransparent {
            get {
                return ResourceManager.GetString("Property_MainBackgroundTransparent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map.
        /// </summary>
        internal static string Property_Map {
            get {
                return ResourceManager.GetString("Property_Map", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map Scale.
        /// </summary>
        internal static string Property_MapScale {
            get {
                return ResourceManager.GetString("Property_MapScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MapTiler Service Token.
        /// </summary>
        internal static string Property_MapTilerServiceToken {
            get {
                return ResourceManager.GetString("Property_MapTilerServiceToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Material.
        /// </summary>
        internal static string Property_Material {
            get {
                return ResourceManager.GetString("Property_Material", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Angle.
        /// </summary>
        internal static string Property_MaxAngle {
            get {
                return ResourceManager.GetString("Property_MaxAngle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Count.
        /// </summary>
        internal static string Property_MaxCount {
            get {
                return ResourceManager.GetString("Property_MaxCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Displacement Bounces.
        /// </summary>
        internal static string Property_MaxDisplacementBounces {
            get {
                return ResourceManager.GetString("Property_MaxDisplacementBounces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Displacement Distance.
        /// </summary>
        internal static string Property_MaxDisplacementDistance {
            get {
                return ResourceManager.GetString("Property_MaxDisplacementDistance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Layer Depth (meters).
        /// </summary>
        internal static string Property_MaxErosionDepth {
            get {
                return ResourceManager.GetString("Property_MaxErosionDepth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Height.
        /// </summary>
        internal static string Property_MaxHeight {
            get {
                return ResourceManager.GetString("Property_MaxHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Length.
        /// </summary>
        internal static string Property_MaxLength {
            get {
                return ResourceManager.GetString("Property_MaxLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Light Bounces.
        /// </summary>
        internal static string Property_MaxLightBounces {
            get {
                return ResourceManager.GetString("Property_MaxLightBounces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Thermal Depth (meters).
        /// </summary>
        internal static string Property_MaxThermalDepth {
            get {
                return ResourceManager.GetString("Property_MaxThermalDepth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Metalness.
        /// </summary>
        internal static string Property_Metalness {
            get {
                return ResourceManager.GetString("Property_Metalness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Micro Distortion.
        /// </summary>
        internal static string Property_MicroDistortion {
            get {
                return ResourceManager.GetString("Property_MicroDistortion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min Angle.
        /// </summary>
        internal static string Property_MinAngle {
            get {
                return ResourceManager.GetString("Property_MinAngle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min Count.
        /// </summary>
        internal static string Property_MinCount {
            get {
                return ResourceManager.GetString("Property_MinCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min Height.
        /// </summary>
        internal static string Property_MinHeight {
            get {
                return ResourceManager.GetString("Property_MinHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mip Bias.
        /// </summary>
        internal static string Property_MipBias {
            get {
                return ResourceManager.GetString("Property_MipBias", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mirror.
        /// </summary>
        internal static string Property_Mirror {
            get {
                return ResourceManager.GetString("Property_Mirror", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mode.
        /// </summary>
        internal static string Property_Mode {
            get {
                return ResourceManager.GetString("Property_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mountain.
        /// </summary>
        internal static string Property_Mountain {
            get {
                return ResourceManager.GetString("Property_Mountain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mountain Falloff.
        /// </summary>
        internal static string Property_MountainFalloff {
            get {
                return ResourceManager.GetString("Property_MountainFalloff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mountain Height.
        /// </summary>
        internal static string Property_MountainHeight {
            get {
                return ResourceManager.GetString("Property_MountainHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mountain Radius.
        /// </summary>
        internal static string Property_MountainRadius {
            get {
                return ResourceManager.GetString("Property_MountainRadius", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mountain Steepness.
        /// </summary>
        internal static string Property_MountainSteepness {
            get {
                return ResourceManager.GetString("Property_MountainSteepness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Naming Convention.
        /// </summary>
        internal static string Property_NamingConvention {
            get {
                return ResourceManager.GetString("Property_NamingConvention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New.
        /// </summary>
        internal static string Property_New {
            get {
                return ResourceManager.GetString("Property_New", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Noise.
        /// </summary>
        internal static string Property_Noise {
            get {
                return ResourceManager.GetString("Property_Noise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Noise Height.
        /// </summary>
        internal static string Property_NoiseHeight {
            get {
                return ResourceManager.GetString("Property_NoiseHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Noise Scale.
        /// </summary>
        internal static string Property_NoiseScale {
            get {
                return ResourceManager.GetString("Property_NoiseScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Noise Strength.
        /// </summary>
        internal static string Property_NoiseStrength {
            get {
                return ResourceManager.GetString("Property_NoiseStrength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Noise Type.
        /// </summary>
        internal static string Property_NoiseType {
            get {
                return ResourceManager.GetString("Property_NoiseType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Normal.
        /// </summary>
        internal static string Property_Normal {
            get {
                return ResourceManager.GetString("Property_Normal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Normalize.
        /// </summary>
        internal static string Property_Normalize {
            get {
                return ResourceManager.GetString("Property_Normalize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Normal Strength.
        /// </summary>
        internal static string Property_NormalStrength {
            get {
                return ResourceManager.GetString("Property_NormalStrength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Normal Texture.
        /// </summary>
        internal static string Property_NormalTexture {
            get {
                return ResourceManager.GetString("Property_NormalTexture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ocean.
        /// </summary>
        internal static string Property_Ocean {
            get {
                return ResourceManager.GetString("Property_Ocean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ocean Depth.
        /// </summary>
        internal static string Property_OceanDepth {
            get {
                return ResourceManager.GetString("Property_OceanDepth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ocean Noise.
        /// </summary>
        internal static string Property_OceanNoise {
            get {
                return ResourceManager.GetString("Property_OceanNoise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Octaves.
        /// </summary>
        internal static string Property_Octaves {
            get {
                return ResourceManager.GetString("Property_Octaves", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Off.
        /// </summary>
        internal static string Property_Off {
            get {
                return ResourceManager.GetString("Property_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Offset X.
        /// </summary>
        internal static string Property_OffsetX {
            get {
                return ResourceManager.GetString("Property_OffsetX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Offset Y.
        /// </summary>
        internal static string Property_OffsetY {
            get {
                return ResourceManager.GetString("Property_OffsetY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Offset Z.
        /// </summary>
        internal static string Property_OffsetZ {
            get {
                return ResourceManager.GetString("Property_OffsetZ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ON.
        /// </summary>
        internal static string Property_ON {
            get {
                return ResourceManager.GetString("Property_ON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Export Folder.
        /// </summary>
        internal static string Property_OpenExportFolder {
            get {
                return ResourceManager.GetString("Property_OpenExportFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Screenshot Folder.
        /// </summary>
        internal static string Property_OpenScreenshotFolder {
            get {
                return ResourceManager.GetString("Property_OpenScreenshotFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation.
        /// </summary>
        internal static string Property_Operation {
            get {
                return ResourceManager.GetString("Property_Operation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to +.
        /// </summary>
        internal static string Property_OperationAdd {
            get {
                return ResourceManager.GetString("Property_OperationAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A-B.
        /// </summary>
        internal static string Property_OperationCompare {
            get {
                return ResourceManager.GetString("Property_OperationCompare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation Mode.
        /// </summary>
        internal static string Property_OperationMode {
            get {
                return ResourceManager.GetString("Property_OperationMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Orientation.
        /// </summary>
        internal static string Property_Orientation {
            get {
                return ResourceManager.GetString("Property_Orientation", resourceCulture);
            }
        }
    }
}
