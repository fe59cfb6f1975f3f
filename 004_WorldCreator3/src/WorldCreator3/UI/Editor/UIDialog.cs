/*
 * Builds dialog controls for the editor UI and draws the blurred backdrops behind them. Each
 * Create method returns a root Control centred in its parent, holding a question or settings panel
 * and a button bar. Button handlers report a result through the caller's callback and then queue
 * removal of the root on its canvas. An OnRemoved handler reports Cancel if the dialog goes away
 * any other way. Most closing buttons detach that handler before queuing removal so the callback
 * fires once, while the text field's Cancel button leaves it attached so removal delivers the
 * Cancel.
 */
using System;
using System.IO;

using SkiaSharp;

using App.Editing;

using WorldCreator;

using WorldCreator3.Properties;
using WorldCreator3.Settings;
using WorldCreator3.UI.Controls;


namespace WorldCreator3.UI.Editor
{
    /// <summary>
    /// Each call builds a fresh control tree, so dialogs share nothing except
    /// User.RawImportSettings and the renderer surface.
    /// </summary>
    public static class UIDialog
    {
        /// <summary>
        /// Has the shape of an OnBeforeRenderControl handler. It draws the whole current surface,
        /// blurred and then desaturated, so the dialog sits over a grey, softened copy of what was
        /// behind it.
        /// </summary>
        public static void GreyBackground(UIRenderInfo info, Control control)
        {
            using (SKPaint paint = new SKPaint())
            {
                // Copies the device clip bounds into a float rect, which limits the blur to the
                // visible area.
                SKRect r = new SKRect(info.Canvas.DeviceClipBounds.Left, info.Canvas.DeviceClipBounds.Top, info.Canvas.DeviceClipBounds.Right, info.Canvas.DeviceClipBounds.Bottom);

                // The blur is the input of the colour filter, so pixels are blurred first and then
                // greyed. Each colour channel becomes 0.21R+0.72G+0.07B, and alpha passes through
                // unchanged. Because the weights sum to 1, white stays white, and pure green
                // becomes 0.72 in every channel.
                paint.ImageFilter = SKImageFilter.CreateColorFilter(SKColorFilter.CreateColorMatrix(new float[]
                {
                    0.21f, 0.72f, 0.07f, 0, 0,
                    0.21f, 0.72f, 0.07f, 0, 0,
                    0.21f, 0.72f, 0.07f, 0, 0,
                    0, 0, 0, 1, 0
                }), SKImageFilter.CreateBlur(5, 5, SKShaderTileMode.Clamp, null, new SKImageFilter.CropRect(r)));

                // Captures the renderer surface's current contents. The image is disposed as soon
                // as it has been drawn.
                using (SKImage backgroundImage = WorldCreator.SkiaRenderer.Surface.Snapshot())
                {
                    // Drawn at (0,0) with no destination rect, so the snapshot maps pixel for
                    // pixel onto the canvas.
                    info.Canvas.DrawImage(backgroundImage, 0, 0, paint);
                }
            }
        }

        /// <summary>
        /// Blurs only region r of the current surface and draws it back into r inside a rounded
        /// rectangle with corner radius rad. blurStrength is used as both the horizontal and the
        /// vertical sigma.
        /// </summary>
        public static void BlurBackground(UIRenderInfo info, SKRectI r, float rad, float blurStrength)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.ImageFilter = SKImageFilter.CreateBlur(blurStrength, blurStrength, SKShaderTileMode.Clamp, null, new SKImageFilter.CropRect(r));

