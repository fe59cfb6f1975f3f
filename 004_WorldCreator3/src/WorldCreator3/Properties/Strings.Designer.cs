namespace WorldCreator3.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    internal partial class Strings {

        private static global::System.Resources.ResourceManager resourceManager;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceManager == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WorldCreator3.Properties.Strings", typeof(Strings).Assembly);
                    resourceManager = temp;
                }
                return resourceManager;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string Abbreviation_East {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-892611700)) ^ 892617380), resourceCulture);
            }
        }

        internal static string Abbreviation_Height {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1393433717 + 1876080256) ^ 482669821), resourceCulture);
            }
        }

        internal static string Abbreviation_North {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1583754670 ^ -1583760014), resourceCulture);
            }
        }

        internal static string Abbreviation_Width {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(1682236344)) ^ -1682214144), resourceCulture);
            }
        }

        internal static string Abbreviation_X_Coordinate {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-232037311 ^ -232060111), resourceCulture);
            }
        }

        internal static string Abbreviation_Y_Coordinate {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1754985621 ^ 1754962739), resourceCulture);
            }
        }

        internal static string Action_Cancel {
            get {
                return ResourceManager.GetString("Action_Cancel", resourceCulture);
            }
        }

        internal static string Action_Rename {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2117726124 ^ 2117697648), resourceCulture);
            }
        }

        internal static string Action_Save {
            get {
                return ResourceManager.GetString("Action_Save", resourceCulture);
            }
        }

        internal static string BaseShapeEditor {
            get {
                return ResourceManager.GetString("BaseShapeEditor", resourceCulture);
            }
        }

        internal static string Button_Add {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2040406268 ^ -2040418050), resourceCulture);
            }
        }

        internal static string Button_AddFolder {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-947608623 >> 1 ^ -473816582), resourceCulture);
            }
        }

        internal static string Button_Biomes_AddBiome {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2044783777 >> 4 ^ 127827708), resourceCulture);
            }
        }

        internal static string Button_CustomBaseShape_ApplyMap {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1893496533)) ^ 1893467827), resourceCulture);
            }
        }

        internal static string Button_CustomBaseShape_CloseMap {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2134229059 >> 1 ^ 1067094153), resourceCulture);
            }
        }

        internal static string Button_CustomBaseShape_Flatten {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(1682236344)) ^ -1682215774), resourceCulture);
            }
        }

        internal static string Button_CustomBaseShape_OpenMap {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(1682236344)) ^ -1682215582), resourceCulture);
            }
        }

        internal static string Button_CustomBaseShape_RotateNeg90 {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(969317105 ^ 969337755), resourceCulture);
            }
        }

        internal static string Button_CustomBaseShape_RotatePos90 {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1637078967 ^ 1637066245), resourceCulture);
            }
        }

        internal static string Button_DistributionRules_Add {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1304992816 << 6 ^ 1915190778), resourceCulture);
            }
        }

        internal static string Button_EditPresets {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(969317105 ^ 969337031), resourceCulture);
            }
        }

        internal static string Button_Export_ExportAll {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(920631619 ^ 920636189), resourceCulture);
            }
        }

        internal static string Button_Export_ExportSelected {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-1142183339 ^ 1142171450), resourceCulture);
            }
        }

        internal static string Button_ExportDistributionMap {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1393433717 + 1876080256) ^ 482666695), resourceCulture);
            }
        }

        internal static string Button_Filters_AddFilter {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(502441114 ^ 502454162), resourceCulture);
            }
        }

        internal static string Button_ImportPresets {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-492361808 ^ -492350324), resourceCulture);
            }
        }

        internal static string Button_Materials_Add {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-934354036 ^ -934375196), resourceCulture);
            }
        }

        internal static string Button_SavePreset {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-834672029 ^ -834692617), resourceCulture);
            }
        }

        internal static string Button_SelectPreset {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(733760940 ^ 733756950), resourceCulture);
            }
        }

        internal static string Description_WorldCreator3Project {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-387853101 << 3 ^ 1192154492), resourceCulture);
            }
        }

        internal static string Dialog_Cancel {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(964368101 ^ 964387533), resourceCulture);
            }
        }

        internal static string Dialog_No {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-492361808 ^ -492350474), resourceCulture);
            }
        }

        internal static string Dialog_Ok {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(102642058)) ^ -102647254), resourceCulture);
            }
        }

        internal static string Dialog_OpenFile {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-576557189 ^ -576578807), resourceCulture);
            }
        }

        internal static string Dialog_OverwriteProject {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-565756401 ^ -565753189), resourceCulture);
            }
        }

        internal static string Dialog_SaveFile {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-795109396 ^ 2040995865 ^ -1455635661), resourceCulture);
            }
        }

        internal static string Dialog_SelectFolder {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1943450824 << 2 ^ -816142392), resourceCulture);
            }
        }

        internal static string Dialog_Yes {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(340186202 ^ 340173128), resourceCulture);
            }
        }

        internal static string Distribution_Angle {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(600149609 ^ -2143275378 ^ -1551512115), resourceCulture);
            }
        }

        internal static string Distribution_Angle3D {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1403434750 ^ -1403438000), resourceCulture);
            }
        }

        internal static string Distribution_Biome {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-232037311 ^ -232058561), resourceCulture);
            }
        }

        internal static string Distribution_Cavity {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1227004966)) ^ 1227024768), resourceCulture);
            }
        }

        internal static string Distribution_Curvature {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1583754670 ^ -1583765630), resourceCulture);
            }
        }

        internal static string Distribution_Dots {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-834672029 ^ -834691997), resourceCulture);
            }
        }

        internal static string Distribution_Fill {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-232037311 ^ -232058265), resourceCulture);
            }
        }

        internal static string Distribution_Flow {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1227004966)) ^ 1227025002), resourceCulture);
            }
        }

        internal static string Distribution_Height {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1411737900 ^ -1411719002), resourceCulture);
            }
        }

        internal static string Distribution_Mask {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1912673964 ^ -1912692792), resourceCulture);
            }
        }

        internal static string Distribution_PerlinNoise {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(340014509 >> 3 ^ 42528887), resourceCulture);
            }
        }

        internal static string Distribution_Roughness {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1700363796 >> 1 ^ 850184700), resourceCulture);
            }
        }

        internal static string Distribution_Roughness2 {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2048674437 ^ 2048671139), resourceCulture);
            }
        }

        internal static string Distribution_SatelliteImage {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(155212181 >> 4 ^ 9728705), resourceCulture);
            }
        }

        internal static string Distribution_Slope {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-133992832 + -1551602149) ^ -1685607671), resourceCulture);
            }
        }

        internal static string Distribution_Splatting {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2044783777 >> 4 ^ 127826288), resourceCulture);
            }
        }

        internal static string Distribution_SunDirection {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-933159898 ^ -933139508), resourceCulture);
            }
        }

        internal static string Distribution_Value {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(805433504 << 4 ^ 2060832), resourceCulture);
            }
        }

        internal static string Distribution_WorleyNoise {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(353905161 << 2 ^ 1415630956), resourceCulture);
            }
        }

        internal static string DistributionEffect_AngleBlur {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-28956166 ^ -28946042), resourceCulture);
            }
        }

        internal static string DistributionEffect_Blur {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1034271107 ^ 1034273083), resourceCulture);
            }
        }

        internal static string DistributionEffect_Clamp {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-883251689 + 1291796640) ^ 408526429), resourceCulture);
            }
        }

        internal static string DistributionEffect_Contrast {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(600149609 ^ -2143275378 ^ -1551515143), resourceCulture);
            }
        }

        internal static string DistributionEffect_Curve {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-983653297 ^ -983638761), resourceCulture);
            }
        }

        internal static string DistributionEffect_Denoise {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-1039086112 ^ 1039092627), resourceCulture);
            }
        }

        internal static string DistributionEffect_DirectionalBlur {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(502441114 ^ 502455646), resourceCulture);
            }
        }

        internal static string DistributionEffect_Distance {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-545438425 ^ -545439957), resourceCulture);
            }
        }

        internal static string DistributionEffect_Distortion {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(506624799)) ^ -506593625), resourceCulture);
            }
        }

        internal static string DistributionEffect_Edge {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-904732437 ^ -904750481), resourceCulture);
            }
        }

        internal static string DistributionEffect_Flow {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1481370562 ^ -1481347448), resourceCulture);
            }
        }

        internal static string DistributionEffect_Invert {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-933159898 ^ -933140786), resourceCulture);
            }
        }

        internal static string DistributionEffect_NoiseOffset {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2036318166 ^ -2036319436), resourceCulture);
            }
        }

        internal static string DistributionEffect_Operation {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1479641767 ^ 1479668217), resourceCulture);
            }
        }

        internal static string DistributionEffect_Power {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2048674437 ^ 2048667935), resourceCulture);
            }
        }

        internal static string DistributionEffect_Remap {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1393433717 + 1876080256) ^ 482664901), resourceCulture);
            }
        }

        internal static string DistributionEffect_SimpleFlow {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1562310250 ^ -1562282604), resourceCulture);
            }
        }

        internal static string DistributionEffect_SmallFlow {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-492361808 ^ -492348432), resourceCulture);
            }
        }

        internal static string DistributionEffect_Smoothstep {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-588911136 >> 3 ^ -73612864), resourceCulture);
            }
        }

        internal static string DistributionEffect_Splatting {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2117726124 ^ 2117702422), resourceCulture);
            }
        }

        internal static string DistributionEffect_Voronoi {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(1682236344)) ^ -1682218818), resourceCulture);
            }
        }

        internal static string Enum_BaseShapeOperation_Add {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1034271107 ^ 1034273965), resourceCulture);
            }
        }

        internal static string Enum_BaseShapeOperation_Max {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-541438286 >> 1 ^ -270706127), resourceCulture);
            }
        }

        internal static string Enum_BaseShapeOperation_Min {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(836930872 ^ 836956314), resourceCulture);
            }
        }

        internal static string Enum_BaseShapeOperation_None {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(245044951 ^ 245066507), resourceCulture);
            }
        }

        internal static string Enum_BaseShapeOperation_Overwrite {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2044783777 >> 4 ^ 127824082), resourceCulture);
            }
        }

        internal static string Enum_BlendOperation_Add {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-492361808 ^ -492348946), resourceCulture);
            }
        }

        internal static string Enum_BlendOperation_Max {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-460580772 ^ -460560692), resourceCulture);
            }
        }

        internal static string Enum_BlendOperation_Min {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1269747965 ^ -1269739071), resourceCulture);
            }
        }

        internal static string Enum_BlendOperation_Set {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1640132639)) ^ 1640107755), resourceCulture);
            }
        }

        internal static string Enum_BlendOperation_Subtract {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-487758067)) ^ 487778261), resourceCulture);
            }
        }

        internal static string Enum_CavityType_Concave {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(1725941536 + -1173984771) ^ 551964287), resourceCulture);
            }
        }

        internal static string Enum_CavityType_Convex {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(805433504 << 4 ^ 2061716), resourceCulture);
            }
        }

        internal static string Enum_CellularDistanceMode_Euclidean {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(969317105 ^ 969336117), resourceCulture);
            }
        }

        internal static string Enum_CellularDistanceMode_EuclideanSQ {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-483190327 + -866789812) ^ -1350012901), resourceCulture);
            }
        }

        internal static string Enum_CellularDistanceMode_Hybrid {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-917006296 ^ -917038988), resourceCulture);
            }
        }

        internal static string Enum_CellularDistanceMode_Manhattan {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(692467334 ^ 692500006), resourceCulture);
            }
        }

        internal static string Enum_CellularOutput_Cell {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1304992816 << 6 ^ 1915194602), resourceCulture);
            }
        }

        internal static string Enum_CellularOutput_Distance {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-545438425 ^ -545405895), resourceCulture);
            }
        }

        internal static string Enum_CellularOutput_DistanceAdd {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-487758067)) ^ 487725481), resourceCulture);
            }
        }

        internal static string Enum_CellularOutput_DistanceDiv {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-487758067)) ^ 487725423), resourceCulture);
            }
        }

        internal static string Enum_CellularOutput_DistanceF2 {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2034076151 ^ 2034042921), resourceCulture);
            }
        }

        internal static string Enum_CellularOutput_DistanceMult {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(240901326)) ^ -240869076), resourceCulture);
            }
        }

        internal static string Enum_CellularOutput_DistanceSmooth {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1640132639)) ^ 1640166013), resourceCulture);
            }
        }

        internal static string Enum_CellularOutput_DistanceSub {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(197116309 ^ 197083967), resourceCulture);
            }
        }

        internal static string Enum_CellularOutput_DistanceToEdge {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(120757544 ^ 120725444), resourceCulture);
            }
        }

        internal static string Enum_CenterMode_LinearCenter {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-460580772 ^ -460547224), resourceCulture);
            }
        }

        internal static string Enum_CenterMode_MixedCenter {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1912673964 ^ -1912706524), resourceCulture);
            }
        }

        internal static string Enum_CenterMode_PointCenter {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1447801153 - 519220264) ^ -1967054531), resourceCulture);
            }
        }

        internal static string Enum_Compression_Default {
            get {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1147720298 >> 5 ^ 35898743), resourceCulture);
            }
        }
    }
}
