/*
 * Serves as a row bound to either an export pipeline or an export preset, taken from its control's
 * first data function. Refresh looks up the toggle, selection, save and title children by name,
 * binds the toggle to the pipeline's Enabled property and hooks the save button. It also
 * subscribes to the currently selected preset's OnPipelineSelected, so the row restyles when that
 * event fires. UpdateUI highlights the row when its object is the preset's selected pipeline and
 * sets the title text. Release must run before any rebinding so that the preset and save handlers
 * are dropped.
 */
using WorldCreator3.Generating.Export;
using WorldCreator3.Settings;
using WorldCreator3.Util.Platform;

namespace WorldCreator3.UI.Controls.State
{
    /// <summary>
    /// Row for one export pipeline (or preset): a press selects it; highlighted when it is the
    /// selected preset's pipeline, with a button that saves only this pipeline.
    /// </summary>
    [Annotations.Label("exportitem")]
    public class ExportListItem : ControlState
    {
        [UIEditorAttributeString]
        public string SelectionControl
        {
            get => selectionControlName;
            set
            {
                selectionControlName = value;
                Refresh();
            }
        }
        [UIEditorAttributeString]
        public string ToggleControl
        {
            get => toggleControlName;
            set
            {
                toggleControlName = value;
                Refresh();
            }
        }
        [UIEditorAttributeString]
        public string SaveControl
        {
            get => saveControlName;
            set
            {
                saveControlName = value;
                Refresh();
            }
        }

        private IExportPipeline pipeline;

        /// <summary>
        /// Used as the highlight style; the plain style is taken from the control when it is bound.
        /// </summary>
        private string selectedStyle = "highlighted";
        private string defaultStyle;
        private string toggleControlName;
        private string saveControlName;
        private string selectionControlName;
        private Control saveControl;
        private Control toggleControl;
        private Control selectionControl;
        private Control titleControl;
        private ExportPreset preset;

        public override void SetControl(Control control)
        {
            if (this.control == control) return; //Same Control
            if (this.control != null) throw new System.NotSupportedException(); //Not supported to change control on UIState needs to be rebuild

            this.control = control;
            // The press handler is attached once here, outside Refresh and Release, so it lasts as
            // long as the row.
            this.control.OnMouseDown += PropertiesClick;

            // Stores the control's starting style so UpdateUI can restore it when the row is not
            // selected.
            defaultStyle = control.StyleName;
            Refresh();
        }

        public override void Refresh()
        {
            Release();

            // Null for a preset row, which leaves the toggle unbound and makes a press select the
            // preset instead.
            pipeline = control?.GetFirstDataFunction()?.GetObject() as IExportPipeline;
            toggleControl = control?.FindControl<Control>(c => c.Name == toggleControlName);
            selectionControl = control?.FindControl<Control>(c => c.Name == selectionControlName);
            saveControl = control?.FindControl<Control>(c => c.Name == saveControlName);
            titleControl = control?.FindControl<Control>(c => c.Name == ControlSettings.ExportListTitleName);

            if (toggleControl != null && pipeline != null)
            {
                // The toggle edits the pipeline's Enabled, reported with
                // PropertyChangedType.Nothing.
                toggleControl.DataObjectFunc = new UIPropertyInfo(() => pipeline, pipeline.GetType().GetProperty(nameof(pipeline.Enabled)), new Settings.Attributes.ControlAttributeEmpty(PropertyChangedType.Nothing));
            }

            if (saveControl != null)
            {
                saveControl.OnClick += SaveOnClick;
            }

            // The row follows whichever preset is selected at this Refresh, and Release
            // unsubscribes from that same stored preset.
            preset = WorldCreator.Properties.Export.SelectedPreset;
            if (preset != null) preset.OnPipelineSelected += PipelineSelected;

            UpdateUI();
        }

        private void SaveOnClick(Control arg1, InputEvent arg2)
        {
            // Only a left-button click opens the save dialog.
            if (arg2.MouseButton != InputEvent.MouseButtonLeft) return;
            // The suggested file name comes from the pipeline for its preview layer, cast to uint.
            string file = pipeline.GetFileName((uint)pipeline.PreviewLayer);
            // The dialog starts in the export folder with a trailing backslash, and SaveFile
            // receives this path by ref.
            string exportPath = WorldCreator.Properties.Export.ExportFolder + @"\";
            // The filter is labelled with the format and matches "*" followed by the format's
            // extension.
            if(FileDialog.SaveFile(ref exportPath, file, out var newPath, new FileDialog.Filter($"{pipeline.Format}", $"*{pipeline.Format.Extension}")))
            {
                // Runs only when the dialog returns true, and exports just this pipeline to the
                // chosen path.
                WorldCreator.Properties.Export.ExportSingle(pipeline, newPath.Path);
            }
        }


        private void PropertiesClick(Control arg1, InputEvent arg2)
        {
            // A pipeline's row selects it in its preset, a preset's row selects the preset.
            if (pipeline != null) preset.SelectedPipeline = pipeline;
            else if (control.GetFirstDataFunction()?.GetObject() is ExportPreset chosen) WorldCreator.Properties.Export.SelectedPreset = chosen;
            // This row restyles at once, without waiting for the preset's event.
            UpdateUI();
        }

        private void PipelineSelected(IExportPipeline obj)
        {
            UpdateUI();
        }

        public override void Release()
        {
            if (preset != null) preset.OnPipelineSelected -= PipelineSelected;
            if (saveControl != null) saveControl.OnClick -= SaveOnClick;
        }

        public override void UpdateUI()
        {
            // Without a selection child, neither the highlight nor the title text is updated.
            if (selectionControl == null) return;
            var preSel = preset?.SelectedPipeline;
            if (preSel != null)
            {
                // Compares by reference, so a preset row is highlighted only if its object is the
                // very pipeline instance selected.
                var isSelected = preSel == control?.GetFirstDataFunction()?.GetObject();
                selectionControl.StyleName = isSelected ? selectedStyle : defaultStyle;
                if (titleControl != null) titleControl.StyleName = isSelected ? selectedStyle : defaultStyle;
            }
            else
            {
                selectionControl.StyleName = defaultStyle;
                if (titleControl != null) titleControl.StyleName = defaultStyle;
            }

            // The title shows the bound object's ToString, or null when there is no object.
            if (titleControl != null) titleControl.Text = control?.GetFirstDataFunction()?.GetObject()?.ToString();
        }

        public override void UpdateData(bool recordAction)
        {
        }
    }
}