                // Snapshot(r) gives an image the size of r, which DrawImage places back onto r, so
                // the blurred pixels land where they came from.
                using (SKImage backgroundImage = WorldCreator.SkiaRenderer.Surface.Snapshot(r))
                {
                    // Save and Restore scope the clip so that later drawing on this canvas is not
                    // limited to the rounded rect. The final true turns on anti-aliased clip
                    // edges.
                    info.Canvas.Save();
                    info.Canvas.ClipRoundRect(new SKRoundRect(r, rad), SKClipOperation.Intersect, true);
                    info.Canvas.DrawImage(backgroundImage, r, paint);
                    info.Canvas.Restore();
                }
            }
        }

        /// <summary>
        /// Returns a childless control that fills its parent in both directions, with no callback
        /// and no backdrop.
        /// </summary>
        public static Control CreateEmpty()
        {
            Control main = new Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Fill,
            };

            return main;
        }

        /// <summary>
        /// Edits User.RawImportSettings and checks them against the file at path. Whether the
        /// outcome is OK, Cancel or removal, the callback receives the result paired with
        /// User.RawImportSettings as it is at that moment.
        /// </summary>
        public static Control CreateRawImport(string path, Action<(DialogResult result, RawImportSettings settings)> callback)
        {
            Control main = new Control()
            {
                HorizontalLayoutMode = LayoutMode.Shrink,
                VerticalLayoutMode = LayoutMode.Shrink,

                Alignment = Alignment.Center,

                LayoutDirection = LayoutDirection.Vertical,
                Padding = new Margin(20, 10),

                StyleName = "SkiaControl"
            };

            // The greyed snapshot is drawn before the dialog itself, so it forms the backdrop. The
            // other Create methods hook it the same way.
            main.OnBeforeRenderControl += GreyBackground;

            main.Add(new Control()
            {
                StyleName = "TextControl",
                LayoutMode = LayoutMode.Content,
                Text = Strings.RawImport_Convert,
                HorizontalAlignment = 0
            });

            Control converterSettingsControl = main.AddGet(new Control()
            {
                VerticalLayoutMode = LayoutMode.Shrink,
                HorizontalLayoutMode = LayoutMode.Absolute,
                AbsoluteWidth = 240,
                LayoutDirection = LayoutDirection.Vertical,
                Margin = new Margin(0, 10, 0, 5),
            });

            // Builds editors for the RawImportSettings type into the settings panel and reads
            // their target through the User.RawImportSettings getter. The callback later reports
            // that same getter's value.
            UIBuilder.BuildUI(converterSettingsControl, typeof(RawImportSettings), null, new UIPropertyInfo(() => User.RawImportSettings), PropertyChangedType.Nothing);

            // Added after the generated editors, so it sits below them. It starts empty and gets
            // text only from a failed OK check.
            Control warning = converterSettingsControl.AddGet(new Control()
            {
                StyleName = "TextControl",
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Absolute,
                AbsoluteHeight = 15,
                Margin = new Margin(0, 10, 0, 0),
            });

            Control buttonBar = main.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Horizontal,
                Margin = new Margin(0, 5, 0, 0),
                HorizontalAlignment = 0
            });

            // Reports Cancel when the dialog is removed without a button, for example by its
            // parent. The buttons detach this handler before removing the dialog so the callback
            // is not called twice.
            Action<Control> onRemoved = (removed) =>
            {
                callback((DialogResult.Cancel, User.RawImportSettings));
            };

            buttonBar.AddGet(new Control()
            {
                StyleName = "ButtonControl",
                LayoutMode = LayoutMode.Content,
                Text = Strings.Dialog_Cancel
            }).OnClick += (c, e) =>
            {
                // Calls back before the removal is queued. Detaching onRemoved in between keeps
                // the later removal from reporting Cancel a second time.
                callback((DialogResult.Cancel, User.RawImportSettings));
                main.OnRemoved -= onRemoved;
                // Removal is queued on the canvas instead of being done inside the click handler.
                // With no canvas, nothing is queued and the dialog stays.
                main.Canvas?.DeferEvent(() => main.Remove());
            };

            buttonBar.AddGet(new Control()
            {
                StyleName = "ButtonControl",
                Margin = new Margin(25, 0, 0, 0),
                LayoutMode = LayoutMode.Content,
                Text = Strings.Dialog_Ok
            }).OnClick += (c, e) =>
            {
                // Rejects a missing file or one shorter than the byte count the settings expect.
                // For example, if GetFileSize() returns 2048 and the file has 1000 bytes, the
                // warning shows, no callback runs and the dialog stays open for the user to adjust
                // the settings.
                FileInfo info = new FileInfo(path);

                if (!info.Exists || info.Length < User.RawImportSettings.GetFileSize())
                {
                    warning.Text = Strings.RawImport_Warning_FileToSmall;
                }
                else
                {
                    callback((DialogResult.Ok, User.RawImportSettings));
                    main.OnRemoved -= onRemoved;
                    main.Canvas?.DeferEvent(() => main.Remove());
                }
            };

            main.OnRemoved += onRemoved;

            return main;
        }

        /// <summary>
        /// Asks for one line of text. OK hands the typed text to the callback, and any other way
        /// out reports Cancel with empty text.
        /// </summary>
        public static Control CreateTextField(string question, string text, Action<DialogInfo> callback, Func<string, bool> textChecker = null)
        {
            Control main = new Control()
            {
                HorizontalLayoutMode = LayoutMode.Shrink,
                VerticalLayoutMode = LayoutMode.Shrink,

                Alignment = Alignment.Center,

                LayoutDirection = LayoutDirection.Vertical,
                Padding = new Margin(20, 10),

                StyleName = "SkiaControl"
            };

            main.OnBeforeRenderControl += GreyBackground;

            main.Add(new Control()
            {
                StyleName = "TextControl",
                LayoutMode = LayoutMode.Content,
                Text = question,
                HorizontalAlignment = 0,
                Padding = new Margin(2)
            });

            // The input is built with four null arguments, has a fixed width of 150 and starts out
            // holding the given text.
            TextInput2 txt = main.AddGet(new TextInput2(null, null, null, null)
            {
                Margin = new Margin(0, 5, 0, 0),
                AbsoluteWidth = 150,
                HorizontalLayoutMode = LayoutMode.Absolute,
                HorizontalAlignment = 0,
                Text = text
            });

            // Installs the checker in a TextConverterString as the input's converter. OK acts only
            // while TextState.IsValueValid is true.
            if (textChecker != null)
                txt.TextState.Converter = new TextConverterString(textChecker);

            Action<Control> onRemoved = (removed) =>
            {
                DialogInfo removedInfo = new DialogInfo(DialogResult.Cancel, "");
                callback(removedInfo);
            };

            Control buttonBar = main.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Horizontal,
                Margin = new Margin(0, 5, 0, 0),
                HorizontalAlignment = 0
            });

            buttonBar.AddGet(new Control()
            {
                StyleName = "ButtonControl",
                LayoutMode = LayoutMode.Content,
                Text = Strings.Dialog_Cancel
            }).OnClick += (c, e) =>
            {
                // Cancel does not call back itself. Because onRemoved stays attached, the queued
                // removal delivers the Cancel.
                main.Canvas.DeferEvent(() =>
                {
                    main.Remove();
                });
            };

            buttonBar.AddGet(new Control()
            {
                StyleName = "ButtonControl",
                Margin = new Margin(25, 0, 0, 0),
                LayoutMode = LayoutMode.Content,
                Text = Strings.Dialog_Ok
            }).OnClick += (c, e) =>
            {
                // While the value is invalid, OK does nothing: there is no callback and the dialog
                // stays open.
                if (txt.TextState.IsValueValid)
                {
                    DialogInfo info = new DialogInfo(DialogResult.Ok, txt.Text);
                    callback(info);

                    // The callback may call Abort on the info to keep the dialog open. In that
                    // case onRemoved stays attached, so a later removal still reports Cancel.
                    if (!info.WasAborted)
                    {
                        main.OnRemoved -= onRemoved;
                        main.Canvas?.DeferEvent(() => main.Remove());
                    }
                }
            };

            // Focusing the input and selecting all of its text once the dialog is added lets
            // typing replace the initial text straight away.
            main.OnAdd += (control) =>
            {
                txt.Focus();
                txt.TextState.SelectAll();
            };

            main.OnRemoved += onRemoved;

            return main;
        }

        /// <summary>
        /// Two-button confirmation. Both buttons let the callback veto closing through Abort, and
        /// removal from outside reports Cancel.
        /// </summary>
        public static Control CreateOkCancel(string question, Action<DialogInfo> callback)
        {
            Control main = new Control()
            {
                HorizontalLayoutMode = LayoutMode.Shrink,
                VerticalLayoutMode = LayoutMode.Shrink,

                Alignment = Alignment.Center,

                LayoutDirection = LayoutDirection.Vertical,
                Padding = new Margin(20, 10),

                StyleName = "SkiaControl"
            };

            main.OnBeforeRenderControl += GreyBackground;

            main.Add(new Control()
            {
                StyleName = "TextControl",
                LayoutMode = LayoutMode.Content,
                Text = question,
                HorizontalAlignment = 0,
            });

            Control buttonBar = main.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Horizontal,
                Margin = new Margin(0, 5, 0, 0),
                HorizontalAlignment = 0
            });

            Action<Control> onRemoved = (removed) =>
            {
                DialogInfo removedInfo = new DialogInfo(DialogResult.Cancel, "");
                callback(removedInfo);
            };

            buttonBar.AddGet(new Control()
            {
                StyleName = "ButtonControl",
                LayoutMode = LayoutMode.Content,
                Text = Strings.Dialog_Cancel
            }).OnClick += (c, e) =>
            {
                DialogInfo info = new DialogInfo(DialogResult.Cancel, "");
                callback(info);

                if (!info.WasAborted)
                {
                    main.OnRemoved -= onRemoved;
                    main.Canvas?.DeferEvent(() => main.Remove());
                }
            };

            buttonBar.AddGet(new Control()
            {
                StyleName = "ButtonControl",
                Margin = new Margin(25, 0, 0, 0),
                LayoutMode = LayoutMode.Content,
                Text = Strings.Dialog_Ok
            }).OnClick += (c, e) =>
            {
                DialogInfo info = new DialogInfo(DialogResult.Ok, "");
                callback(info);

                if (!info.WasAborted)
                {
                    main.OnRemoved -= onRemoved;
                    main.Canvas?.DeferEvent(() => main.Remove());
                }
            };

            main.OnRemoved += onRemoved;

            return main;
        }

        /// <summary>
        /// Single-button notice. Removal without a click still reports Cancel, so callers get
        /// either Ok or Cancel.
        /// </summary>
        public static Control CreateOk(string question, Action<DialogInfo> callback)
        {
            Control main = new Control()
            {
                HorizontalLayoutMode = LayoutMode.Shrink,
                VerticalLayoutMode = LayoutMode.Shrink,

                Alignment = Alignment.Center,

                LayoutDirection = LayoutDirection.Vertical,
                Padding = new Margin(20, 10),

                StyleName = "SkiaControl"
            };

            main.OnBeforeRenderControl += GreyBackground;

            main.Add(new Control()
            {
                StyleName = "TextControl",
                LayoutMode = LayoutMode.Content,
                Text = question,
                HorizontalAlignment = 0,
            });

            Control buttonBar = main.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Horizontal,
                Margin = new Margin(0, 5, 0, 0),
                HorizontalAlignment = 0
            });

            Action<Control> onRemoved = (removed) =>
            {
                DialogInfo removedInfo = new DialogInfo(DialogResult.Cancel, "");
                callback(removedInfo);
            };

            // Keeps the 25-unit left margin even though OK is the only button in the bar.
            buttonBar.AddGet(new Control()
            {
                Margin = new Margin(25, 0, 0, 0),
                StyleName = "ButtonControl",
                LayoutMode = LayoutMode.Content,
                Text = Strings.Dialog_Ok
            }).OnClick += (c, e) =>
            {
                DialogInfo info = new DialogInfo(DialogResult.Ok, "");
                callback(info);

                if (!info.WasAborted)
                {
                    main.OnRemoved -= onRemoved;
                    main.Canvas?.DeferEvent(() => main.Remove());
                }
            };

            main.OnRemoved += onRemoved;

            return main;
        }

        /// <summary>
        /// Three-way choice in which each button reports its own result and can be kept open by
        /// Abort. Unlike the other dialogs here, its buttons set DiscardInput.
        /// </summary>
        public static Control CreateYesNoCancel(string question, Action<DialogInfo> callback)
        {
            Control main = new Control()
            {
                HorizontalLayoutMode = LayoutMode.Shrink,
                VerticalLayoutMode = LayoutMode.Shrink,

                Alignment = Alignment.Center,

                LayoutDirection = LayoutDirection.Vertical,
                Padding = new Margin(20, 10),

                StyleName = "SkiaControl"
            };

            main.OnBeforeRenderControl += GreyBackground;

            main.Add(new Control()
            {
                StyleName = "TextControl",
                LayoutMode = LayoutMode.Content,
                Text = question,
                HorizontalAlignment = 0,
            });

            Control buttonBar = main.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Horizontal,
                Margin = new Margin(0, 5, 0, 0),
                HorizontalAlignment = 0
            });

            Action<Control> onRemoved = (removed) =>
            {
                DialogInfo removedInfo = new DialogInfo(DialogResult.Cancel, "");
                callback(removedInfo);
            };

            buttonBar.AddGet(new Control()
            {
                StyleName = "ButtonControl",
                LayoutMode = LayoutMode.Content,
                DiscardInput = true,
                Text = Strings.Dialog_Yes
            }).OnClick += (c, e) =>
            {
                DialogInfo info = new DialogInfo(DialogResult.Yes, "");
                callback(info);

                if (!info.WasAborted)
                {
                    main.OnRemoved -= onRemoved;
                    main.Canvas?.DeferEvent(() => main.Remove());
                }
            };

            buttonBar.AddGet(new Control()
            {
                StyleName = "ButtonControl",
                Margin = new Margin(25, 0, 0, 0),
                LayoutMode = LayoutMode.Content,
                DiscardInput = true,
                Text = Strings.Dialog_No
            }).OnClick += (c, e) =>
            {
                DialogInfo info = new DialogInfo(DialogResult.No, "");
                callback(info);

                if (!info.WasAborted)
                {
                    main.OnRemoved -= onRemoved;
                    main.Canvas?.DeferEvent(() => main.Remove());
                }
            };

            buttonBar.AddGet(new Control()
            {
                StyleName = "ButtonControl",
                LayoutMode = LayoutMode.Content,
                Margin = new Margin(25, 0, 0, 0),
                DiscardInput = true,
                Text = Strings.Dialog_Cancel
            }).OnClick += (c, e) =>
            {
                DialogInfo info = new DialogInfo(DialogResult.Cancel, "");
                callback(info);

                if (!info.WasAborted)
                {
                    main.OnRemoved -= onRemoved;
                    main.Canvas?.DeferEvent(() => main.Remove());
                }
            };

            main.OnRemoved += onRemoved;

            return main;
        }


        /// <summary>
        /// The object passed to callbacks. Its result and text are fixed, and the callback calls
        /// Abort to stop a button from closing the dialog. Infos built by onRemoved are never
        /// checked for Abort, since removal has already happened.
        /// </summary>
        public class DialogInfo
        {
            public readonly DialogResult DialogResult;

            public readonly string Text;

            public bool WasAborted { get; private set; }

            /// <summary>
            /// Returns true, the value of the assignment. Calling it again changes nothing.
            /// </summary>
            public bool Abort() => WasAborted = true;

            public DialogInfo(DialogResult result, string text)
            {
                DialogResult = result;
                Text = text;
            }
        }

        /// <summary>
        /// Cancel also serves as the result for a dialog removed without any button.
        /// </summary>
        public enum DialogResult
        {
            Ok,
            Cancel,
            Yes,
            No,
        }
    }
}
