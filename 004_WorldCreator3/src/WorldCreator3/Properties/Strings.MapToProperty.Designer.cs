namespace WorldCreator3.Properties
{
    internal partial class Strings
    {
        internal static string Map_Loading
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-1142183339 ^ 1142225574), resourceCulture);
            }
        }

        internal static string Map_NeedServiceToken
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1034271107 ^ 1034229413), resourceCulture);
            }
        }

        internal static string Map_ProductionUse
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-1039086112 ^ 1039113549), resourceCulture);
            }
        }

        internal static string Map_TileLimitReached
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(920631619 ^ 920589883), resourceCulture);
            }
        }

        internal static string Map_TilesLeft
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1447801153 - 519220264 ^ -1967059661), resourceCulture);
            }
        }

        internal static string Map_UpgradeMapTiler
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(692467334 ^ 692492612), resourceCulture);
            }
        }

        internal static string MenuCategory_Biomes
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(291012805 ^ 290991913), resourceCulture);
            }
        }

        internal static string MenuCategory_CustomBaseShape
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-956671670 ^ 956634787), resourceCulture);
            }
        }

        internal static string MenuCategory_Export
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1971105903 - 934513950 ^ 1036620547), resourceCulture);
            }
        }

        internal static string MenuCategory_ExportElements
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-626251238 ^ 626222489), resourceCulture);
            }
        }

        internal static string MenuCategory_ExportPresets
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1068750328 ^ 1068721486), resourceCulture);
            }
        }

        internal static string MenuCategory_Filters
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1403434750 ^ -1403389460), resourceCulture);
            }
        }

        internal static string MenuCategory_Lighting
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(836930872 ^ 836910114), resourceCulture);
            }
        }

        internal static string MenuCategory_Materials
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1228866837 ^ -1228911709), resourceCulture);
            }
        }

        internal static string MenuCategory_MediaLibrary
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-834672029 ^ -834708709), resourceCulture);
            }
        }

        internal static string MenuCategory_Rules
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-483190327 - 866789812 ^ -1350024773), resourceCulture);
            }
        }

        internal static string MenuCategory_Settings
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~45994004 ^ -45965763), resourceCulture);
            }
        }

        internal static string MenuCategory_Surface
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(353905161 << 2 ^ 1415584288), resourceCulture);
            }
        }

        internal static string Message_SaveFailed
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-268987548 + 1002891098 ^ 733923470), resourceCulture);
            }
        }

        internal static string Phrase_CleanMe
        {
            get
            {
                return ResourceManager.GetString("Phrase_CleanMe", resourceCulture);
            }
        }

        internal static string Phrase_CloseThisDialog
        {
            get
            {
                return ResourceManager.GetString("Phrase_CloseThisDialog", resourceCulture);
            }
        }

        internal static string Phrase_LeftClick_ToChoose
        {
            get
            {
                return ResourceManager.GetString("Phrase_LeftClick_ToChoose", resourceCulture);
            }
        }

        internal static string Project_SaveBeforeClosing
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-596020320 ^ -596000264), resourceCulture);
            }
        }

        internal static string Project_SaveQuestion
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1629838263 - -937959197 ^ -691899928), resourceCulture);
            }
        }

        internal static string Property_Accelleration
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-240901326 ^ -240873080), resourceCulture);
            }
        }

        internal static string Property_Add
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-933159898 ^ -933122356), resourceCulture);
            }
        }

        internal static string Property_Albedo
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-249357651 - 1818279555 ^ -2067599572), resourceCulture);
            }
        }

        internal static string Property_AlbedoTexture
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(871583463 + 1109265106 ^ 1980885649), resourceCulture);
            }
        }

        internal static string Property_AmbientOcclusion
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(363294973 ^ 363316133), resourceCulture);
            }
        }

        internal static string Property_Amount
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(920631619 ^ 920586957), resourceCulture);
            }
        }

        internal static string Property_Amplitude
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1640132639 ^ 1640154031), resourceCulture);
            }
        }

        internal static string Property_Angle
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1091186771 ^ -1091208075), resourceCulture);
            }
        }

        internal static string Property_AngleChange
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-20830088 - 1491236291 ^ -1512111795), resourceCulture);
            }
        }

        internal static string Property_AngleDependence
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-387853101 << 3 ^ 1192104636), resourceCulture);
            }
        }

        internal static string Property_AngleOffset
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-989613597 ^ -989657669), resourceCulture);
            }
        }

        internal static string Property_AngleRandomness
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-506624799 ^ -506646427), resourceCulture);
            }
        }

        internal static string Property_AngleStart
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(62899846 ^ 62878270), resourceCulture);
            }
        }

        internal static string Property_AOTexture
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(805433504 << 4 ^ 2080482), resourceCulture);
            }
        }

        internal static string Property_ApertureRadius
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-460580772 ^ -460542634), resourceCulture);
            }
        }

        internal static string Property_Area
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-626251238 ^ 626221273), resourceCulture);
            }
        }

        internal static string Property_AreaBorder
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1756066706 ^ 1756088008), resourceCulture);
            }
        }

        internal static string Property_AreaFill
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2135080751 ^ -2135034539), resourceCulture);
            }
        }

        internal static string Property_Atmosphere
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(964368101 ^ 964404047), resourceCulture);
            }
        }

        internal static string Property_AtmosphereHeight
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-506624799 ^ -506646219), resourceCulture);
            }
        }

        internal static string Property_AtmosphereScale
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~1515830501 ^ -1515784944), resourceCulture);
            }
        }

        internal static string Property_AtmosphereStrength
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1629838263 - -937959197 ^ -691899048), resourceCulture);
            }
        }

        internal static string Property_AutoNormalization
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2034076151 ^ 2034057103), resourceCulture);
            }
        }

        internal static string Property_BackgroundColor
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1258713638 ^ 1258734742), resourceCulture);
            }
        }

        internal static string Property_Bank
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1562310250 ^ -1562263694), resourceCulture);
            }
        }

        internal static string Property_BankCurvature
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(969317105 ^ 969289203), resourceCulture);
            }
        }

        internal static string Property_BankHeight
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1479641767 ^ 1479622037), resourceCulture);
            }
        }

        internal static string Property_BankRange
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-545438425 ^ -545394053), resourceCulture);
            }
        }

        internal static string Property_BaseNoise
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1756066706 ^ 1756087318), resourceCulture);
            }
        }

        internal static string Property_BaseShape
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1637078967 ^ 1637048347), resourceCulture);
            }
        }

        internal static string Property_Beach
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(805433504 << 4 ^ 2080212), resourceCulture);
            }
        }

        internal static string Property_BeachHeight
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(964368101 ^ 964403473), resourceCulture);
            }
        }

        internal static string Property_BeachRange
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(805433504 << 4 ^ 2077216), resourceCulture);
            }
        }

        internal static string Property_BiomeSeed
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-933159898 ^ -933125012), resourceCulture);
            }
        }

        internal static string Property_Blend
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(340186202 ^ 340159528), resourceCulture);
            }
        }

        internal static string Property_Blending
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1612704209 - 618271683 ^ 994406044), resourceCulture);
            }
        }

        internal static string Property_BlendRange
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2101724385 ^ -2101705817), resourceCulture);
            }
        }

        internal static string Property_BlendRoundness
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1383489441 - 1552337414) ^ 1359113915), resourceCulture);
            }
        }

        internal static string Property_BlendSize
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-665261343 ^ -665299979), resourceCulture);
            }
        }

        internal static string Property_BlendSmoothness
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-~-1682236345 ^ -1682201228), resourceCulture);
            }
        }

        internal static string Property_BlendValue
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(412488381 ^ 412527565), resourceCulture);
            }
        }

        internal static string Property_BlockFactor
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2134229059 >> 1 ^ 1067080123), resourceCulture);
            }
        }

        internal static string Property_Bloom
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2091515158 ^ -2091467988), resourceCulture);
            }
        }

        internal static string Property_BloomSamples
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1304992816 << 6 ^ 1915205094), resourceCulture);
            }
        }

        internal static string Property_BloomStart
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(733760940 ^ 733804472), resourceCulture);
            }
        }

        internal static string Property_BloomStrength
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(340186202 ^ 340160100), resourceCulture);
            }
        }

        internal static string Property_BlurStrength
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1481370562 ^ -1481331120), resourceCulture);
            }
        }

        internal static string Property_Brightness
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1725941536 - 1173984771 ^ 551979905), resourceCulture);
            }
        }

        internal static string Property_BrushRadius
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(~-1039086112 ^ 1039108313), resourceCulture);
            }
        }

        internal static string Property_BrushSmoothing
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2048674437 ^ 2048716919), resourceCulture);
            }
        }

        internal static string Property_BrushStrength
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1215519668 - -918450834 ^ -297030150), resourceCulture);
            }
        }

        internal static string Property_ByteOrder
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1383489441 - 1552337414) ^ 1359113485), resourceCulture);
            }
        }

        internal static string Property_Camera
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1710428029 ^ -1710470145), resourceCulture);
            }
        }

        internal static string Property_CellHeight
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2101724385 ^ -2101706623), resourceCulture);
            }
        }

        internal static string Property_CellSize
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1725941536 - 1173984771 ^ 551979733), resourceCulture);
            }
        }

        internal static string Property_CellularDistanceMode
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(353905161 << 2 ^ 1415582666), resourceCulture);
            }
        }

        internal static string Property_CellularOutput
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2134229059 >> 1 ^ 1067080717), resourceCulture);
            }
        }

        internal static string Property_Channels
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1053124272 + -1100315573) ^ 2141561285), resourceCulture);
            }
        }

        internal static string Property_ClampAtmo
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1929182359 ^ 1929134099), resourceCulture);
            }
        }

        internal static string Property_ClampAtmosphereColor
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-249357651 - 1818279555 ^ -2067603322), resourceCulture);
            }
        }

        internal static string Property_Clockwise
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-837591205 + 1527287180 ^ 689655821), resourceCulture);
            }
        }

        internal static string Property_CloudAtmosphere
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(463806674 - 1740422763 ^ -1276584075), resourceCulture);
            }
        }

        internal static string Property_CloudAtmosphereHeight
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-506624799 ^ -506644057), resourceCulture);
            }
        }

        internal static string Property_CloudBorder
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(621617341 ^ 621649211), resourceCulture);
            }
        }

        internal static string Property_CloudColor
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(836930872 ^ 836907146), resourceCulture);
            }
        }

        internal static string Property_CloudCoverage
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1929182359 ^ 1929134411), resourceCulture);
            }
        }

        internal static string Property_CloudDensity
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(unchecked(-1053124272 + -1100315573) ^ 2141561751), resourceCulture);
            }
        }

        internal static string Property_CloudDetailScale
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1258713638 ^ 1258736668), resourceCulture);
            }
        }

        internal static string Property_CloudHeight
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-268987548 + 1002891098 ^ 733922510), resourceCulture);
            }
        }

        internal static string Property_CloudHeightOffset
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-910877603 ^ 1698405872 ^ -1399963855), resourceCulture);
            }
        }

        internal static string Property_CloudOffsetX
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-492361808 ^ -492332700), resourceCulture);
            }
        }

        internal static string Property_CloudOffsetZ
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(542809861 ^ 542777351), resourceCulture);
            }
        }

        internal static string Property_CloudQuality
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-1229817100 << 3 ^ -1248630640), resourceCulture);
            }
        }

        internal static string Property_Clouds
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(353905161 << 2 ^ 1415583610), resourceCulture);
            }
        }

        internal static string Property_CloudScale
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-665261343 ^ -665299615), resourceCulture);
            }
        }

        internal static string Property_CloudScattering
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1756066706 ^ 1756089400), resourceCulture);
            }
        }

        internal static string Property_CloudsEnabled
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2036318166 ^ -2036269068), resourceCulture);
            }
        }

        internal static string Property_CloudSkylightFactor
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-795109396 ^ 2040995865 ^ -1455654917), resourceCulture);
            }
        }

        internal static string Property_CloudWeatherScale
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-2036318166 ^ -2036301728), resourceCulture);
            }
        }

        internal static string Property_Cluster
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-565756401 ^ -565707123), resourceCulture);
            }
        }

        internal static string Property_Color
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1640132639 ^ 1640149177), resourceCulture);
            }
        }

        internal static string Property_ColorDistance
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1005576293 ^ 1005527203), resourceCulture);
            }
        }

        internal static string Property_Compression
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-991085118 << 6 ^ 995078262), resourceCulture);
            }
        }

        internal static string Property_CompressionLevel
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(291012805 ^ 290996711), resourceCulture);
            }
        }

        internal static string Property_Condition
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(2134468170 ^ 2134484754), resourceCulture);
            }
        }

        internal static string Property_ConditionValue
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-240901326 ^ -240852302), resourceCulture);
            }
        }

        internal static string Property_Container
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1479641767 ^ 1479625493), resourceCulture);
            }
        }

        internal static string Property_Contrast
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(-933159898 ^ -933110276), resourceCulture);
            }
        }

        internal static string Property_Count
        {
            get
            {
                return ResourceManager.GetString(Strings2.StringLookup.Decode2(1893496533 ^ 1893512405), resourceCulture);
            }
        }
    }
}
