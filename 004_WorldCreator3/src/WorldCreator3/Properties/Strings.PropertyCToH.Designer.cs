namespace WorldCreator3.Properties {
    internal partial class Strings {
        
        internal static string Property_CracksCenterMode {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-112658203 ^ -112706875), resourceCulture);
            }
        }
        
        internal static string Property_CracksCenterShift {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(502441114 ^ 502425292), resourceCulture);
            }
        }
        
        internal static string Property_CracksDepth {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-565756401 ^ -565707647), resourceCulture);
            }
        }
        
        internal static string Property_CracksRandomHeight {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1258713638 ^ 1258729628), resourceCulture);
            }
        }
        
        internal static string Property_CracksScale {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(41666353 + 462381357) ^ 504097450), resourceCulture);
            }
        }
        
        internal static string Property_CracksSmoothness {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-947608623 >> 1 ^ -473787704), resourceCulture);
            }
        }
        
        internal static string Property_CracksWidth {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-133992832 + -1551602149) ^ -1685643315), resourceCulture);
            }
        }
        
        internal static string Property_Crater {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-565756401 ^ -565707379), resourceCulture);
            }
        }
        
        internal static string Property_CraterDepth {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1401546602 ^ -1401496782), resourceCulture);
            }
        }
        
        internal static string Property_CraterFalloff {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-541438286 >> 1 ^ -270670711), resourceCulture);
            }
        }
        
        internal static string Property_CraterProbability {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(836930872 ^ 836913464), resourceCulture);
            }
        }
        
        internal static string Property_CraterRadius {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-596020320 ^ -596002920), resourceCulture);
            }
        }
        
        internal static string Property_CraterScale {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-1142183339 ^ 1142198732), resourceCulture);
            }
        }
        
        internal static string Property_Curve {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2131463745 ^ 2131446483), resourceCulture);
            }
        }
        
        internal static string Property_Dampening {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1447801153 - 519220264) ^ -1967036891), resourceCulture);
            }
        }
        
        internal static string Property_Delta {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1215519668 - -918450834) ^ -297020924), resourceCulture);
            }
        }
        
        internal static string Property_Density {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(871583463 + 1109265106) ^ 1980865859), resourceCulture);
            }
        }
        
        internal static string Property_DepositionMultiplier {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(102642058)) ^ -102691992), resourceCulture);
            }
        }
        
        internal static string Property_Depth {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1943450824 << 2 ^ -816179588), resourceCulture);
            }
        }
        
        internal static string Property_Deviation {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(1682236344)) ^ -1682187980), resourceCulture);
            }
        }
        
        internal static string Property_Direction {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(969317105 ^ 969301845), resourceCulture);
            }
        }
        
        internal static string Property_DirectionFactor {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(1971105903 + -934513950) ^ 1036641949), resourceCulture);
            }
        }
        
        internal static string Property_Displacement {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2036318166 ^ -2036300246), resourceCulture);
            }
        }
        
        internal static string Property_DisplacementEnabled {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-565756401 ^ -565708767), resourceCulture);
            }
        }
        
        internal static string Property_DisplacementQuality {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-250232721 ^ -250280443), resourceCulture);
            }
        }
        
        internal static string Property_DisplacementTexture {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(340186202 ^ 340136700), resourceCulture);
            }
        }
        
        internal static string Property_DistanceScale {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1069334587 ^ -1069287129), resourceCulture);
            }
        }
        
        internal static string Property_Distortion {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(340014509 >> 3 ^ 42484135), resourceCulture);
            }
        }
        
        internal static string Property_DistortionOctaves {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1401546602 ^ -1401495638), resourceCulture);
            }
        }
        
        internal static string Property_DistortionScale {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-133992832 + -1551602149) ^ -1685644305), resourceCulture);
            }
        }
        
        internal static string Property_Distribution {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1304992816 << 6 ^ 1915210664), resourceCulture);
            }
        }
        
        internal static string Property_DistributionType {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(733760940 ^ 733776506), resourceCulture);
            }
        }
        
        internal static string Property_Dof {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1068750328 ^ 1068703220), resourceCulture);
            }
        }
        
        internal static string Property_EdgeHeight {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(719166228 ^ 719147836), resourceCulture);
            }
        }
        
        internal static string Property_EdgeSmoothness {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-196457384 ^ -196443126), resourceCulture);
            }
        }
        
        internal static string Property_EdgeStrength {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2117726124 ^ 2117674792), resourceCulture);
            }
        }
        
        internal static string Property_EditMode {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2091515158 ^ -2091464104), resourceCulture);
            }
        }
        
        internal static string Property_Editor {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1473602967 ^ 1473621327), resourceCulture);
            }
        }
        
        internal static string Property_ElevationEncoding {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-492361808 ^ -492310710), resourceCulture);
            }
        }
        
        internal static string Property_ElevationMapAddress {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-1039086112 ^ 1039137581), resourceCulture);
            }
        }
        
        internal static string Property_Enabled {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(340014509 >> 3 ^ 42487771), resourceCulture);
            }
        }
        
        internal static string Property_Erosion {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1215519668 - -918450834) ^ -297017524), resourceCulture);
            }
        }
        
        internal static string Property_ErosionAngle {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1893496533)) ^ 1893515107), resourceCulture);
            }
        }
        
        internal static string Property_ErosionLengthFactor {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(232988985 ^ 233040093), resourceCulture);
            }
        }
        
        internal static string Property_ErosionMap {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1215519668 - -918450834) ^ -297018114), resourceCulture);
            }
        }
        
        internal static string Property_ErosionMultiplier {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2048674437 ^ 2048688335), resourceCulture);
            }
        }
        
        internal static string Property_ErosionSteps {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-576557189 ^ -576543239), resourceCulture);
            }
        }
        
        internal static string Property_ErosionStrength {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1637078967 ^ 1637031175), resourceCulture);
            }
        }
        
        internal static string Property_Evaporation {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(412488381 ^ 412538969), resourceCulture);
            }
        }
        
        internal static string Property_Export {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-596020320 ^ -596002640), resourceCulture);
            }
        }
        
        internal static string Property_Export_Raw_BitDepth {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2048674437 ^ 2048688567), resourceCulture);
            }
        }
        
        internal static string Property_ExportArea {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-250232721 ^ -250279167), resourceCulture);
            }
        }
        
        internal static string Property_Exposure {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~1515830501 ^ -1515812734), resourceCulture);
            }
        }
        
        internal static string Property_Falloff {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(742288241 ^ 742301903), resourceCulture);
            }
        }
        
        internal static string Property_FalloffMode {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-956671670 ^ 956656983), resourceCulture);
            }
        }
        
        internal static string Property_FastRender {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(155212181 >> 4 ^ 9750935), resourceCulture);
            }
        }
        
        internal static string Property_FieldBackground {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1068750328 ^ 1068702144), resourceCulture);
            }
        }
        
        internal static string Property_FieldOfView {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-665261343 ^ -665311603), resourceCulture);
            }
        }
        
        internal static string Property_Filter {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(463806674 + -1740422763) ^ -1276596481), resourceCulture);
            }
        }
        
        internal static string Property_FilterLivePreview {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1069334587 ^ -1069288577), resourceCulture);
            }
        }
        
        internal static string Property_FineDetail {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(155212181 >> 4 ^ 9750891), resourceCulture);
            }
        }
        
        internal static string Property_FineStrength {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2131463745 ^ 2131444573), resourceCulture);
            }
        }
        
        internal static string Property_FlattenAnchor {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~45994004 ^ -45948255), resourceCulture);
            }
        }
        
        internal static string Property_FlattenStrength {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1227004966)) ^ 1226985820), resourceCulture);
            }
        }
        
        internal static string Property_FlipNormalX {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1562310250 ^ -1562262472), resourceCulture);
            }
        }
        
        internal static string Property_FlipNormalY {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2040406268 ^ -2040458530), resourceCulture);
            }
        }
        
        internal static string Property_FlipNormalZ {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-565756401 ^ -565710839), resourceCulture);
            }
        }
        
        internal static string Property_FlipX {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1929182359 ^ 1929130661), resourceCulture);
            }
        }
        
        internal static string Property_FlipY {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(941700190 ^ 941750796), resourceCulture);
            }
        }
        
        internal static string Property_FlowCutoff {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(964368101 ^ 964417687), resourceCulture);
            }
        }
        
        internal static string Property_FlowRotation {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1258713638 ^ 1258732730), resourceCulture);
            }
        }
        
        internal static string Property_FlowSmoothness {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(719166228 ^ 719148510), resourceCulture);
            }
        }
        
        internal static string Property_FocalDistance {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(836930872 ^ 836912068), resourceCulture);
            }
        }
        
        internal static string Property_Focus {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-593454268)) ^ 593472400), resourceCulture);
            }
        }
        
        internal static string Property_Forest {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2091515158 ^ -2091463258), resourceCulture);
            }
        }
        
        internal static string Property_ForestHeight {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-947608623 >> 1 ^ -473784698), resourceCulture);
            }
        }
        
        internal static string Property_ForestRange {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1273956233 ^ 1274005525), resourceCulture);
            }
        }
        
        internal static string Property_Format {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-626251238 ^ 626203181), resourceCulture);
            }
        }
        
        internal static string Property_FractalType {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(600149609 ^ -2143275378 ^ -1551534323), resourceCulture);
            }
        }
        
        internal static string Property_Frequency {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-665261343 ^ -665306377), resourceCulture);
            }
        }
        
        internal static string Property_Friction {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(719166228 ^ 719145770), resourceCulture);
            }
        }
        
        internal static string Property_Gain {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-883251689 + 1291796640) ^ 408499923), resourceCulture);
            }
        }
        
        internal static string Property_General {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(41666353 + 462381357) ^ 504101084), resourceCulture);
            }
        }
        
        internal static string Property_GeneralStrength {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1393433717 + 1876080256) ^ 482626221), resourceCulture);
            }
        }
        
        internal static string Property_GenerateFilters {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~45994004 ^ -45940943), resourceCulture);
            }
        }
        
        internal static string Property_GenerateMaterials {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-989613597 ^ -989634323), resourceCulture);
            }
        }
        
        internal static string Property_Generator {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-565756401 ^ -565711031), resourceCulture);
            }
        }
        
        internal static string Property_GeneratorTimePerFrame {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1403434750 ^ -1403414420), resourceCulture);
            }
        }
        
        internal static string Property_Global {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2036318166 ^ -2036297340), resourceCulture);
            }
        }
        
        internal static string Property_Gloss {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1401546602 ^ -1401501370), resourceCulture);
            }
        }
        
        internal static string Property_GpuInfo {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-892611700)) ^ 892665220), resourceCulture);
            }
        }
        
        internal static string Property_Gradient {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2091515158 ^ -2091462402), resourceCulture);
            }
        }
        
        internal static string Property_GradientInfo {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(41666353 + 462381357) ^ 504101476), resourceCulture);
            }
        }
        
        internal static string Property_GrainScale {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(728374804 ^ 2098737669 ^ 1450376825), resourceCulture);
            }
        }
        
        internal static string Property_GridColor {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(120757544 ^ 120737722), resourceCulture);
            }
        }
        
        internal static string Property_GridRotation {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(836930872 ^ 836919170), resourceCulture);
            }
        }
        
        internal static string Property_GridScale {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-883251689 + 1291796640) ^ 408499295), resourceCulture);
            }
        }
        
        internal static string Property_GridSize {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2131463745 ^ 2131451217), resourceCulture);
            }
        }
        
        internal static string Property_GroundPlate {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-795109396 ^ 2040995865 ^ -1455659837), resourceCulture);
            }
        }
        
        internal static string Property_GroundPlateColor {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-947608623 >> 1 ^ -473791862), resourceCulture);
            }
        }
        
        internal static string Property_GroundPlateOffset {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1943450824 << 2 ^ -816185160), resourceCulture);
            }
        }
        
        internal static string Property_HeatmapBackground {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2091515158 ^ -2091462342), resourceCulture);
            }
        }
        
        internal static string Property_HeatmapFill {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1629838263 - -937959197) ^ -691923090), resourceCulture);
            }
        }
        
        internal static string Property_Height {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1407510532 ^ -1407466552), resourceCulture);
            }
        }
        
        internal static string Property_HeightBlending {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1401546602 ^ -1401500480), resourceCulture);
            }
        }
        
        internal static string Property_HeightBlendingDetails {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-249357651 + -1818279555) ^ -2067625822), resourceCulture);
            }
        }
        
        internal static string Property_HeightBlendingDetailScale {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1756066706 ^ 1756079962), resourceCulture);
            }
        }
        
        internal static string Property_HeightBlendingSmoothness {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(41666353 + 462381357) ^ 504102222), resourceCulture);
            }
        }
        
        internal static string Property_HeightFromCenter {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-917006296 ^ -917025410), resourceCulture);
            }
        }
        
        internal static string Property_Heightmap {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1756066706 ^ 1756079646), resourceCulture);
            }
        }
        
        internal static string Property_HeightOffset {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(621617341 ^ 621671689), resourceCulture);
            }
        }
    }
}
