/*
 * Builds a section header: a full-width uppercase title label in a fixed colour, above a
 * full-width area control, stacked vertically.
 */
using System;
using System.Numerics;
using WorldCreator3.Core.Types.Collections;
using WorldCreator3.UI;

namespace HoverMenus
{
    internal class HeaderControl : Control
    {
        /// <summary>
        /// Leaves the default layout and adds no children.
        /// </summary>
        public HeaderControl() { }
        public HeaderControl(string title)
        {
            // Fills the parent's width but shrinks vertically, so the header's height comes from
            // its title and area.
            HorizontalLayoutMode = LayoutMode.Fill;
            VerticalLayoutMode = LayoutMode.Shrink;
            LayoutDirection = LayoutDirection.Vertical;
            Margin = new(0, 50, 0, 0);
            Add(new Control()
            {
                Name = "Title",
                StyleName = "Tag_Title",
                Text = "<c=#439BD2>" + title.ToUpper() + "</c>",
                VerticalLayoutMode = LayoutMode.Content,
                HorizontalLayoutMode = LayoutMode.Fill,
                Margin = new(0, 0, 0, 4),
            });
            // AddGet returns the added control, which lets the hover handler be attached to the
            // area rather than to the header.
            var area = AddGet<Control>(new()
            {
                StyleName = "Tag_UIArea",
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                Padding = new(5, 100)
            });
            area.OnHover += (c, e) =>
            {
            };
        }
    }
}
