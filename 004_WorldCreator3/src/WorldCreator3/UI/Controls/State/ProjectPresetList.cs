/*
 * Builds a popup list of preset folders and their files from a PresetDirectory, in one of two
 * modes fixed at construction. In the non-editable mode a search box filters a flat list of every
 * file, clicking a file raises OnSelected and closes the popup, and hovering a file raises
 * OnHoverEnter. In the editable mode folders and files can be dragged onto the delete box, new
 * folders can be added, and each folder panel gets save and import buttons. SetValues must be
 * called to fill the list, and it is called again after every change on disk. Hovering a folder
 * name attaches that folder's file panel next to the folder column, and the drag handlers share
 * the drag fields with a render callback on the first canvas.
 */
using System.Collections.Generic;
using System;
using WorldCreator3.UI.Editor;
using WorldCreator3.Settings;
using WorldCreator3.Util.Platform;
using WorldCreator3.Util;
using WorldCreator3.Properties;
using System.IO;
using WorldCreator3.Core.Types;
using WorldCreator3.Util.Extensions;
using TextInput;
using LabelControls;

namespace WorldCreator3.UI.Controls.State
{
    public sealed class ProjectPresetList : Control
    {
        /// <summary>
        /// Root whose Directories are listed; it is set by SetValues and rescanned with
        /// UpdateFolders after every save, import, add or delete.
        /// </summary>
        private PresetDirectory presetDirectory;
        /// <summary>
        /// Only created in the non-editable mode and null otherwise; holds every file of every
        /// folder, shown only while the search has terms.
        /// </summary>
        private Control allFoldersList;
        private Control foldersList;
        /// <summary>
        /// Horizontal row holding foldersList and, after a folder is hovered, that folder's file
        /// panel.
        /// </summary>
        private Control preAddControl;
        /// <summary>
        /// Only created in the editable mode; SetValues appends it after the last folder entry.
        /// </summary>
        private TextInputButton addControl;
        /// <summary>
        /// Only created in the non-editable mode; ClearText uses it without a check, so call
        /// ClearText only on a non-editable list.
        /// </summary>
        private TextBox searchField;
        /// <summary>
        /// Receives the full file path chosen through a folder's save button.
        /// </summary>
        private Action<string> saveAction;
        private bool editable;

        /// <summary>
        /// Raised with the Tag of the clicked file control, after the current event has been
        /// handled.
        /// </summary>
        public event Action<object> OnSelected;



        public ProjectPresetList(bool editable, Action<string> saveAction)
        {
            this.saveAction = saveAction;
            this.editable = editable;
            LayoutMode = LayoutMode.Shrink;
            LayoutDirection = LayoutDirection.Vertical;
            Selectable = true;
            if (!editable)
            {
                searchField = AddGet<TextBox>(new TextBox("Search..") { HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 100f });
                ClearText();
                searchField.AddTextChanged(TextChanged);
                // Focus is handed to the search field in a deferred call rather than inside the
                // focus event itself.
                OnFocus += _ => _.Canvas.DeferEvent(() => searchField.Focus());
            }

            preAddControl = AddGet<Control>(new() { HorizontalLayoutMode = LayoutMode.Shrink, VerticalLayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Horizontal });
            foldersList = new Control();
            foldersList.StyleName = "basepp";
            foldersList.HorizontalLayoutMode = LayoutMode.Shrink;
            foldersList.VerticalLayoutMode = LayoutMode.Shrink;
            foldersList.LayoutDirection = LayoutDirection.Vertical;
            preAddControl.Add(foldersList);

            if (editable)
            {
                // Input is only accepted when the root directory allows a folder of that name;
                // before SetValues there is no root and every name is refused.
                addControl = new TextInputButton(Strings.Button_AddFolder, (v) => presetDirectory?.CanAddFolder(v) ?? false);
                addControl.SetAction(AddButtonClicked);
                addControl.OnThisOrChildFocusLost += _ => addControl.SetEditing(false);
            }
            else
            {
                allFoldersList = AddGet<Control>(new());
                allFoldersList.StyleName = "baser";
                allFoldersList.HorizontalLayoutMode = LayoutMode.Shrink;
                allFoldersList.VerticalLayoutMode = LayoutMode.Shrink;
                allFoldersList.LayoutDirection = LayoutDirection.Vertical;
                // Starts disabled; UpdateFilter enables it only while the search text holds at
                // least one term.
                allFoldersList.Enabled = false;
                allFoldersList.ClipContent = true;
            }
        }

