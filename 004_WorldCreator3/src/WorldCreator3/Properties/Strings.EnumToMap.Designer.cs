namespace WorldCreator3.Properties {
    
    
    internal partial class Strings {
		
		internal static string Enum_TiffDeflateCompressionLevel_NoCompression {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-892611700)) ^ 892647336), resourceCulture);
			}
		}
		internal static string Enum_TiffDeflateCompressionLevel_Optimal {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(733760940 ^ 733794704), resourceCulture);
			}
		}
		internal static string Enum_TiffExportFormat_Float32 {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1383489441 - 1552337414) ^ 1359104713), resourceCulture);
			}
		}
		internal static string Enum_TiffExportFormat_Int16 {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1227004966)) ^ 1226965224), resourceCulture);
			}
		}
		internal static string Enum_TiffExportFormat_Int8 {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-545438425 ^ -545400785), resourceCulture);
			}
		}
		internal static string Enum_TiffOrientation_BottomLeft {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-460580772 ^ -460552932), resourceCulture);
			}
		}
		internal static string Enum_TiffOrientation_BottomRight {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-904732437 ^ -904757911), resourceCulture);
			}
		}
		internal static string Enum_TiffOrientation_LeftBottom {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-482237011 + -408840903) ^ -891050208), resourceCulture);
			}
		}
		internal static string Enum_TiffOrientation_LeftTop {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1068750328 ^ 1068714992), resourceCulture);
			}
		}
		internal static string Enum_TiffOrientation_RightBottom {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-665261343 ^ -665291611), resourceCulture);
			}
		}
		internal static string Enum_TiffOrientation_RightTop {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-588911136 >> 3 ^ -73653452), resourceCulture);
			}
		}
		internal static string Enum_TiffOrientation_TopLeft {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-298745070 - 203621468) ^ -502341520), resourceCulture);
			}
		}
		internal static string Enum_TiffOrientation_TopRight {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(340014509 >> 3 ^ 42473911), resourceCulture);
			}
		}
		internal static string Enum_TileEncoding_RgbMapTiler {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(2048674437 ^ 2048710085), resourceCulture);
			}
		}
		internal static string Enum_TileEncoding_Terrarium {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1447801153 - 519220264) ^ -1967047191), resourceCulture);
			}
		}
		internal static string Enum_VoronoiFalloffMode_Linear {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(836930872 ^ 836899456), resourceCulture);
			}
		}
		internal static string Enum_VoronoiFalloffMode_Sharp {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1819181894)) ^ 1819155646), resourceCulture);
			}
		}
		internal static string Enum_VoronoiFalloffMode_Smooth {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1034271107 ^ 1034230197), resourceCulture);
			}
		}
		internal static string Enum_VoronoiFalloffMode_Sphere {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-565756401 ^ -565731719), resourceCulture);
			}
		}
		internal static string Enum_VoronoiMode_Add {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(~45994004 ^ -45969571), resourceCulture);
			}
		}
		internal static string Enum_VoronoiMode_Center {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-626251238 ^ 626226439), resourceCulture);
			}
		}
		internal static string Enum_VoronoiMode_Subtract {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1068750328 ^ 1068725484), resourceCulture);
			}
		}
		internal static string Error_OpenFileWriting {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1629838263 - -937959197) ^ -691903956), resourceCulture);
			}
		}
		internal static string Exception_LoadFailed {
			get {
				return ResourceManager.GetString("Exception_LoadFailed", resourceCulture);
			}
		}
		internal static string Exception_SaveFailed {
			get {
				return ResourceManager.GetString("Exception_SaveFailed", resourceCulture);
			}
		}
		internal static string Export_Presets_EnterName {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(836930872 ^ 836906048), resourceCulture);
			}
		}
		internal static string Export_Presets_OverwriteExisting {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1756066706 ^ 1756090942), resourceCulture);
			}
		}
		internal static string Export_Raw_BitDepth {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-482237011 + -408840903) ^ -891053290), resourceCulture);
			}
		}
		internal static string Export_Raw_Normalize {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-232037311 ^ -232012197), resourceCulture);
			}
		}
		internal static string File_WorldCreatorBiome {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-626251238 ^ 626227107), resourceCulture);
			}
		}
		internal static string File_WorldCreatorProject {
			get {
				return ResourceManager.GetString("File_WorldCreatorProject", resourceCulture);
			}
		}
		internal static string Filter_AddSet {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1893496533)) ^ 1893520547), resourceCulture);
			}
		}
		internal static string Filter_AngleBlur {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1383489441 - 1552337414) ^ 1359115469), resourceCulture);
			}
		}
		internal static string Filter_AngleBreak {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1479641767 ^ 1479616543), resourceCulture);
			}
		}
		internal static string Filter_Balloon {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-298745070 - 203621468) ^ -502342552), resourceCulture);
			}
		}
		internal static string Filter_BorderBlend {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(941700190 ^ 941725344), resourceCulture);
			}
		}
		internal static string Filter_Break {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(245594403 << 3 ^ 1964730942), resourceCulture);
			}
		}
		internal static string Filter_Canyon {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(102642058)) ^ -102666956), resourceCulture);
			}
		}
		internal static string Filter_Crater {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1407510532 ^ -1407470436), resourceCulture);
			}
		}
		internal static string Filter_CrateredCliffs {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1583754670 ^ -1583779540), resourceCulture);
			}
		}
		internal static string Filter_Curve {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1583754670 ^ -1583779330), resourceCulture);
			}
		}
		internal static string Filter_Cutoff {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-934354036 ^ -934395836), resourceCulture);
			}
		}
		internal static string Filter_Deflate {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(340014509 >> 3 ^ 42476883), resourceCulture);
			}
		}
		internal static string Filter_Denoise {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-249357651 + -1818279555) ^ -2067597268), resourceCulture);
			}
		}
		internal static string Filter_Distortion {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1479641767 ^ 1479618177), resourceCulture);
			}
		}
		internal static string Filter_ErosionFine {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(2131463745 ^ 2131438093), resourceCulture);
			}
		}
		internal static string Filter_ErosionFlow {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-588911136 >> 3 ^ -73655864), resourceCulture);
			}
		}
		internal static string Filter_ErosionFluvial {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(340014509 >> 3 ^ 42476073), resourceCulture);
			}
		}
		internal static string Filter_Fill {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2040406268 ^ -2040431666), resourceCulture);
			}
		}
		internal static string Filter_Fill2 {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1583754670 ^ -1583778122), resourceCulture);
			}
		}
		internal static string Filter_Flatten {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2036318166 ^ -2036275926), resourceCulture);
			}
		}
		internal static string Filter_GridSimulation {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(920631619 ^ 920591459), resourceCulture);
			}
		}
		internal static string Filter_Heightmap {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-934354036 ^ -934394174), resourceCulture);
			}
		}
		internal static string Filter_Hills {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1906541348 << 6 ^ -1759538574), resourceCulture);
			}
		}
		internal static string Filter_Inflate {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(363294973 ^ 363320691), resourceCulture);
			}
		}
		internal static string Filter_Mountains {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(353905161 << 2 ^ 1415581066), resourceCulture);
			}
		}
		internal static string Filter_NiceErosion {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(~1694428755 ^ -1694387074), resourceCulture);
			}
		}
		internal static string Filter_ParticleErosion {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(~1515830501 ^ -1515788576), resourceCulture);
			}
		}
		internal static string Filter_ParticleErosionRivers {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-492361808 ^ -492338790), resourceCulture);
			}
		}
		internal static string Filter_Peak {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(692467334 ^ 692490464), resourceCulture);
			}
		}
		internal static string Filter_Ridged {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1273956233 ^ 1273995529), resourceCulture);
			}
		}
		internal static string Filter_Roughness {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2040406268 ^ -2040432230), resourceCulture);
			}
		}
		internal static string Filter_RoughnessTest {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-904732437 ^ -904772055), resourceCulture);
			}
		}
		internal static string Filter_Rugged {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(185842875 << 3 ^ 1486701366), resourceCulture);
			}
		}
		internal static string Filter_SandSimulation {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1775697336 ^ 1775655604), resourceCulture);
			}
		}
		internal static string Filter_Sediment {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-545438425 ^ -545398243), resourceCulture);
			}
		}
		internal static string Filter_SedimentComplex {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1640132639)) ^ 1640159043), resourceCulture);
			}
		}
		internal static string Filter_SmoothRidges {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-339469274 - 1123048658) ^ -1462560552), resourceCulture);
			}
		}
		internal static string Filter_StrangeErosion {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1393433717 + 1876080256) ^ 482622909), resourceCulture);
			}
		}
		internal static string Filter_Swirl {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-1142183339 ^ 1142223438), resourceCulture);
			}
		}
		internal static string Filter_Talus {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(1971105903 + -934513950) ^ 1036618577), resourceCulture);
			}
		}
		internal static string Filter_Terrace {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1754985621 ^ 1754946697), resourceCulture);
			}
		}
		internal static string Filter_Terrace2 {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(1612704209 - 618271683) ^ 994410034), resourceCulture);
			}
		}
		internal static string Filter_Voronoi {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-588911136 >> 3 ^ -73656862), resourceCulture);
			}
		}
		internal static string Filter_Wind {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(291012805 ^ 290990267), resourceCulture);
			}
		}
		internal static string Filter_ZeroEdge {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-1039086112 ^ 1039112839), resourceCulture);
			}
		}
		internal static string FilterCategory_Canyon {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(542809861 ^ 542783423), resourceCulture);
			}
		}
		internal static string FilterCategory_Design {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(353905161 << 2 ^ 1415577804), resourceCulture);
			}
		}
		internal static string FilterCategory_Drift {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-20830088 - 1491236291) ^ -1512105053), resourceCulture);
			}
		}
		internal static string FilterCategory_Dry {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1893496533)) ^ 1893523351), resourceCulture);
			}
		}
		internal static string FilterCategory_Effect {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1929182359 ^ 1929139709), resourceCulture);
			}
		}
		internal static string FilterCategory_Erosion {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1473602967 ^ 1473629199), resourceCulture);
			}
		}
		internal static string FilterCategory_Experimental {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(62899846 ^ 62877518), resourceCulture);
			}
		}
		internal static string FilterCategory_General {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(62899846 ^ 62876804), resourceCulture);
			}
		}
		internal static string FilterCategory_Hills {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-883251689 + 1291796640) ^ 408505477), resourceCulture);
			}
		}
		internal static string FilterCategory_Plateaus {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-545438425 ^ -545394823), resourceCulture);
			}
		}
		internal static string FilterCategory_Ridged {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(742288241 ^ 742310369), resourceCulture);
			}
		}
		internal static string FilterCategory_Sediment {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1069334587 ^ -1069312645), resourceCulture);
			}
		}
		internal static string FilterCategory_Simulation {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1562310250 ^ -1562270874), resourceCulture);
			}
		}
		internal static string FilterCategory_Terrace {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-892611700)) ^ 892634962), resourceCulture);
			}
		}
		internal static string Label_Name {
			get {
				return ResourceManager.GetString("Label_Name", resourceCulture);
			}
		}
		internal static string Login_CheckingLicense {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1401546602 ^ -1401506880), resourceCulture);
			}
		}
		internal static string Login_Connecting {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1710428029 ^ -1710466297), resourceCulture);
			}
		}
		internal static string Login_ConnectionFailed {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-339469274 - 1123048658) ^ -1462561540), resourceCulture);
			}
		}
		internal static string Login_CouldNotConnect {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(~1694428755 ^ -1694385548), resourceCulture);
			}
		}
		internal static string Login_Email {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2135080751 ^ -2135036713), resourceCulture);
			}
		}
		internal static string Login_EnterMailAddress {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1151221781 ^ 1151265845), resourceCulture);
			}
		}
		internal static string Login_EnterPassword {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-795109396 ^ 2040995865 ^ -1455678555), resourceCulture);
			}
		}
		internal static string Login_EnterValidMailAddress {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1304992816 << 6 ^ 1915199610), resourceCulture);
			}
		}
		internal static string Login_ForgotPassword {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(463806674 + -1740422763) ^ -1276588333), resourceCulture);
			}
		}
		internal static string Login_LicenseDeactivted {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(542809861 ^ 542782437), resourceCulture);
			}
		}
		internal static string Login_LicenseExpired {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(~1515830501 ^ -1515786744), resourceCulture);
			}
		}
		internal static string Login_LicenseFound {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-339469274 - 1123048658) ^ -1462562198), resourceCulture);
			}
		}
		internal static string Login_LicenseOtherWorkstation {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(805433504 << 4 ^ 2074470), resourceCulture);
			}
		}
		internal static string Login_Login {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1229817100 << 3 ^ -1248626172), resourceCulture);
			}
		}
		internal static string Login_Password {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1215519668 - -918450834) ^ -297026720), resourceCulture);
			}
		}
		internal static string Login_PerpetualNotEligible {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(-1386938759)) ^ 1386982489), resourceCulture);
			}
		}
		internal static string Map_EnterServiceToken {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-(1682236344)) ^ -1682197922), resourceCulture);
			}
		}
		internal static string Map_FailedToGetPermission {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(1612704209 - 618271683) ^ 994408522), resourceCulture);
			}
		}
		internal static string Map_Info_EnterAddress {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(600149609 ^ -2143275378 ^ -1551559011), resourceCulture);
			}
		}
		internal static string Map_Info_InvalidAddress {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(1574018457 ^ -1714801016 ^ -1004862023), resourceCulture);
			}
		}
		internal static string Map_InvalidServiceToken {
			get {
				return ResourceManager.GetString(Strings2.StringLookup.Decode2(-934354036 ^ -934392490), resourceCulture);
			}
		}
    }
}
