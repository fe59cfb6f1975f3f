/*
 * Builds a tab strip above a content area: each AddCategory call adds a clickable header and puts
 * its content control in the content area. Only the content of the current tab is enabled. A
 * header click switches tabs through ActionManager as a "Change tab" action, so undo returns to
 * the tab that was open before. ChangeTab applies a switch: it enables the chosen content,
 * restyles the headers and raises OnTabChanged. IconMode selects which pair of style names marks
 * active and inactive headers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using WorldCreator3.UI.Actions;

namespace WorldCreator3.UI.Base
{
	class TabView : Control
	{
		private Control tabContainer;
		private Control contentContainer;
		private Dictionary<string, Control> tabs;
		private Control currentTab;
		private Control currentTabControl;
		private Action<Control> tabSettingsAction;
		private int tabSpace;
		private LayoutMode tabLayout;
		private bool useIcons;
		public bool IconMode { get; set; }

		public event Action<Control> OnTabChanged;

		public TabView(LayoutMode horizontalLayout = LayoutMode.Content, int space = 0, Action<Control> tabSettingsAction = null, bool useIcons = true) : base()
		{
			tabs = new Dictionary<string, Control>();
			tabLayout = horizontalLayout;
			tabSpace = space;

			LayoutDirection = LayoutDirection.Vertical;
			this.useIcons = useIcons;
			tabContainer = AddGet(new Control() { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Horizontal, StyleName = "tabContainer", Name = "tabContainer" });
			contentContainer = AddGet(new Control() { HorizontalLayoutMode = LayoutMode.Shrink, VerticalLayoutMode = LayoutMode.Shrink, StyleName = "contentContainer" });
			this.tabSettingsAction = tabSettingsAction;
		}

		/// <summary>
		/// Layout settings are applied to both the view and its content area, so the content area
		/// sizes in step with the view.
		/// </summary>
		public override LayoutMode LayoutMode { get => base.LayoutMode; set => contentContainer.LayoutMode = base.LayoutMode = value; }
		public override LayoutMode HorizontalLayoutMode { get => base.HorizontalLayoutMode; set => base.HorizontalLayoutMode = contentContainer.HorizontalLayoutMode = value; }
		public override LayoutMode VerticalLayoutMode { get => base.VerticalLayoutMode; set => base.VerticalLayoutMode = contentContainer.VerticalLayoutMode = value; }

		public Control AddCategory(string category, [Localizable(false)] string iconName, Control control)
		{
			var ctrTab = tabContainer.AddGet(new Control() { LayoutMode = LayoutMode.Shrink, Name = "tab" });
			var lblTab = ctrTab.AddGet(new Control() { Name = iconName, HorizontalLayoutMode = tabLayout, VerticalLayoutMode = LayoutMode.Content });
			tabSettingsAction?.Invoke(lblTab);
			if (useIcons) lblTab.IconName = iconName;
			lblTab.Text = category;
			// The previous tab is read at click time, so undoing returns to whatever was current
			// when this header was clicked.
			ctrTab.OnMouseDown += (c, e) =>
			{
				var previousTab = currentTab;
				var previousContent = currentTabControl;
				ActionManager.Get.Do("Change tab", () => ChangeTab(ctrTab, control), () => ChangeTab(previousTab, previousContent));
			};

			// Only the first category added starts enabled and marked active. The others wait for
			// a header click.
			control.Enabled = tabs.Count == 0;
			if (currentTab == null)
			{
				currentTab = ctrTab;
				currentTabControl = control;
			}

			// The style is chosen with the current IconMode, and changing IconMode later only
			// takes effect on the next ChangeTab.
			lblTab.StyleName = GetStyle(control.Enabled);

			contentContainer.AddGet(control);
			// Category names are dictionary keys, so adding a category name twice throws.
			tabs.Add(category, control);
			return control;
		}

		[Localizable(false)]
		private string GetStyle(bool active)
		{
			if (IconMode)
				return active ? "activeTab" : "tab_icon";
			else
				return active ? "activeSubTab" : "subTab";
		}

		public void AddSpace()
		{
			tabContainer.Add(new Control() { HorizontalLayoutMode = LayoutMode.Fill });
		}

		private void ChangeTab(Control tab, Control tabControl)
		{
			foreach (var item in contentContainer) item.Enabled = false;

			tabControl.Enabled = true;
			foreach (var item in tabContainer)
			{
				// Headers hold a single label child. Spacers from AddSpace have no children, so
				// they are skipped.
				if (item.Count > 0) item[0].StyleName = GetStyle(item == tab);
			}

			currentTab = tab;
			currentTabControl = tabControl;

			OnTabChanged?.Invoke(tabControl);
		}
	}
}