        public void ClearText()
        {
            searchField.ReplaceText("", false);
            searchField.Focus();
        }

        /// <summary>
        /// Every change refilters, whether or not the user typed it.
        /// </summary>
        private void TextChanged(string previousText, string currentText, bool byUser)
        {
            UpdateFilter(currentText);
        }

        private void UpdateFilter(string currentText)
        {
            // Terms are split on spaces with empty ones dropped, so "  rock  cliff " gives "rock"
            // and "cliff", and whitespace-only text gives none and returns to the folder view.
            var spl = currentText.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (spl.Length == 0)
            {
                preAddControl.Enabled = true;
                allFoldersList.Enabled = false;
            }
            else
            {
                preAddControl.Enabled = false;
                allFoldersList.Enabled = true;
                // An entry stays enabled only if its text contains every term, ignoring case; each
                // term can only turn it off.
                foreach (var folder in allFoldersList)
                {
                    folder.Enabled = true;
                    foreach (var splItem in spl)
                    {
                        // Falls back to the "FilterText" custom property when the control has no
                        // Text. For example "Rocks | Cliff" stays enabled for "roc cli" and is
                        // disabled for "sand".
                        var folderText = folder.Text ?? folder.GetCustomProperty("FilterText", true) as string;
                        folder.Enabled = folder.Enabled && folderText != null && folderText.Contains(splItem, StringComparison.InvariantCultureIgnoreCase);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a folder's save button; the directory parameter is only used to validate the
        /// typed file name.
        /// </summary>
        private Control CreateSaveButton(PresetDirectory directory)
        {
            var button = new TextInputButton(Strings.Button_SavePreset, (v) => directory?.CanAddFile(v) ?? false);
            button.SetAction(s =>
            {
                try
                {
                    // The target folder is read from the button's parent Tag, which is the
                    // folder's file panel once SetValues has added the button to it; otherwise the
                    // thrown exception is logged.
                    var targetPath = (button?.Parent?.Tag as PresetDirectory)?.GetFilePath(s) ?? throw new Exception("Not a valid preset folder");
                    saveAction.Invoke(targetPath);
                    // The root is rescanned and the popup closed, so the list is rebuilt the next
                    // time it is filled.
                    presetDirectory.UpdateFolders(presetDirectory.Info);
                    Canvas?.ShowPopup(null, null);
                }
                catch (Exception e)
                {
                    Logger.Log("Could not save preset", e, LogType.Error);
                }
            });
            button.OnThisOrChildFocusLost += _ => button.SetEditing(false);
            return button;
        }

        private Control CreateImportButton(PresetDirectory directory)
        {
            var button = new TitleLabel(Strings.Button_ImportPresets);
            button.OnClick += (_, _) =>
            {
                // Only files with the folder's extension are offered, and the chosen folder is
                // remembered through the ref argument.
                if (FileDialog.OpenFiles(ref WorldCreator.User.PresetImportFolder, out var paths, new FileDialog.Filter(Strings.Property_Preset, "*" + directory.Extension)))
                {
                    foreach (var path in paths)
                    {
                        try
                        {
                            // A file with the same name is overwritten; a failed copy is logged
                            // and the remaining files are still copied.
                            File.Copy(path, directory.Info.FullName + Path.DirectorySeparatorChar + Path.GetFileName(path), true);
                        }
                        catch (Exception e)
                        {
                            Logger.Log("Could not import preset", e, LogType.Error);
                        }
                    }
                    presetDirectory.UpdateFolders(presetDirectory.Info);
                    Canvas?.ShowPopup(null, null);
                }
            };
            return button;
        }

        /// <summary>
        /// Rebuilds every entry from scratch, deleting the old controls first.
        /// </summary>
        public void SetValues(PresetDirectory presetDirectory)
        {
            this.presetDirectory = presetDirectory;
            allFoldersList?.ClearAndDelete();
            foldersList.ClearAndDelete();

            string folderWithMaxWidthName = "";
            foreach (var folder in presetDirectory.Directories)
            {
                // Assembly resource folders are left out of the editable list, so they cannot be
                // dragged or saved into.
                if (editable && folder.IsAssemblyResourceFolder)
                    continue;
                var fe = foldersList.AddGet<Control>(new Control() { StyleName = "baser", HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Content, Text = folder.Info.Name, Selectable = true, Tag = folder, DragEnabled = true });
                if (editable)
                {
                    fe.OnDragStart += FileDragStart;
                    fe.OnDragging += FileDragging;
                    fe.OnDragEnd += FileDragEnd;
                }

                // The longest folder name feeds the width placeholder added after the loop.
                if (fe.Text.Length > folderWithMaxWidthName.Length)
                    folderWithMaxWidthName = fe.Text;

                // The folder's file panel is not added to the tree here; FolderTextMouseEnter
                // attaches it when the folder name is hovered.
                var ff = new Control() { StyleName = "base", HorizontalLayoutMode = LayoutMode.Shrink, VerticalLayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Vertical, Tag = folder, HorizontalAlignment = 1 };
                fe.OnMouseEnter += (_, _) => FolderTextMouseEnter(fe, ff);
                ff.OnMouseLeave += FolderMouseLeave;
                var fileWithMaxWidthName = "";
                // Files are added to both the flat search list and the folder's panel; the flat
                // list is null in the editable mode and is skipped.
                foreach (var c in new Control?[] { allFoldersList, ff })
                {
                    if (c is null)
                    {
                        continue;
                    }

                    foreach (var file in folder.Files)
                    {
                        // For folder "Rocks" and file "Cliff" the flat list shows "Rocks | Cliff"
                        // so search can match the folder name, while the panel shows "Cliff".
                        var f = c == allFoldersList ? folder.Info.Name + " | " + file.Name : file.Name;
                        var filec = c.AddGet<Control>(file.CreateControl(f));
                        if (editable)
                        {
                            filec.OnDragStart += FileDragStart;
                            filec.OnDragging += FileDragging;
                            filec.OnDragEnd += FileDragEnd;
                        }

                        if (f.Length > fileWithMaxWidthName.Length)
                            fileWithMaxWidthName = f;

                        // Only the non-editable list selects on click and reports hovering.
                        if (!editable)
                        {
                            filec.OnMouseDown += FileMouseDown;
                            filec.OnMouseEnter += PresetMouseEnter;
                        }
                    }


                    //A placeholder control to define the minimal width
                    c.AddGet<Control>(new Control() { StyleName = "basem", HorizontalLayoutMode = LayoutMode.Content, VerticalLayoutMode = LayoutMode.Absolute, Text = fileWithMaxWidthName, MinWidth = 100f, AbsoluteHeight = 0 });
                }
                // Save and import buttons go after the files and their placeholder, so they sit at
                // the bottom of the panel.
                if (editable)
                {
                    ff.Add(CreateSaveButton(folder));
                    ff.Add(CreateImportButton(folder));
                }
            }

            // A zero-height entry with the longest folder name keeps the folder column at least
            // that wide.
            foldersList.Add(new Control() { StyleName = "baser", HorizontalLayoutMode = LayoutMode.Content, VerticalLayoutMode = LayoutMode.Absolute, Text = folderWithMaxWidthName, MinWidth = 100f, AbsoluteHeight = 0 });
            if (editable)
                foldersList.Add(addControl);
        }

        private void AddButtonClicked(string name)
        {
            try
            {
                // After the folder is created the input closes, the root is rescanned and the
                // whole list is rebuilt; any failure is only logged.
                presetDirectory.Info.CreateSubdirectory(name);
                addControl.SetEditing(false);
                presetDirectory.UpdateFolders(presetDirectory.Info);
                SetValues(presetDirectory);
            }
            catch (Exception e)
            {
                Logger.Log("Could not add folder", e, LogType.Error);
            }
        }

        /// <summary>
        /// The file panel currently attached to preAddControl, or null before the first hover.
        /// </summary>
        private Control currentFolderPreviewControl;
        private void FolderMouseLeave(Control arg1, InputEvent arg2)
        {
            OnHoverLeave?.Invoke();
        }

        public System.Action<object> OnHoverEnter;
        public System.Action OnHoverLeave;

        private void PresetMouseEnter(Control arg1, InputEvent arg2)
        {
            OnHoverEnter?.Invoke(arg1.Tag);
        }

        /// <summary>
        /// Only one file panel is shown at a time, so the previous one is removed before the new
        /// one is attached.
        /// </summary>
        private void FolderTextMouseEnter(Control folderText, Control folderFiles)
        {
            if (currentFolderPreviewControl != null)
                preAddControl.Remove(currentFolderPreviewControl);
            currentFolderPreviewControl = folderFiles;
            preAddControl.Add(currentFolderPreviewControl);
            // The panel is pushed down by the entry's offset within the folder column: an entry 40
            // pixels below the column top gives a top margin of 40, lining the panel up with it.
            float heightDiff = (folderText.GlobalBounds.Top - folderText.Parent.GlobalBounds.Top);
            currentFolderPreviewControl.Margin = new Margin(0, heightDiff, 0, 0);
        }

        /// <summary>
        /// The ghost rendering stops on every drag end; deletion only happens when the drop point
        /// is inside the delete box.
        /// </summary>
        private void FileDragEnd(Control arg1, InputEvent arg2)
        {
            WorldCreator.UIManager.Canvases[0].OnAfterControlsRender -= RenderDragDelete;
            if (WorldCreator.IsInsideDeleteBox(dragEndPos))
            {
                if (arg1.Tag is PresetDirectory pd)
                {
                    // A folder with content needs confirmation; an empty one is deleted at once.
                    if (pd.HasContent())
                        WorldCreator.UIManager.Canvases[0].ShowDialog(UI.Editor.UIDialog.CreateOkCancel(Strings.Question_DeleteFolder, delete =>
                        {
                            if (delete.DialogResult == UI.Editor.UIDialog.DialogResult.Ok)
                                DeleteItem();
                        }));
                    else
                        DeleteItem();

                    void DeleteItem()
                    {
                        pd.Delete();
                        presetDirectory.UpdateFolders(presetDirectory.Info);
                        SetValues(presetDirectory);
                    }
                }
                else if (arg1.Tag is PresetFile pf)
                {
                    // A file always needs confirmation before it is deleted.
                    WorldCreator.UIManager.Canvases[0].ShowDialog(UI.Editor.UIDialog.CreateOkCancel(Strings.Question_DeleteFile, delete =>
                    {
                        if (delete.DialogResult == UI.Editor.UIDialog.DialogResult.Ok)
                        {
                            pf.Delete();
                            presetDirectory.UpdateFolders(presetDirectory.Info);
                            SetValues(presetDirectory);
                        }
                    }));
                }
            }
        }
        private System.Numerics.Vector2 dragEndPos;

        /// <summary>
        /// Keeps the latest mouse position for the drop check and the ghost rendering.
        /// </summary>
        private void FileDragging(Control arg1, InputEvent arg2)
        {
            dragEndPos = arg2.MousePosition;
        }
        RectF dragRect;
        System.Numerics.Vector2 averageDragOffset;

        /// <summary>
        /// Both positions start at the press point, so the ghost first appears exactly over the
        /// dragged entry.
        /// </summary>
        private void FileDragStart(Control arg1, InputEvent arg2)
        {
            WorldCreator.UIManager.Canvases[0].OnAfterControlsRender += RenderDragDelete;
            dragRect = arg1.GlobalBounds;
            dragEndPos = averageDragOffset = arg2.MousePosition;
        }

        /// <summary>
        /// Draws the dragged entry's bounds moved by the mouse travel: pressing at (100, 50) and
        /// moving to (130, 80) shifts it by (30, 30). It is half-transparent red over the delete
        /// box, otherwise the user's highlight colour.
        /// </summary>
        private void RenderDragDelete(UIRenderInfo info)
        {
            var inside = WorldCreator.IsInsideDeleteBox(dragEndPos);
            var r = dragRect;
            r.Position += dragEndPos - averageDragOffset;
            var c = WorldCreator.User.Highlight;
            using var p = new SkiaSharp.SKPaint() { Color = inside ? new SkiaSharp.SKColor(255, 0, 0, 128) : new SkiaSharp.SKColor(c.Red, c.Green, c.Blue, 128) };
            info.Canvas.DrawRect(r.ToSkiaRect(), p);
            WorldCreator.DrawDeleteBox(dragEndPos);
        }

        /// <summary>
        /// The event is consumed at once, while selection and closing happen in a deferred call on
        /// the canvas captured here.
        /// </summary>
        private void FileMouseDown(Control arg1, InputEvent arg2)
        {
            arg2.Use();
            arg2.Delete();
            UICanvas cv = Canvas;
            cv.DeferEvent(() =>
            {
                OnSelected?.Invoke((arg1).Tag);
                cv?.ShowPopup(null, null);
            });
        }
    }
}
