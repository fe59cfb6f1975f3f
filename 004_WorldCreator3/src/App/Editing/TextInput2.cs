/*
 * A text box built from three children under a TextState: a text label, a placeholder label shown
 * only while the text is empty, and a 2-pixel cursor bar filling the height. Its TextState is
 * created with names for the text and cursor controls and reports text changes back here, where
 * only the placeholder visibility is updated; nothing is read from a data function.
 */
namespace App.Editing
{
    internal sealed class TextInput2 : WorldCreator3.UI.Control
    {
        private readonly WorldCreator3.UI.Control textControl;
        private readonly WorldCreator3.UI.Control placeholderControl;

		/// <summary>
		/// A cast on State; it throws if State has been replaced by something other than a
		/// TextState.
		/// </summary>
		public WorldCreator3.UI.Controls.State.TextState TextState => (WorldCreator3.UI.Controls.State.TextState)(this.State);

        public TextInput2([System.ComponentModel.Localizable(false)] string textboxStyle = null, [System.ComponentModel.Localizable(false)] string textStyle = null, [System.ComponentModel.Localizable(false)] string backgroundTextStyle = null, string placeholderText = null)
        {
            this.HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Fill;
            this.VerticalLayoutMode = WorldCreator3.UI.LayoutMode.Shrink;
            this.LayoutDirection = WorldCreator3.UI.LayoutDirection.None;
            // Clipping hides text that runs past the padded box.
            this.ClipContent = true;
            this.Padding = new WorldCreator3.UI.Margin(10f, 8f);
            this.Cursor = Veldrid.Sdl2.SDL_SystemCursor.IBeam;

            WorldCreator3.UI.Controls.State.TextState textState = new WorldCreator3.UI.Controls.State.TextState()
            {
                TextControlName = Strings2.StringLookup.Decode2(unchecked(1725941536 + -1173984771) ^ 551950341),
                CursorControlName = Strings2.StringLookup.Decode2(969317105 ^ 969323477),
                TextboxStyle = textboxStyle
            };
            this.State = textState;
            textState.OnTextChanged += new WorldCreator3.UI.Controls.State.TextState.TextChangedDelegate(this.HandleTextChanged);
            // When textStyle is null a built-in style name is used; the placeholder gets
            // backgroundTextStyle as given, even when it is null.
            this.textControl = base.AddGet<WorldCreator3.UI.Control>(new WorldCreator3.UI.Control()
            {
                Name = Strings2.StringLookup.Decode2(-910877603 ^ 1698405872 ^ -1399936843),
                LayoutMode = WorldCreator3.UI.LayoutMode.Content,
                StyleName = textStyle ?? Strings2.StringLookup.Decode2(-596020320 ^ -596026732),
                Text = "",
                VerticalAlignment = 0f,
                Cursor = Veldrid.Sdl2.SDL_SystemCursor.IBeam
            });
            placeholderControl = base.AddGet<WorldCreator3.UI.Control>(new WorldCreator3.UI.Control()
            {
                Name = Strings2.StringLookup.Decode2(-1912673964 ^ -1912684468),
                LayoutMode = WorldCreator3.UI.LayoutMode.Content,
                StyleName = backgroundTextStyle,
                Text = placeholderText,
                VerticalAlignment = 0f,
                Enabled = true,
                Cursor = Veldrid.Sdl2.SDL_SystemCursor.IBeam,
			});
            // The cursor bar is the third child and is kept only by the control tree, not in a
            // field.
            base.AddGet<WorldCreator3.UI.Control>(new WorldCreator3.UI.Control()
            {
                Name = Strings2.StringLookup.Decode2(291012805 ^ 291023329),
                AbsoluteWidth = 2f,
                StyleName = Strings2.StringLookup.Decode2(2048674437 ^ 2048676447),
                HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Absolute,
                VerticalLayoutMode = WorldCreator3.UI.LayoutMode.Fill,
                VerticalAlignment = 0f,
                Cursor = Veldrid.Sdl2.SDL_SystemCursor.IBeam,
            });
            // Refresh runs only after all three children have been added to the control.
            this.State.Refresh();
        }

        public override string Text
        {
            get
            {
                return this.textControl.Text;
            }
            set
            {
                this.textControl.Text = value;
                // Setting text directly and text changes reported by TextState both recompute
                // placeholder visibility, so either path hides it as soon as text is non-empty;
                // setting the text to an empty string shows the placeholder again.
                this.placeholderControl.Enabled = value.Length == 0;
            }
        }

        public override void Release()
        {
        }

        protected override void UpdateUI()
        {
        }

        private void HandleTextChanged(string previousText, string text, bool userInput)
        {
            this.placeholderControl.Enabled = text.Length == 0;
        }
    }
}
