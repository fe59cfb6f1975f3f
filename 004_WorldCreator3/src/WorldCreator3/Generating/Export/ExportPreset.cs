/*
 * Groups a named set of export pipelines and tracks which one is selected. Choosing a different
 * pipeline raises OnPipelineSelected and reports an export preview change. Dispose disposes every
 * pipeline and empties the list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace WorldCreator3.Generating.Export
{
    public class ExportPreset
    {
        public List<IExportPipeline> ExportPipelines;

        public string Name { get; set; }

        public override string ToString() => Name;

        public event Action<IExportPipeline> OnPipelineSelected;

        /// <summary>
        /// The selection is not serialized, so a loaded preset starts with none selected.
        /// </summary>
        [JsonIgnore]
        public IExportPipeline SelectedPipeline
        {
            get => selectedPipeline;
            set
            {
                // Assigning the current pipeline again raises no event and reports no change.
                if (selectedPipeline == value) return;

                selectedPipeline = value;
                OnPipelineSelected?.Invoke(value);
                WorldCreator.Change(Settings.PropertyChangedType.ExportPreviewChanged);
            }
        }

        private IExportPipeline selectedPipeline;

        public void Dispose()
        {
            foreach (IExportPipeline pipeline in ExportPipelines)
                pipeline.Dispose();

            ExportPipelines.Clear();
        }

        public ExportPreset()
        {
            ExportPipelines = new List<IExportPipeline>();
        }
    }
}
