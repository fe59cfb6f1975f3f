/*
 * Builds the start menu as a fixed-size dialog panel. Its main area holds a column with new and
 * load buttons above a recent-projects list, a 25-wide spacer, and a column with a preset grid.
 * When fadeIn is true, the panel also gets a greyed, blurred backdrop and a header row with the
 * logo and link icons, and it closes on Escape or on a click outside the panel. When fadeIn is
 * false, the new and load actions instead receive a callback that removes the menu. Recent and
 * preset selections remove the menu before loading, and every project action passes the negation
 * of promptForSave to WorldCreator.
 */
using System;
using System.Linq;
using App.Ui.Projects;
using PresetBrowsing;
using SkiaSharp;
using WorldCreator3;
using WorldCreator3.Core.Types;
using WorldCreator3.Properties;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Editor;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using Key = Veldrid.Sdl2.SDL_Keycode;

namespace StartScreen
{
    using WorldCreator = WorldCreator3.WorldCreator;

    class StartMenu : Control
    {
        public StartMenu(bool fadeIn, bool promptForSave)
        {
            // The root fills its parent with no layout direction, and the dialog panel is its
            // single child.
            LayoutMode = LayoutMode.Fill;
            LayoutDirection = LayoutDirection.None;
            var panel = AddGet(new Control()
            {
                AbsoluteWidth = 900,
                AbsoluteHeight = 760,
                LayoutMode = LayoutMode.Absolute,
                HorizontalAlignment = 0,
                VerticalAlignment = 0,
                StyleName = "dialog-background",
                LayoutDirection = LayoutDirection.Vertical,
            });
            if (fadeIn)
            {
                // Before-render handlers on the panel run in the order added: first the grey
                // overlay, then a blur of the region under the panel.
                panel.OnBeforeRenderControl += UIDialog.GreyBackground;
                panel.OnBeforeRenderControl += (info, control) =>
                {
                    var bounds = panel.GlobalBounds.ToSkiaRect();
                    // The blur takes an integer rectangle, so the panel's float bounds are
                    // truncated to whole pixels; for example, a left edge of 10.7 becomes 10.
                    UIDialog.BlurBackground(info, new SKRectI((int)bounds.Left, (int)bounds.Top, (int)bounds.Right, (int)bounds.Bottom), 5, 100);
                };
            }

            if (fadeIn)
            {
                var contentRow = panel.AddGet(new Control
                {
                    VerticalLayoutMode = LayoutMode.Shrink,
                    HorizontalLayoutMode = LayoutMode.Fill,
                    StyleName = "property-control-splitter",
                    Padding = new Margin(10, 15, 15, 15),
                });
                // The logo bitmap is fetched once and captured by the render handler below.
                var logoBitmap = WorldCreator3.UI.Skin.UIContent.GetBitmap("logo");
                contentRow.AddGet(new Control()
                {
                    HorizontalLayoutMode = LayoutMode.Absolute,
                    VerticalLayoutMode = LayoutMode.Fill,
                    Margin = new Margin(4, 0, 0, 0),
                })
                    .OnAfterRenderControl += (info, control) =>
                    {
                        // On each render, the control's absolute width is set to the bitmap width,
                        // and the bitmap is drawn at the left edge, centred vertically. For a
                        // 60-high control and a 40-high bitmap, offset is 10, so drawing starts at
                        // Y + 11.
                        var bounds = control.GlobalBounds;
                        var width = logoBitmap.Width;
                        var height = logoBitmap.Height;
                        control.AbsoluteWidth = width;
                        var offset = (bounds.Height - height)/2;
                        using (var paint = new SKPaint()
                        {
                            FilterQuality = SKFilterQuality.None
                        })
                            info.Canvas.DrawBitmap(logoBitmap, (int)bounds.X, (int)(bounds.Y + offset + 1), null);
                    };
                // A filling spacer between the logo and the link icons takes up the row's leftover
                // width.
                contentRow.Add(new Control() { LayoutMode = LayoutMode.Fill });
                // Each link icon calls Platform.OS.OpenLink with its address when clicked. The
                // fourth argument becomes its top margin, and only this first icon is stretched to
                // the full 30 by 30 box.
                AddLinkIcon(contentRow, "logo_roadmap", "https://product.example/change-log/", 0, true);
                AddLinkIcon(contentRow, "logo_youtube", "https://www.youtube.com/c/ExampleStudio", 4, false);
                AddLinkIcon(contentRow, "logo_discord", "https://discord.product.example/", 0, false);
                AddLinkIcon(contentRow, "logo_modio","https://product.example/steam-workshop/",0, false);
                AddLinkIcon(contentRow, "logo_steam", "https://steamcommunity.com/groups/examplestudio/", 0, false);
                AddLinkIcon(contentRow, "logo_linkedin", "https://www.linkedin.com/company/examplestudio/", 2);
                AddLinkIcon(contentRow, "logo_twitter", "https://twitter.com/ExampleStudio");
                AddLinkIcon(contentRow, "logo_facebook", "https://www.facebook.com/examplestudio/");
            }
            var main = panel.AddGet(new Control
            {
                LayoutMode = LayoutMode.Fill,
                Padding = new Margin(15, 15, 15, 15),
            });


            var recentOuter = main.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Fill,
                LayoutDirection = LayoutDirection.Vertical,
            });
            // Toolbar row holding the new-project and load buttons above the recent list.
            var inputButtons = recentOuter.AddGet(new Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                Padding = new Margin(5,5,5,5),
                Margin = new Margin(0,0,0,15),
                StyleName = "property-control-splitter"
            });

            {
                var newButton =
                inputButtons.AddGet(CreateIconControl(34, 34, "logo_new"));
                newButton.Margin = new Margin(0, 0, 20, 0);
                var loadButton = inputButtons.AddGet(CreateIconControl(38, 38, "logo_folder"));
                // In overlay mode no removal callback is passed; otherwise each action gets a
                // callback that removes this menu.
                if (fadeIn)
                {
                    newButton.OnClick += (c, e) => WorldCreator.NewProject(!promptForSave);
                    loadButton.OnClick += (c, e) => WorldCreator.LoadDialog(!promptForSave);
                } else
                {
                    newButton.OnClick += (c, e) => WorldCreator.NewProject(!promptForSave, () => this.RemoveAndDelete());
                    loadButton.OnClick += (c, e) => WorldCreator.LoadDialog(!promptForSave, () => this.RemoveAndDelete());
                }
            }
            var recentInner = recentOuter.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Fill,
                LayoutDirection = LayoutDirection.Vertical
            });
            recentInner.Add(new Control()
            {
                LayoutMode = LayoutMode.Content,
                Text = Strings.Property_Recent,
                StyleName = "control-text"
            });
            var recentList = recentInner.AddGet(new RecentProjectList()
            {
                LayoutMode = LayoutMode.Fill,
            });
            // Picking a recent project removes the menu at once and again inside the deferred
            // action. That action then loads the file, passing the negated promptForSave and
            // false.
            recentList.AddProjectSelected(filePath =>
            {
                this.RemoveAndDelete();
                WorldCreator.DeferAction(() =>
                {
                    this.RemoveAndDelete();
                    WorldCreator.LoadWithCheck(filePath, !promptForSave, false);
                });
            });

            // Fixed 25-wide gap between the recent-projects column and the presets column.
            var sep = main.AddGet(new Control()
            {
                HorizontalLayoutMode = LayoutMode.Absolute,
                AbsoluteWidth = 25,
            });

            var rightOuter = main.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Fill,
                LayoutDirection = LayoutDirection.Vertical,
            });
            rightOuter.Add(new Control()
            {
                LayoutMode = LayoutMode.Content,
                Text = Strings.Property_Presets,
                StyleName = "control-text",
            });
            var presetList = rightOuter.AddGet(new ProjectPresetGrid()
            {
                LayoutMode = LayoutMode.Fill,
            });
            // Opening a preset removes the menu and loads the project from the preset text
            // straight away, without deferring.
            presetList.PresetOpened += text =>
            {
                this.RemoveAndDelete();
                WorldCreator.LoadWithCheckFromText(text, !promptForSave);
            };
            if (fadeIn)
            {
                // Escape closes the menu only on key-down, and the removal itself is deferred.
                OnKeyInput += (c, e) =>
                {
                    if (e.Key == Key.Escape && e.KeyState == InputState.Down)
                    {
                        WorldCreator.DeferAction(() =>
                        {
                            this.RemoveAndDelete();
                        });
                    }
                };
                // Any mouse press outside the panel's global bounds closes the menu immediately.
                OnMouseDown += (c, e) =>
                {
                    if (!panel.GlobalBounds.Contains(e.MousePosition))
                        this.RemoveAndDelete();
                };
            }
        }

        /// <summary>
        /// Builds a fixed-size clickable icon with a hand cursor; callers attach OnClick
        /// themselves, as the new and load buttons do.
        /// </summary>
        internal static Control CreateIconControl(int width, int height, string icon) => new Control()
        {
            StyleName = "control-text",
            VerticalAlignment = 0,
            LayoutMode = LayoutMode.Absolute,
            AbsoluteWidth  = width,
            AbsoluteHeight = height,
            IconName = icon,
            Cursor = Veldrid.Sdl2.SDL_SystemCursor.Hand,
        };

        void AddLinkIcon(Control contentRow, string icon, string url, float yOffset = 0, bool stretch = false)
        {
            // The box starts at 30 by 30, and unless stretch is set, one side is scaled by ratio =
            // icon height / width. A 20 by 10 icon has ratio 0.5, giving width 15 and height 30; a
            // 10 by 20 icon has ratio 2, giving width 30 and height 15.
            var path = WorldCreator3.UI.Skin.UIContent.GetIcon(icon);
            var ratio = path.Bounds.Height / path.Bounds.Width;

            float maxWidth = 30;
            float maxHeight = 30;
            if (!stretch)
            {
                if (ratio < 1)
                    maxWidth *= ratio;
                else
                    maxHeight /= ratio;
            }
            
            var button = contentRow.AddGet(new Control()
            {
                StyleName = "control-text",
                VerticalAlignment = 0,
                LayoutMode = LayoutMode.Absolute,
                AbsoluteWidth = maxWidth,
                AbsoluteHeight = maxHeight,
                Margin = new Margin(30, yOffset, 0, 0),
                IconName = icon,
                Cursor = Veldrid.Sdl2.SDL_SystemCursor.Hand,

            });
            // url is captured per call, so each button opens its own address.
            button.OnClick += (c, e) => WorldCreator3.Util.Platform.OS.OpenLink(url);

        }
    }
}
