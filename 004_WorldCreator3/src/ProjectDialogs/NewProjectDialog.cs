/*
 * Builds a full-screen modal control with a centred, background-blurring panel where the user
 * names a project, picks its type and saves it. The type choice writes into a captured local
 * `ProjectKind`, which the save button's handler reads when the user clicks. Folder projects get
 * their own directory with a .wcp file named after it, and other types go through a save-file
 * dialog. Clicking outside the panel, the title-bar button or F1 removes the dialog.
 */
using System.IO;
using WorldCreator3;
using WorldCreator3.Properties;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Editor;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Platform;
using static WorldCreator3.UI.Editor.UIDialog;
using IO = System.IO.Path;
using InputKey = Veldrid.Sdl2.SDL_Keycode;
using TextBox = TextInput.TextBox;

namespace ProjectDialogs {
	using WorldCreator = WorldCreator3.WorldCreator;

	class NewProjectDialog : Control {
		public NewProjectDialog() {
			// Declared as null before assignment so the panel's own draw lambda can capture the
			// variable and read its bounds after it is created.
			Control DialogPanel = null;
			// The panel is centred on the dialog, which covers the screen.
			LayoutDirection = LayoutDirection.None;
			DialogPanel = AddGet<Control>(new Control {
				HorizontalLayoutMode = LayoutMode.Absolute,
				VerticalLayoutMode = LayoutMode.Content,
				AbsoluteWidth = 500,
				Alignment = Alignment.Center,

				LayoutDirection = LayoutDirection.Vertical,
				OnDrawAfter = (i, c) => {
					SkiaSharp.SKRect sr = DialogPanel.GlobalBounds.ToSkiaRect();
					// The float bounds are truncated to ints for the integer rectangle passed to
					// the blur.
					BlurBackground(i, new SkiaSharp.SKRectI((int)sr.Left, (int)sr.Top, (int)sr.Right, (int)sr.Bottom), 5, 100);
				}
			});
			StringView labelName = DialogPanel.AddGet<ComplexStringView>(new ComplexStringView(WorldCreator3.Properties.Strings.Label_Name, "TextBoxTitle"));
			TextBox NameBox = DialogPanel.AddGet<TextBox>();
			ValueWidget<ProjectType> vw = DialogPanel.AddGet<TypeChoice>();
			Control cancel = DialogPanel.AddGet<TextButton>(new TextButton {
				Text = Strings.Action_Cancel,
				AbsoluteWidth = 100,
				OnMouseDown = (c, e) => {
					RemoveAndDelete();
				}
			});
			ProjectType ProjectKind = ProjectType.World;
			// This button is disabled until Folder is chosen, because `ProjectKind` starts as
			// World.
			cancel.Enabled = false;
			vw.Value = ProjectKind;
			// The widget reads the captured local and the update action below writes it, so the
			// save handler always sees the last chosen type.
			vw.AttachData(() => ProjectKind);
			vw.AttachUpdateAction((o) => {
				ProjectKind = (ProjectType)o;
				// Choosing Folder enables this button and moves focus to the name box with its
				// text selected; any other type disables it.
				cancel.Enabled = ProjectKind == ProjectType.Folder;
				if (cancel.Enabled) {
					NameBox.Focus();
					NameBox.SelectAll();
				}
			});
			DialogPanel.AddGet<Control>();
			DialogPanel.AddGet<TextButton>(new TextButton {
				Text = Strings.Action_Save,
				AbsoluteWidth = 100,
				OnMouseDown = (c, e) => {
					if(ProjectKind == ProjectType.Folder) {
						// A blank or whitespace name makes the click do nothing, since the name
						// becomes both the folder and the file name.
						if(string.IsNullOrWhiteSpace(NameBox.Text))return;
						if(FileDialog.SelectFolder(ref WorldCreator.User.ProjectSaveFolder, out string location)) {
							// Example: location "C:/Proj" and name "Alpha" give "C:/Proj/Alpha/",
							// and the project is saved as "C:/Proj/Alpha/Alpha.wcp".
							string projectDir = location + "/" + NameBox.Text + "/";
							if (Directory.Exists(projectDir)) {
								// For an existing folder, saving and closing happen only inside
								// the callback handed to `CheckForOverwrite`.
								WorldCreator.CheckForOverwrite(() => {
									// save new project
									WorldCreator.Properties.Save(projectDir + NameBox.Text + ".wcp", ProjectKind, true);
									RemoveAndDelete();
								});
							} else {
								Directory.CreateDirectory(projectDir);
								// save new project
								WorldCreator.Properties.Save(projectDir + NameBox.Text + ".wcp", ProjectKind, true);
								RemoveAndDelete();
							}
						}
					} else {
						string defaultName = IO.GetFileNameWithoutExtension(WorldCreator.ProjectPath);
						// With no current project path, the default becomes "NewProjectPackage"
						// for Package and "NewProjectWorld" for any other type.
						if(string.IsNullOrWhiteSpace(defaultName))defaultName = "NewProject" + (ProjectKind == ProjectType.Package ? "Package" : "World");
						if(FileDialog.SaveFile(ref WorldCreator.User.ProjectSaveFolder, defaultName, out var path, 
						                   new FileDialog.Filter(WorldCreator3.Properties.Strings.Description_WorldCreator3Project, ProjectKind == ProjectType.Package ? "wcpp" : "wcp"))) {
							// save new project
							WorldCreator.Properties.Save(path.Item1, ProjectKind, true);
							RemoveAndDelete();
						}
					}
				}
			});
			Control bg2 = DialogPanel.AddGet<Control>(new Control {
				HorizontalLayoutMode = LayoutMode.Fill,
				LayoutDirection = LayoutDirection.Horizontal,
				VerticalLayoutMode = LayoutMode.Shrink,
				VerticalAlignment = 0,
				OnMouseDown = (c, e) => {
					// Only presses outside the panel's global bounds close the dialog, so clicks
					// on the panel's own controls leave it open.
					if (!DialogPanel.GlobalBounds.Contains(e.MousePosition))RemoveAndDelete();
				}
			});
			bg2.AddGet<Control>(new Control {
				HorizontalLayoutMode = LayoutMode.Shrink,
				VerticalLayoutMode = LayoutMode.Content,
				VerticalAlignment = 0
			});
			bg2.AddGet<TitlebarButton>(new TitlebarButton(-1) {
				OnMouseDown = (c, e) => {
					RemoveAndDelete();
				}
			});
			bg2.AddGet<Control>();
			OnKey += (c, i) => {
				// Both key enums are cast to int to compare them, and removal is queued through
				// `DeferAction` rather than done inside the key handler.
				if((int)i.Key == (int)InputKey.K_F1 && i.KeyState == InputState.Down) WorldCreator.DeferAction(RemoveAndDelete);
			};
		}
	}
}
