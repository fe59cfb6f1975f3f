namespace WorldCreator3.Properties {
    internal partial class Strings {
        
        internal static string Property_OuterFalloff {
            get {
                return ResourceManager.GetString("Property_OuterFalloff", b3msg0Ac37);
            }
        }
        
        internal static string Property_OuterSize {
            get {
                return ResourceManager.GetString("Property_OuterSize", b3msg0Ac37);
            }
        }
        
        internal static string Property_OutsideNoise {
            get {
                return ResourceManager.GetString("Property_OutsideNoise", b3msg0Ac37);
            }
        }
        
        internal static string Property_Overflow {
            get {
                return ResourceManager.GetString("Property_Overflow", b3msg0Ac37);
            }
        }
        
        internal static string Property_Peaks {
            get {
                return ResourceManager.GetString("Property_Peaks", b3msg0Ac37);
            }
        }
        
        internal static string Property_Percentage {
            get {
                return ResourceManager.GetString("Property_Percentage", b3msg0Ac37);
            }
        }
        
        internal static string Property_PixelThreshold {
            get {
                return ResourceManager.GetString("Property_PixelThreshold", b3msg0Ac37);
            }
        }
        
        internal static string Property_Position {
            get {
                return ResourceManager.GetString("Property_Position", b3msg0Ac37);
            }
        }
        
        internal static string Property_PositionOffset {
            get {
                return ResourceManager.GetString("Property_PositionOffset", b3msg0Ac37);
            }
        }
        
        internal static string Property_Precision {
            get {
                return ResourceManager.GetString("Property_Precision", b3msg0Ac37);
            }
        }
        
        internal static string Property_Preset {
            get {
                return ResourceManager.GetString("Property_Preset", b3msg0Ac37);
            }
        }
        
        internal static string Property_Presets {
            get {
                return ResourceManager.GetString("Property_Presets", b3msg0Ac37);
            }
        }
        
        internal static string Property_Preview {
            get {
                return ResourceManager.GetString("Property_Preview", b3msg0Ac37);
            }
        }
        
        internal static string Property_PreviewLayer {
            get {
                return ResourceManager.GetString("Property_PreviewLayer", b3msg0Ac37);
            }
        }
        
        internal static string Property_PreviewType {
            get {
                return ResourceManager.GetString("Property_PreviewType", b3msg0Ac37);
            }
        }
        
        internal static string Property_ProgressiveSpeed {
            get {
                return ResourceManager.GetString("Property_ProgressiveSpeed", b3msg0Ac37);
            }
        }
        
        internal static string Property_ProjectName {
            get {
                return ResourceManager.GetString("Property_ProjectName", b3msg0Ac37);
            }
        }
        
        internal static string Property_ProjectType {
            get {
                return ResourceManager.GetString("Property_ProjectType", b3msg0Ac37);
            }
        }
        
        internal static string Property_PropertyDistance {
            get {
                return ResourceManager.GetString("Property_PropertyDistance", b3msg0Ac37);
            }
        }
        
        internal static string Property_ProtectCracksWidth {
            get {
                return ResourceManager.GetString("Property_ProtectCracksWidth", b3msg0Ac37);
            }
        }
        
        internal static string Property_Quality {
            get {
                return ResourceManager.GetString("Property_Quality", b3msg0Ac37);
            }
        }
        
        internal static string Property_Radius {
            get {
                return ResourceManager.GetString("Property_Radius", b3msg0Ac37);
            }
        }
        
        internal static string Property_Rain {
            get {
                return ResourceManager.GetString("Property_Rain", b3msg0Ac37);
            }
        }
        
        internal static string Property_RainLevels {
            get {
                return ResourceManager.GetString("Property_RainLevels", b3msg0Ac37);
            }
        }
        
        internal static string Property_RainMap {
            get {
                return ResourceManager.GetString("Property_RainMap", b3msg0Ac37);
            }
        }
        
        internal static string Property_RainProbability {
            get {
                return ResourceManager.GetString("Property_RainProbability", b3msg0Ac37);
            }
        }
        
        internal static string Property_RainStrength {
            get {
                return ResourceManager.GetString("Property_RainStrength", b3msg0Ac37);
            }
        }
        
        internal static string Property_RandomDepth {
            get {
                return ResourceManager.GetString("Property_RandomDepth", b3msg0Ac37);
            }
        }
        
        internal static string Property_RandomHeight {
            get {
                return ResourceManager.GetString("Property_RandomHeight", b3msg0Ac37);
            }
        }
        
        internal static string Property_RandomLength {
            get {
                return ResourceManager.GetString("Property_RandomLength", b3msg0Ac37);
            }
        }
        
        internal static string Property_RandomRadius {
            get {
                return ResourceManager.GetString("Property_RandomRadius", b3msg0Ac37);
            }
        }
        
        internal static string Property_RandomRotation {
            get {
                return ResourceManager.GetString("Property_RandomRotation", b3msg0Ac37);
            }
        }
        
        internal static string Property_RandomWidth {
            get {
                return ResourceManager.GetString("Property_RandomWidth", b3msg0Ac37);
            }
        }
        
        internal static string Property_RandomWidths {
            get {
                return ResourceManager.GetString("Property_RandomWidths", b3msg0Ac37);
            }
        }
        
        internal static string Property_Range {
            get {
                return ResourceManager.GetString("Property_Range", b3msg0Ac37);
            }
        }
        
        internal static string Property_RealtimeGenerator {
            get {
                return ResourceManager.GetString("Property_RealtimeGenerator", b3msg0Ac37);
            }
        }
        
        internal static string Property_Recent {
            get {
                return ResourceManager.GetString("Property_Recent", b3msg0Ac37);
            }
        }
        
        internal static string Property_Repeat {
            get {
                return ResourceManager.GetString("Property_Repeat", b3msg0Ac37);
            }
        }
        
        internal static string Property_Resolution {
            get {
                return ResourceManager.GetString("Property_Resolution", b3msg0Ac37);
            }
        }
        
        internal static string Property_RidgeStrength {
            get {
                return ResourceManager.GetString("Property_RidgeStrength", b3msg0Ac37);
            }
        }
        
        internal static string Property_River {
            get {
                return ResourceManager.GetString("Property_River", b3msg0Ac37);
            }
        }
        
        internal static string Property_RiverDepth {
            get {
                return ResourceManager.GetString("Property_RiverDepth", b3msg0Ac37);
            }
        }
        
        internal static string Property_RiverForming {
            get {
                return ResourceManager.GetString("Property_RiverForming", b3msg0Ac37);
            }
        }
        
        internal static string Property_RiverRange {
            get {
                return ResourceManager.GetString("Property_RiverRange", b3msg0Ac37);
            }
        }
        
        internal static string Property_RockyAngle {
            get {
                return ResourceManager.GetString("Property_RockyAngle", b3msg0Ac37);
            }
        }
        
        internal static string Property_RockySmoothness {
            get {
                return ResourceManager.GetString("Property_RockySmoothness", b3msg0Ac37);
            }
        }
        
        internal static string Property_Rotation {
            get {
                return ResourceManager.GetString("Property_Rotation", b3msg0Ac37);
            }
        }
        
        internal static string Property_RotationRange {
            get {
                return ResourceManager.GetString("Property_RotationRange", b3msg0Ac37);
            }
        }
        
        internal static string Property_RotX {
            get {
                return ResourceManager.GetString("Property_RotX", b3msg0Ac37);
            }
        }
        
        internal static string Property_RotY {
            get {
                return ResourceManager.GetString("Property_RotY", b3msg0Ac37);
            }
        }
        
        internal static string Property_Roughness {
            get {
                return ResourceManager.GetString("Property_Roughness", b3msg0Ac37);
            }
        }
        
        internal static string Property_RoughnessTexture {
            get {
                return ResourceManager.GetString("Property_RoughnessTexture", b3msg0Ac37);
            }
        }
        
        internal static string Property_RoughnessThreshold {
            get {
                return ResourceManager.GetString("Property_RoughnessThreshold", b3msg0Ac37);
            }
        }
        
        internal static string Property_RoughStepSize {
            get {
                return ResourceManager.GetString("Property_RoughStepSize", b3msg0Ac37);
            }
        }
        
        internal static string Property_RoughStrength {
            get {
                return ResourceManager.GetString("Property_RoughStrength", b3msg0Ac37);
            }
        }
        
        internal static string Property_RoughTreshold {
            get {
                return ResourceManager.GetString("Property_RoughTreshold", b3msg0Ac37);
            }
        }
        
        internal static string Property_Samples {
            get {
                return ResourceManager.GetString("Property_Samples", b3msg0Ac37);
            }
        }
        
        internal static string Property_SampleSize {
            get {
                return ResourceManager.GetString("Property_SampleSize", b3msg0Ac37);
            }
        }
        
        internal static string Property_SandChange {
            get {
                return ResourceManager.GetString("Property_SandChange", b3msg0Ac37);
            }
        }
        
        internal static string Property_SandHeightStart {
            get {
                return ResourceManager.GetString("Property_SandHeightStart", b3msg0Ac37);
            }
        }
        
        internal static string Property_SatelliteMapAddress {
            get {
                return ResourceManager.GetString("Property_SatelliteMapAddress", b3msg0Ac37);
            }
        }
        
        internal static string Property_Saturation {
            get {
                return ResourceManager.GetString("Property_Saturation", b3msg0Ac37);
            }
        }
        
        internal static string Property_Save {
            get {
                return ResourceManager.GetString("Property_Save", b3msg0Ac37);
            }
        }
        
        internal static string Property_SaveAs {
            get {
                return ResourceManager.GetString("Property_SaveAs", b3msg0Ac37);
            }
        }
        
        internal static string Property_Scale {
            get {
                return ResourceManager.GetString("Property_Scale", b3msg0Ac37);
            }
        }
        
        internal static string Property_Scaling {
            get {
                return ResourceManager.GetString("Property_Scaling", b3msg0Ac37);
            }
        }
        
        internal static string Property_Screenshot {
            get {
                return ResourceManager.GetString("Property_Screenshot", b3msg0Ac37);
            }
        }
        
        internal static string Property_Screenshots {
            get {
                return ResourceManager.GetString("Property_Screenshots", b3msg0Ac37);
            }
        }
        
        internal static string Property_SeamlessOperationX {
            get {
                return ResourceManager.GetString("Property_SeamlessOperationX", b3msg0Ac37);
            }
        }
        
        internal static string Property_SeamlessOperationZ {
            get {
                return ResourceManager.GetString("Property_SeamlessOperationZ", b3msg0Ac37);
            }
        }
        
        internal static string Property_SeamlessX {
            get {
                return ResourceManager.GetString("Property_SeamlessX", b3msg0Ac37);
            }
        }
        
        internal static string Property_SeamlessXBlendSize {
            get {
                return ResourceManager.GetString("Property_SeamlessXBlendSize", b3msg0Ac37);
            }
        }
        
        internal static string Property_SeamlessZ {
            get {
                return ResourceManager.GetString("Property_SeamlessZ", b3msg0Ac37);
            }
        }
        
        internal static string Property_SeamlessZBlendSize {
            get {
                return ResourceManager.GetString("Property_SeamlessZBlendSize", b3msg0Ac37);
            }
        }
        
        internal static string Property_Sediment {
            get {
                return ResourceManager.GetString("Property_Sediment", b3msg0Ac37);
            }
        }
        
        internal static string Property_SedimentAmount {
            get {
                return ResourceManager.GetString("Property_SedimentAmount", b3msg0Ac37);
            }
        }
        
        internal static string Property_SedimentDeposit {
            get {
                return ResourceManager.GetString("Property_SedimentDeposit", b3msg0Ac37);
            }
        }
        
        internal static string Property_SedimentFill {
            get {
                return ResourceManager.GetString("Property_SedimentFill", b3msg0Ac37);
            }
        }
        
        internal static string Property_SedimentLengthFactor {
            get {
                return ResourceManager.GetString("Property_SedimentLengthFactor", b3msg0Ac37);
            }
        }
        
        internal static string Property_SedimentLoss {
            get {
                return ResourceManager.GetString("Property_SedimentLoss", b3msg0Ac37);
            }
        }
        
        internal static string Property_SedimentThickness {
            get {
                return ResourceManager.GetString("Property_SedimentThickness", b3msg0Ac37);
            }
        }
        
        internal static string Property_Seed {
            get {
                return ResourceManager.GetString("Property_Seed", b3msg0Ac37);
            }
        }
        
        internal static string Property_Segment {
            get {
                return ResourceManager.GetString("Property_Segment", b3msg0Ac37);
            }
        }
        
        internal static string Property_Shading {
            get {
                return ResourceManager.GetString("Property_Shading", b3msg0Ac37);
            }
        }
        
        internal static string Property_ShadowAngle {
            get {
                return ResourceManager.GetString("Property_ShadowAngle", b3msg0Ac37);
            }
        }
        
        internal static string Property_ShadowSoftness {
            get {
                return ResourceManager.GetString("Property_ShadowSoftness", b3msg0Ac37);
            }
        }
        
        internal static string Property_Sharpness {
            get {
                return ResourceManager.GetString("Property_Sharpness", b3msg0Ac37);
            }
        }
        
        internal static string Property_SharpnessStrength {
            get {
                return ResourceManager.GetString("Property_SharpnessStrength", b3msg0Ac37);
            }
        }
        
        internal static string Property_ShowBiomes {
            get {
                return ResourceManager.GetString("Property_ShowBiomes", b3msg0Ac37);
            }
        }
        
        internal static string Property_ShowHeatmap {
            get {
                return ResourceManager.GetString("Property_ShowHeatmap", b3msg0Ac37);
            }
        }
        
        internal static string Property_ShowTopo {
            get {
                return ResourceManager.GetString("Property_ShowTopo", b3msg0Ac37);
            }
        }
        
        internal static string Property_Shrink {
            get {
                return ResourceManager.GetString("Property_Shrink", b3msg0Ac37);
            }
        }
        
        internal static string Property_Sign {
            get {
                return ResourceManager.GetString("Property_Sign", b3msg0Ac37);
            }
        }
        
        internal static string Property_SingleChannel {
            get {
                return ResourceManager.GetString("Property_SingleChannel", b3msg0Ac37);
            }
        }
        
        internal static string Property_SingleCrater {
            get {
                return ResourceManager.GetString("Property_SingleCrater", b3msg0Ac37);
            }
        }
        
        internal static string Property_Size {
            get {
                return ResourceManager.GetString("Property_Size", b3msg0Ac37);
            }
        }
        
        internal static string Property_SizeRange {
            get {
                return ResourceManager.GetString("Property_SizeRange", b3msg0Ac37);
            }
        }
        
        internal static string Property_SkyStrength {
            get {
                return ResourceManager.GetString("Property_SkyStrength", b3msg0Ac37);
            }
        }
        
        internal static string Property_SlopeAngle {
            get {
                return ResourceManager.GetString("Property_SlopeAngle", b3msg0Ac37);
            }
        }
        
        internal static string Property_SlopeMax {
            get {
                return ResourceManager.GetString("Property_SlopeMax", b3msg0Ac37);
            }
        }
        
        internal static string Property_SlopeMin {
            get {
                return ResourceManager.GetString("Property_SlopeMin", b3msg0Ac37);
            }
        }
        
        internal static string Property_SlopeRange {
            get {
                return ResourceManager.GetString("Property_SlopeRange", b3msg0Ac37);
            }
        }
        
        internal static string Property_SlopeStartMax {
            get {
                return ResourceManager.GetString("Property_SlopeStartMax", b3msg0Ac37);
            }
        }
        
        internal static string Property_SlopeStartMin {
            get {
                return ResourceManager.GetString("Property_SlopeStartMin", b3msg0Ac37);
            }
        }
        
        internal static string Property_SmallDistortion {
            get {
                return ResourceManager.GetString("Property_SmallDistortion", b3msg0Ac37);
            }
        }
        
        internal static string Property_SmallNoiseScale {
            get {
                return ResourceManager.GetString("Property_SmallNoiseScale", b3msg0Ac37);
            }
        }
        
        internal static string Property_SmallStrength {
            get {
                return ResourceManager.GetString("Property_SmallStrength", b3msg0Ac37);
            }
        }
        
        internal static string Property_Smooth {
            get {
                return ResourceManager.GetString("Property_Smooth", b3msg0Ac37);
            }
        }
        
        internal static string Property_Smoothness {
            get {
                return ResourceManager.GetString("Property_Smoothness", b3msg0Ac37);
            }
        }
        
        internal static string Property_Smoothsteps {
            get {
                return ResourceManager.GetString("Property_Smoothsteps", b3msg0Ac37);
            }
        }
        
        internal static string Property_SmoothstepStrength {
            get {
                return ResourceManager.GetString("Property_SmoothstepStrength", b3msg0Ac37);
            }
        }
    }
}
