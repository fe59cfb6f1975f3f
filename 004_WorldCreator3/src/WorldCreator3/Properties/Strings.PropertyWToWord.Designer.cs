#pragma warning disable 1591

namespace WorldCreator3.Properties {
    internal partial class Strings {
        
        internal static string Property_Width {
            get {
                return ResourceManager.GetString($"Property_Width_", resourceCulture);
            }
        }
        
        internal static string Property_WidthLengthRatio {
            get {
                return ResourceManager.GetString($"Property_WidthLengthRatio_", resourceCulture);
            }
        }
        
        internal static string Property_Wind {
            get {
                return ResourceManager.GetString($"Property_Wind_", resourceCulture);
            }
        }
        
        internal static string Property_WindAngle {
            get {
                return ResourceManager.GetString($"Property_WindAngle_", resourceCulture);
            }
        }
        
        internal static string Property_WindDir {
            get {
                return ResourceManager.GetString($"Property_WindDir_", resourceCulture);
            }
        }
        
        internal static string Property_WindDirection {
            get {
                return ResourceManager.GetString($"Property_WindDirection_", resourceCulture);
            }
        }
        
        internal static string Property_WindRandom {
            get {
                return ResourceManager.GetString($"Property_WindRandom_", resourceCulture);
            }
        }
        
        internal static string Property_WindRandomness {
            get {
                return ResourceManager.GetString($"Property_WindRandomness_", resourceCulture);
            }
        }
        
        internal static string Property_WindRandomSpeed {
            get {
                return ResourceManager.GetString($"Property_WindRandomSpeed_", resourceCulture);
            }
        }
        
        internal static string Property_WindScale {
            get {
                return ResourceManager.GetString($"Property_WindScale_", resourceCulture);
            }
        }
        
        internal static string Property_WindStrength {
            get {
                return ResourceManager.GetString($"Property_WindStrength_", resourceCulture);
            }
        }
        
        internal static string Property_WindTurbulence {
            get {
                return ResourceManager.GetString($"Property_WindTurbulence_", resourceCulture);
            }
        }
        
        internal static string Property_Zoom {
            get {
                return ResourceManager.GetString($"Property_Zoom_", resourceCulture);
            }
        }
        
        internal static string Question_DeleteFile {
            get {
                return ResourceManager.GetString("Question_DeleteFile", resourceCulture);
            }
        }
        
        internal static string Question_DeleteFolder {
            get {
                return ResourceManager.GetString("Question_DeleteFolder", resourceCulture);
            }
        }
        
        internal static string RawImport_Convert {
            get {
                return ResourceManager.GetString("RawImport_Convert", resourceCulture);
            }
        }
        
        internal static string RawImport_Warning_FileToSmall {
            get {
                return ResourceManager.GetString("RawImport_Warning_FileToSmall", resourceCulture);
            }
        }
        
        internal static string Request_SelectFolder {
            get {
                return ResourceManager.GetString($"Request_SelectFolder_", resourceCulture);
            }
        }
        
        internal static string Request_ShowFolder {
            get {
                return ResourceManager.GetString($"Request_ShowFolder_", resourceCulture);
            }
        }
        
        internal static string Word_Abort_Verb {
            get {
                return ResourceManager.GetString($"Word_Abort_Verb_", resourceCulture);
            }
        }
        
        internal static string Word_ApplySettings_Verb {
            get {
                return ResourceManager.GetString($"Word_ApplySettings_Verb_", resourceCulture);
            }
        }
        
        internal static string Word_Cancel_Verb {
            get {
                return ResourceManager.GetString($"Word_Cancel_Verb_", resourceCulture);
            }
        }
        
        internal static string Word_Clear {
            get {
                return ResourceManager.GetString("Word_Clear", resourceCulture);
            }
        }
        
        internal static string Word_Close_Verb {
            get {
                return ResourceManager.GetString("Word_Close_Verb", resourceCulture);
            }
        }
        
        internal static string Word_Color_Noun {
            get {
                return ResourceManager.GetString($"Word_Color_Noun_", resourceCulture);
            }
        }
        
        internal static string Word_Create_Verb {
            get {
                return ResourceManager.GetString($"Word_Create_Verb_", resourceCulture);
            }
        }
        
        internal static string Word_Delete_Verb {
            get {
                return ResourceManager.GetString($"Word_Delete_Verb_", resourceCulture);
            }
        }
        
        internal static string Word_Edit_Verb {
            get {
                return ResourceManager.GetString("Word_Edit_Verb", resourceCulture);
            }
        }
        
        internal static string Word_Fill_BinaryTags {
            get {
                return ResourceManager.GetString("Word_Fill_BinaryTags", resourceCulture);
            }
        }
        
        internal static string Word_Generate_Verb {
            get {
                return ResourceManager.GetString($"Word_Generate_Verb_", resourceCulture);
            }
        }
        
        internal static string Word_ImageFile_Noun {
            get {
                return ResourceManager.GetString($"Word_ImageFile_Noun_", resourceCulture);
            }
        }
        
        internal static string Word_Import_Verb {
            get {
                return ResourceManager.GetString($"Word_Import_Verb_", resourceCulture);
            }
        }
        
        internal static string Word_Mirror_Verb {
            get {
                return ResourceManager.GetString($"Word_Mirror_Verb_", resourceCulture);
            }
        }
        
        internal static string Word_Position {
            get {
                return ResourceManager.GetString("Word_Position", resourceCulture);
            }
        }
        
        internal static string Word_Reset_Verb {
            get {
                return ResourceManager.GetString($"Word_Reset_Verb_", resourceCulture);
            }
        }
        
        internal static string Word_Segment {
            get {
                return ResourceManager.GetString("Word_Segment", resourceCulture);
            }
        }
        
        internal static string Word_Subdivision_Noun {
            get {
                return ResourceManager.GetString($"Word_Subdivision_Noun_", resourceCulture);
            }
        }
        
        internal static string Word_Surface_Noun {
            get {
                return ResourceManager.GetString($"Word_Surface_Noun_", resourceCulture);
            }
        }
        
        internal static string Word_Terrain_Noun {
            get {
                return ResourceManager.GetString($"Word_Terrain_Noun_", resourceCulture);
            }
        }
    }
}
