/*
 * Provides string properties with editable dropdowns. The abstract base lets subclasses supply,
 * per edited object, the option list and the converter that decides whether typed text is
 * accepted; accepted user selections are written back, with blank text stored as null. The style
 * subclass draws options from the style names in the skin of the edited control's canvas.
 */
using System;
using System.Linq;
using System.Reflection;
using WorldCreator3.UI.Controls;

namespace WorldCreator3.UI
{
    public abstract class UIEditorAttributeStringDropdown : UIEditorAttribute
    {
        protected UIEditorAttributeStringDropdown(string name = null) : base(name)
        {

        }

        public override (Control, Action) CreateControl (Func<object> objectGetter, PropertyInfo property, Action valueChangedCallback)
        {
            // Options come through this getter on each call, so they follow whatever object
            // objectGetter returns at that moment.
            ComboBoxEdit editfield  = new ComboBoxEdit (() => GetValues (objectGetter ()));
            editfield.OnSelectionChanged += (lastSelection, newSelection, byUser) =>
            {
                // Selection changes not made by the user, such as from Callback, are not written
                // back, nor is text that the converter refuses.
                if (byUser && (editfield.Converter?.Convert (newSelection, true) ?? true))
                {
                    // Blank or whitespace-only selections are stored as null.
                    property.SetValue (objectGetter (), string.IsNullOrWhiteSpace (newSelection) ? null : newSelection);
                    valueChangedCallback ();
                }
            };
            
            void Callback ()
            {
                string selection = property.GetValue (objectGetter ()) as string;
                // The converter is replaced before the text is set, so acceptance checks use the
                // current object's skin.
                editfield.Converter  = GetConverter (objectGetter ());
                editfield.Text       = selection;
            }

            return (editfield, Callback);
        }

        /// <summary>
        /// Receives the edited object and returns the dropdown's options.
        /// </summary>
        protected abstract string [] GetValues (object obj);
        /// <summary>
        /// Returning null means every selection is accepted, because the base check falls back to
        /// true.
        /// </summary>
        protected abstract ITextConverter GetConverter (object obj);
    }

    public class UIEditorAttributeStringDropdownStyle : UIEditorAttributeStringDropdown
    {
        /// <summary>
        /// Accepts text only if it is blank or a key in the skin's Styles, and Slide returns the
        /// input unchanged.
        /// </summary>
        class SkinTextConverter : ITextConverter
        {
            public UISkin Skin { get; private set; }

            public event Action<string> OnValueChanged;

            public SkinTextConverter(UISkin skin)
            {
                Skin = skin;
            }

            public bool Convert(string input, bool previewOnly)
            {
                // previewOnly is ignored; for example, "" gives true, and a name missing from
                // Styles gives false.
                return string.IsNullOrWhiteSpace(input) || Skin.Styles.ContainsKey(input);
            }

            public string Slide(string input, float direction)
            {
                return input;
            }
        }

        /// <summary>
        /// Cached converter, reused for as long as GetConverter sees the same skin.
        /// </summary>
        SkinTextConverter lastConverter;

        public UIEditorAttributeStringDropdownStyle(string name = null) : base(name)
        {

        }

        /// <summary>
        /// Returns an empty list when the object is not a Control, has no canvas, or its canvas has
        /// no skin.
        /// </summary>
        protected override string[] GetValues(object obj)
        {
            if (!(obj is Control c))
                return new string[0];

            if (c.Canvas == null)
                return new string[0];
            
            UISkin skin = c.Canvas.Skin;
            if (skin == null)
                return new string[0];

            return skin.Styles.Keys.ToArray();
        }

        protected override ITextConverter GetConverter(object obj)
        {
            // Each missing link gives null, which leaves selections unvalidated in the base class.
            if (!(obj is Control c))
                return null;

            if (c.Canvas == null)
                return null;

            UISkin skin = c.Canvas.Skin;
            if (skin == null)
                return null;

            // On the first call lastConverter is null, so ?. gives null and a converter is
            // created; after that a new one is made only when the skin reference changes.
            if (skin != lastConverter?.Skin)
                lastConverter = new SkinTextConverter(skin);

            return lastConverter;
        }
    }
}
