namespace WorldCreator3.Properties {
    internal partial class Strings {

        // Stand-in for the obfuscator's decoder of the hex-encoded names that GeneratorData gives its
        // textures; the first commit does not hold it. It decodes nothing: the placeholder is the
        // encoded text itself.
        internal static string Convert(string encoded) {
            return encoded;
        }

        internal static class AttributeData {
            // The drop-down state hands its choice to the "onvaluechanged" custom property.
            internal const string AddFloatOverride = "onvaluechanged";
        }

        internal static class CustomControls {
            // The name that its resource entry gives the pipelines' PreviewLayer row.
            internal const string SaveArea = "settingscontrolPreviewLayer";
            // The sliders and slider states read their maximum from the "max" custom property.
            internal const string MaxValue = "max";
        }

        internal static class Names {
            internal const string ImageSaveSettings = nameof(ImageSaveSettings);
        }

        internal static class Styles {
            internal const string Panel = nameof(Panel);
            internal const string PanelDimmed = nameof(PanelDimmed);
        }

        internal static class TemplateControls {
            internal const string PanelExpandable = nameof(PanelExpandable);
        }
    }
}
