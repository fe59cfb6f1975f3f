/*
 * Builds a vertically scrolling list with one clickable row per entry in the user's recent
 * projects, walked in reverse of the stored order. Each row shows a thumbnail, the file name
 * without extension, and the full path. The thumbnail is painted onto the row's canvas after the
 * row renders. A ProjectItem object holds each row's path and a link back to the list, so its
 * click handler can raise projectSelected with that path.
 */
using System;
using System.IO;
using WorldCreator3;
using WorldCreator3.UI;
using WorldCreator3.UI.Skin;
using WorldCreator3.Util.Extensions;

namespace App.Ui.Projects
{
    using WorldCreator = WorldCreator3.WorldCreator;

    internal class RecentProjectList : Control
    {
        public RecentProjectList()
        {
            this.StyleName = Strings2.StringLookup.Decode2(733760940 ^ 733768406);
            this.LayoutDirection = LayoutDirection.Vertical;
            this.Padding = new Margin(15f);
            this.ClipContent = true;
            this.VerticalScroll = true;
            // Filling the list here means it shows the current entries as soon as it is created;
            // later changes to the recent list appear only after another RefreshProjects call.
            this.RefreshProjects();
        }

        /// <summary>
        /// Multicast delegate managed through AddProjectSelected and RemoveProjectSelected; it
        /// stays null while nothing is subscribed.
        /// </summary>
        private Action<string> projectSelected;

        public void AddProjectSelected(Action<string> handler)
        {
            this.projectSelected += handler;
        }

        public void RemoveProjectSelected(Action<string> handler)
        {
            this.projectSelected -= handler;
        }

        public void RefreshProjects()
        {
            // Clearing first keeps repeated refreshes from stacking duplicate rows.
            this.Clear();
            foreach (string recentProject in global::CollectionExtensions.ListExtensions.AsReversed<string>(WorldCreator.User.RecentProjects))
                this.Add(this.CreateProjectItem(recentProject));
        }

        private Control CreateProjectItem(string projectPath)
        {
            // Row events are bound to this object's instance methods, so each handler knows which
            // path and list it belongs to without capturing loop variables.
            ProjectItem item = new ProjectItem();
            item.owner = this;
            item.projectPath = projectPath;
            Control control1 = new Control() { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Horizontal, Margin = new Margin(0.0f, 0.0f, 0.0f, 5f), StyleName = Strings2.StringLookup.Decode2(-387853101 << 3 ^ 1192132908), Cursor = new Veldrid.Sdl2.SDL_SystemCursor?(Veldrid.Sdl2.SDL_SystemCursor.Hand) };
            // Fixed 100x56 box that draws nothing itself; DrawThumbnail only uses its clipped
            // global bounds as the target rectangle for the image.
            item.thumbnail = control1.AddGet(new Control() { AbsoluteSize = new System.Numerics.Vector2(100f, 56f), LayoutMode = LayoutMode.Absolute });
            // Drawing after the row renders puts the thumbnail on top of the row's own styling.
            control1.OnAfterRenderControl += new Action<UIRenderInfo, Control>(item.DrawThumbnail);
            Control control2 = control1.AddGet(new Control() { LayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Vertical, VerticalAlignment = 0.0f, ClipContent = true, Padding = new Margin(10f, 0.0f, 0.0f, 10f) });
            // For a path such as "maps/Island.ext", this shows "Island".
            control2.AddGet(new Control() { Text = global::System.IO.Path.GetFileNameWithoutExtension(item.projectPath), StyleName = Strings2.StringLookup.Decode2(1304992816 << 6 ^ 1915169752), LayoutMode = LayoutMode.Content, Alignment = Alignment.LeftTop, Margin = new Margin(5f) });
            control2.AddGet(new Control() { Text = item.projectPath, StyleName = Strings2.StringLookup.Decode2(unchecked(41666353 + 462381357) ^ 504046500), LayoutMode = LayoutMode.Content, Alignment = Alignment.LeftTop, Margin = new Margin(5f) });
            // The whole row is the click target, not only the text.
            control1.OnClick += new Action<Control, InputEvent>(item.OnItemClick);
            return control1;
        }

        private sealed class ProjectItem
        {
            public Control thumbnail;

            public string projectPath;

            public RecentProjectList owner;

            internal void DrawThumbnail(UIRenderInfo info, Control control)
            {
                var skiaRect = thumbnail.GlobalBoundsClipped.ToSkiaRect();
                // Save and Restore bracket the rounded clip so it does not limit anything drawn
                // later on the shared canvas.
                info.Canvas.Save();
                using (var sKPaint = new SkiaSharp.SKPaint() { FilterQuality = SkiaSharp.SKFilterQuality.Medium })
                {
                    // Intersects the current clip with a 2-pixel-radius rounded rectangle,
                    // antialiased, so the thumbnail gets soft rounded corners.
                    info.Canvas.ClipRoundRect(new SkiaSharp.SKRoundRect(skiaRect, 2f), SkiaSharp.SKClipOperation.Intersect, true);
                    info.Canvas.DrawBitmap(UIContent.GetProjectThumbnail(this.projectPath), skiaRect, sKPaint);
                    info.Canvas.Restore();
                }
            }

            internal void OnItemClick(Control sender, InputEvent e)
            {
                // The null-conditional call makes a click with no subscribers do nothing.
                this.owner.projectSelected?.Invoke(this.projectPath);
            }
        }
    }
}
