using EnumMapping;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;

namespace ProjectDialogs {
	/// <summary>
	/// The kinds a project can be saved as, one button each under the other (a caption takes the
	/// dialog's width); the chosen one shows selected.
	/// </summary>
	class TypeChoice : ValueWidget<ProjectType> {
		private static readonly ProjectType[] Kinds = { ProjectType.World, ProjectType.Package, ProjectType.Folder };

		public TypeChoice() {
			HorizontalLayoutMode = LayoutMode.Fill;
			VerticalLayoutMode = LayoutMode.Shrink;
			LayoutDirection = LayoutDirection.Vertical;
			foreach (ProjectType kind in Kinds)
				AddGet(new TextButton { HorizontalLayoutMode = LayoutMode.Fill, Text = kind.ToDisplayString(), Tag = kind, Margin = new Margin(0, 0, 0, 2) }).OnClick += (c, e) => Choose(kind);
			ShowValue(Value);
		}

		protected override void ShowValue(ProjectType value) {
			foreach (Control button in this)
				button.StyleName = (ProjectType)button.Tag == value ? "selected-item" : UILoader.GetStyle<Button>();
		}
	}
}
