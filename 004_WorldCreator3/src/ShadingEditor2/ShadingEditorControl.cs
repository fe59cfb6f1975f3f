/*
 * Side panel that edits which shading and shape entries a skin's selected draw element refers to.
 * SetSkin stores the skin. Select looks the element up by name, refreshes both combo boxes from
 * the skin's shading and shape files, and shows the element's current values. Picking a new entry
 * writes it straight into the draw element and calls RefreshLinks with the stored skin. Select
 * relies on SetSkin having been called first, since Load reads the skin's draw elements.
 */
using System.Collections.Generic;

namespace ShadingEditor2
{
    class ShadingEditorControl : WorldCreator3.UI.Control
    {
        private WorldCreator3.UI.UISkin _skin;
        private string _activeElement;
        private WorldCreator3.UI.UIDrawElement _activeDrawElement;
        private WorldCreator3.UI.Controls.ComboBoxEdit _shading, _shape;
        /// <summary>
        /// Builds a vertical column 450 units wide with two labelled rows. Each combo box is given
        /// a method that supplies its choices rather than a fixed list.
        /// </summary>
        public ShadingEditorControl()
        {
            HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Absolute;
            VerticalLayoutMode = WorldCreator3.UI.LayoutMode.Fill;
            AbsoluteWidth = 450;
            LayoutDirection = WorldCreator3.UI.LayoutDirection.Vertical;
            Margin = new WorldCreator3.UI.Margin(0, 4);

            var shading = this.AddGet( new WorldCreator3.UI.Control()
            {
                HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Fill,
                VerticalLayoutMode = WorldCreator3.UI.LayoutMode.Shrink,
                LayoutDirection = WorldCreator3.UI.LayoutDirection.Horizontal,
                Padding = new WorldCreator3.UI.Margin(4)
            });
            shading.Add(new WorldCreator3.UI.Control()
            {
                Text = "Shading",
                MinWidth = 60,
                StyleName = "label",
                LayoutMode = WorldCreator3.UI.LayoutMode.Content,
                VerticalAlignment = 0
            });
            shading.Add(_shading = new WorldCreator3.UI.Controls.ComboBoxEdit(LoadNamesShading));

            shading = this.AddGet(new WorldCreator3.UI.Control()
            {
                HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Fill,
                VerticalLayoutMode = WorldCreator3.UI.LayoutMode.Shrink,
                LayoutDirection = WorldCreator3.UI.LayoutDirection.Horizontal,
                Padding = new WorldCreator3.UI.Margin(4)
            });
            shading.Add(new WorldCreator3.UI.Control()
            {
                Text = "Shape",
                MinWidth = 60,
                StyleName = "label",
                LayoutMode = WorldCreator3.UI.LayoutMode.Content,
                VerticalAlignment = 0
            });
            shading.Add(_shape = new WorldCreator3.UI.Controls.ComboBoxEdit(LoadNamesShape));


            _shading.OnSelectionChanged += OnShadingChanged;
            _shape.OnSelectionChanged += OnShapeChanged;
        }

        /// <summary>
        /// The second string argument is taken as the newly chosen shading name. Changes are
        /// ignored until Select has found an element.
        /// </summary>
        private void OnShadingChanged(string arg1, string arg2, bool arg3)
        {
            if (_activeDrawElement == null)
                return;

            _activeDrawElement.Shading = arg2;
            _activeDrawElement.RefreshLinks(_skin);
        }
        /// <summary>
        /// Same pattern as OnShadingChanged, writing the second string argument into the element's
        /// Shape instead.
        /// </summary>
        private void OnShapeChanged(string arg1, string arg2, bool arg3)
        {
            if (_activeDrawElement == null)
                return;

            _activeDrawElement.Shape = arg2;
            _activeDrawElement.RefreshLinks(_skin);
        }

        /// <summary>
        /// When the name is not in the skin's draw elements, the early return leaves the combo
        /// boxes unchanged. Rebuild runs before Text is set so both lists reflect the current
        /// skin's files before the element's values are shown.
        /// </summary>
        private void Load()
        {
            if (!_skin.DrawElements.TryGetValue(_activeElement, out _activeDrawElement))
                return;
            _shading.Rebuild();
            _shape.Rebuild();
            _shading.Text = _activeDrawElement.Shading;
            _shape.Text = _activeDrawElement.Shape;
        }

        public void SetSkin(WorldCreator3.UI.UISkin skin) => _skin = skin;
        public void Select(string name)
        {
            _activeElement = name;
            Load();
        }

        /// <summary>
        /// The null-conditional chain yields null instead of throwing when no skin is set, or when
        /// the skin has no shading or shape file.
        /// </summary>
        private IEnumerable<string> LoadNamesShading() => _skin?.ShadingFile?.Shading.Keys;
        private IEnumerable<string> LoadNamesShape() => _skin?.ShapeFile?.Shapes.Keys;
    }
}
