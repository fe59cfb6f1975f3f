namespace WorldCreator3.Properties {
    internal partial class Strings {
        
        internal static string Property_OuterFalloff {
            get {
                return ResourceManager.GetString("Property_OuterFalloff", resourceCulture);
            }
        }
        
        internal static string Property_OuterSize {
            get {
                return ResourceManager.GetString("Property_OuterSize", resourceCulture);
            }
        }
        
        internal static string Property_OutsideNoise {
            get {
                return ResourceManager.GetString("Property_OutsideNoise", resourceCulture);
            }
        }
        
        internal static string Property_Overflow {
            get {
                return ResourceManager.GetString("Property_Overflow", resourceCulture);
            }
        }
        
        internal static string Property_Peaks {
            get {
                return ResourceManager.GetString("Property_Peaks", resourceCulture);
            }
        }
        
        internal static string Property_Percentage {
            get {
                return ResourceManager.GetString("Property_Percentage", resourceCulture);
            }
        }
        
        internal static string Property_PixelThreshold {
            get {
                return ResourceManager.GetString("Property_PixelThreshold", resourceCulture);
            }
        }
        
        internal static string Property_Position {
            get {
                return ResourceManager.GetString("Property_Position", resourceCulture);
            }
        }
        
        internal static string Property_PositionOffset {
            get {
                return ResourceManager.GetString("Property_PositionOffset", resourceCulture);
            }
        }
        
        internal static string Property_Precision {
            get {
                return ResourceManager.GetString("Property_Precision", resourceCulture);
            }
        }
        
        internal static string Property_Preset {
            get {
                return ResourceManager.GetString("Property_Preset", resourceCulture);
            }
        }
        
        internal static string Property_Presets {
            get {
                return ResourceManager.GetString("Property_Presets", resourceCulture);
            }
        }
        
        internal static string Property_Preview {
            get {
                return ResourceManager.GetString("Property_Preview", resourceCulture);
            }
        }
        
        internal static string Property_PreviewLayer {
            get {
                return ResourceManager.GetString("Property_PreviewLayer", resourceCulture);
            }
        }
        
        internal static string Property_PreviewType {
            get {
                return ResourceManager.GetString("Property_PreviewType", resourceCulture);
            }
        }
        
        internal static string Property_ProgressiveSpeed {
            get {
                return ResourceManager.GetString("Property_ProgressiveSpeed", resourceCulture);
            }
        }
        
        internal static string Property_ProjectName {
            get {
                return ResourceManager.GetString("Property_ProjectName", resourceCulture);
            }
        }
        
        internal static string Property_ProjectType {
            get {
                return ResourceManager.GetString("Property_ProjectType", resourceCulture);
            }
        }
        
        internal static string Property_PropertyDistance {
            get {
                return ResourceManager.GetString("Property_PropertyDistance", resourceCulture);
            }
        }
        
        internal static string Property_ProtectCracksWidth {
            get {
                return ResourceManager.GetString("Property_ProtectCracksWidth", resourceCulture);
            }
        }
        
        internal static string Property_Quality {
            get {
                return ResourceManager.GetString("Property_Quality", resourceCulture);
            }
        }
        
        internal static string Property_Radius {
            get {
                return ResourceManager.GetString("Property_Radius", resourceCulture);
            }
        }
        
        internal static string Property_Rain {
            get {
                return ResourceManager.GetString("Property_Rain", resourceCulture);
            }
        }
        
        internal static string Property_RainLevels {
            get {
                return ResourceManager.GetString("Property_RainLevels", resourceCulture);
            }
        }
        
        internal static string Property_RainMap {
            get {
                return ResourceManager.GetString("Property_RainMap", resourceCulture);
            }
        }
        
        internal static string Property_RainProbability {
            get {
                return ResourceManager.GetString("Property_RainProbability", resourceCulture);
            }
        }
        
        internal static string Property_RainStrength {
            get {
                return ResourceManager.GetString("Property_RainStrength", resourceCulture);
            }
        }
        
        internal static string Property_RandomDepth {
            get {
                return ResourceManager.GetString("Property_RandomDepth", resourceCulture);
            }
        }
        
        internal static string Property_RandomHeight {
            get {
                return ResourceManager.GetString("Property_RandomHeight", resourceCulture);
            }
        }
        
        internal static string Property_RandomLength {
            get {
                return ResourceManager.GetString("Property_RandomLength", resourceCulture);
            }
        }
        
        internal static string Property_RandomRadius {
            get {
                return ResourceManager.GetString("Property_RandomRadius", resourceCulture);
            }
        }
        
        internal static string Property_RandomRotation {
            get {
                return ResourceManager.GetString("Property_RandomRotation", resourceCulture);
            }
        }
        
        internal static string Property_RandomWidth {
            get {
                return ResourceManager.GetString("Property_RandomWidth", resourceCulture);
            }
        }
        
        internal static string Property_RandomWidths {
            get {
                return ResourceManager.GetString("Property_RandomWidths", resourceCulture);
            }
        }
        
        internal static string Property_Range {
            get {
                return ResourceManager.GetString("Property_Range", resourceCulture);
            }
        }
        
        internal static string Property_RealtimeGenerator {
            get {
                return ResourceManager.GetString("Property_RealtimeGenerator", resourceCulture);
            }
        }
        
        internal static string Property_Recent {
            get {
                return ResourceManager.GetString("Property_Recent", resourceCulture);
            }
        }
        
        internal static string Property_Repeat {
            get {
                return ResourceManager.GetString("Property_Repeat", resourceCulture);
            }
        }
        
        internal static string Property_Resolution {
            get {
                return ResourceManager.GetString("Property_Resolution", resourceCulture);
            }
        }
        
        internal static string Property_RidgeStrength {
            get {
                return ResourceManager.GetString("Property_RidgeStrength", resourceCulture);
            }
        }
        
        internal static string Property_River {
            get {
                return ResourceManager.GetString("Property_River", resourceCulture);
            }
        }
        
        internal static string Property_RiverDepth {
            get {
                return ResourceManager.GetString("Property_RiverDepth", resourceCulture);
            }
        }
        
        internal static string Property_RiverForming {
            get {
                return ResourceManager.GetString("Property_RiverForming", resourceCulture);
            }
        }
        
        internal static string Property_RiverRange {
            get {
                return ResourceManager.GetString("Property_RiverRange", resourceCulture);
            }
        }
        
        internal static string Property_RockyAngle {
            get {
                return ResourceManager.GetString("Property_RockyAngle", resourceCulture);
            }
        }
        
        internal static string Property_RockySmoothness {
            get {
                return ResourceManager.GetString("Property_RockySmoothness", resourceCulture);
            }
        }
        
        internal static string Property_Rotation {
            get {
                return ResourceManager.GetString("Property_Rotation", resourceCulture);
            }
        }
        
        internal static string Property_RotationRange {
            get {
                return ResourceManager.GetString("Property_RotationRange", resourceCulture);
            }
        }
        
        internal static string Property_RotX {
            get {
                return ResourceManager.GetString("Property_RotX", resourceCulture);
            }
        }
        
        internal static string Property_RotY {
            get {
                return ResourceManager.GetString("Property_RotY", resourceCulture);
            }
        }
        
        internal static string Property_Roughness {
            get {
                return ResourceManager.GetString("Property_Roughness", resourceCulture);
            }
        }
        
        internal static string Property_RoughnessTexture {
            get {
                return ResourceManager.GetString("Property_RoughnessTexture", resourceCulture);
            }
        }
        
        internal static string Property_RoughnessThreshold {
            get {
                return ResourceManager.GetString("Property_RoughnessThreshold", resourceCulture);
            }
        }
        
        internal static string Property_RoughStepSize {
            get {
                return ResourceManager.GetString("Property_RoughStepSize", resourceCulture);
            }
        }
        
        internal static string Property_RoughStrength {
            get {
                return ResourceManager.GetString("Property_RoughStrength", resourceCulture);
            }
        }
        
        internal static string Property_RoughTreshold {
            get {
                return ResourceManager.GetString("Property_RoughTreshold", resourceCulture);
            }
        }
        
        internal static string Property_Samples {
            get {
                return ResourceManager.GetString("Property_Samples", resourceCulture);
            }
        }
        
        internal static string Property_SampleSize {
            get {
                return ResourceManager.GetString("Property_SampleSize", resourceCulture);
            }
        }
        
        internal static string Property_SandChange {
            get {
                return ResourceManager.GetString("Property_SandChange", resourceCulture);
            }
        }
        
        internal static string Property_SandHeightStart {
            get {
                return ResourceManager.GetString("Property_SandHeightStart", resourceCulture);
            }
        }
        
        internal static string Property_SatelliteMapAddress {
            get {
                return ResourceManager.GetString("Property_SatelliteMapAddress", resourceCulture);
            }
        }
        
        internal static string Property_Saturation {
            get {
                return ResourceManager.GetString("Property_Saturation", resourceCulture);
            }
        }
        
        internal static string Property_Save {
            get {
                return ResourceManager.GetString("Property_Save", resourceCulture);
            }
        }
        
        internal static string Property_SaveAs {
            get {
                return ResourceManager.GetString("Property_SaveAs", resourceCulture);
            }
        }
        
        internal static string Property_Scale {
            get {
                return ResourceManager.GetString("Property_Scale", resourceCulture);
            }
        }
        
        internal static string Property_Scaling {
            get {
                return ResourceManager.GetString("Property_Scaling", resourceCulture);
            }
        }
        
        internal static string Property_Screenshot {
            get {
                return ResourceManager.GetString("Property_Screenshot", resourceCulture);
            }
        }
        
        internal static string Property_Screenshots {
            get {
                return ResourceManager.GetString("Property_Screenshots", resourceCulture);
            }
        }
        
        internal static string Property_SeamlessOperationX {
            get {
                return ResourceManager.GetString("Property_SeamlessOperationX", resourceCulture);
            }
        }
        
        internal static string Property_SeamlessOperationZ {
            get {
                return ResourceManager.GetString("Property_SeamlessOperationZ", resourceCulture);
            }
        }
        
        internal static string Property_SeamlessX {
            get {
                return ResourceManager.GetString("Property_SeamlessX", resourceCulture);
            }
        }
        
        internal static string Property_SeamlessXBlendSize {
            get {
                return ResourceManager.GetString("Property_SeamlessXBlendSize", resourceCulture);
            }
        }
        
        internal static string Property_SeamlessZ {
            get {
                return ResourceManager.GetString("Property_SeamlessZ", resourceCulture);
            }
        }
        
        internal static string Property_SeamlessZBlendSize {
            get {
                return ResourceManager.GetString("Property_SeamlessZBlendSize", resourceCulture);
            }
        }
        
        internal static string Property_Sediment {
            get {
                return ResourceManager.GetString("Property_Sediment", resourceCulture);
            }
        }
        
        internal static string Property_SedimentAmount {
            get {
                return ResourceManager.GetString("Property_SedimentAmount", resourceCulture);
            }
        }
        
        internal static string Property_SedimentDeposit {
            get {
                return ResourceManager.GetString("Property_SedimentDeposit", resourceCulture);
            }
        }
        
        internal static string Property_SedimentFill {
            get {
                return ResourceManager.GetString("Property_SedimentFill", resourceCulture);
            }
        }
        
        internal static string Property_SedimentLengthFactor {
            get {
                return ResourceManager.GetString("Property_SedimentLengthFactor", resourceCulture);
            }
        }
        
        internal static string Property_SedimentLoss {
            get {
                return ResourceManager.GetString("Property_SedimentLoss", resourceCulture);
            }
        }
        
        internal static string Property_SedimentThickness {
            get {
                return ResourceManager.GetString("Property_SedimentThickness", resourceCulture);
            }
        }
        
        internal static string Property_Seed {
            get {
                return ResourceManager.GetString("Property_Seed", resourceCulture);
            }
        }
        
        internal static string Property_Segment {
            get {
                return ResourceManager.GetString("Property_Segment", resourceCulture);
            }
        }
        
        internal static string Property_Shading {
            get {
                return ResourceManager.GetString("Property_Shading", resourceCulture);
            }
        }
        
        internal static string Property_ShadowAngle {
            get {
                return ResourceManager.GetString("Property_ShadowAngle", resourceCulture);
            }
        }
        
        internal static string Property_ShadowSoftness {
            get {
                return ResourceManager.GetString("Property_ShadowSoftness", resourceCulture);
            }
        }
        
        internal static string Property_Sharpness {
            get {
                return ResourceManager.GetString("Property_Sharpness", resourceCulture);
            }
        }
        
        internal static string Property_SharpnessStrength {
            get {
                return ResourceManager.GetString("Property_SharpnessStrength", resourceCulture);
            }
        }
        
        internal static string Property_ShowBiomes {
            get {
                return ResourceManager.GetString("Property_ShowBiomes", resourceCulture);
            }
        }
        
        internal static string Property_ShowHeatmap {
            get {
                return ResourceManager.GetString("Property_ShowHeatmap", resourceCulture);
            }
        }
        
        internal static string Property_ShowTopo {
            get {
                return ResourceManager.GetString("Property_ShowTopo", resourceCulture);
            }
        }
        
        internal static string Property_Shrink {
            get {
                return ResourceManager.GetString("Property_Shrink", resourceCulture);
            }
        }
        
        internal static string Property_Sign {
            get {
                return ResourceManager.GetString("Property_Sign", resourceCulture);
            }
        }
        
        internal static string Property_SingleChannel {
            get {
                return ResourceManager.GetString("Property_SingleChannel", resourceCulture);
            }
        }
        
        internal static string Property_SingleCrater {
            get {
                return ResourceManager.GetString("Property_SingleCrater", resourceCulture);
            }
        }
        
        internal static string Property_Size {
            get {
                return ResourceManager.GetString("Property_Size", resourceCulture);
            }
        }
        
        internal static string Property_SizeRange {
            get {
                return ResourceManager.GetString("Property_SizeRange", resourceCulture);
            }
        }
        
        internal static string Property_SkyStrength {
            get {
                return ResourceManager.GetString("Property_SkyStrength", resourceCulture);
            }
        }
        
        internal static string Property_SlopeAngle {
            get {
                return ResourceManager.GetString("Property_SlopeAngle", resourceCulture);
            }
        }
        
        internal static string Property_SlopeMax {
            get {
                return ResourceManager.GetString("Property_SlopeMax", resourceCulture);
            }
        }
        
        internal static string Property_SlopeMin {
            get {
                return ResourceManager.GetString("Property_SlopeMin", resourceCulture);
            }
        }
        
        internal static string Property_SlopeRange {
            get {
                return ResourceManager.GetString("Property_SlopeRange", resourceCulture);
            }
        }
        
        internal static string Property_SlopeStartMax {
            get {
                return ResourceManager.GetString("Property_SlopeStartMax", resourceCulture);
            }
        }
        
        internal static string Property_SlopeStartMin {
            get {
                return ResourceManager.GetString("Property_SlopeStartMin", resourceCulture);
            }
        }
        
        internal static string Property_SmallDistortion {
            get {
                return ResourceManager.GetString("Property_SmallDistortion", resourceCulture);
            }
        }
        
        internal static string Property_SmallNoiseScale {
            get {
                return ResourceManager.GetString("Property_SmallNoiseScale", resourceCulture);
            }
        }
        
        internal static string Property_SmallStrength {
            get {
                return ResourceManager.GetString("Property_SmallStrength", resourceCulture);
            }
        }
        
        internal static string Property_Smooth {
            get {
                return ResourceManager.GetString("Property_Smooth", resourceCulture);
            }
        }
        
        internal static string Property_Smoothness {
            get {
                return ResourceManager.GetString("Property_Smoothness", resourceCulture);
            }
        }
        
        internal static string Property_Smoothsteps {
            get {
                return ResourceManager.GetString("Property_Smoothsteps", resourceCulture);
            }
        }
        
        internal static string Property_SmoothstepStrength {
            get {
                return ResourceManager.GetString("Property_SmoothstepStrength", resourceCulture);
            }
        }
    }
}
