/*
 * Pushes a bound int into the text box's integer converter and then revalidates the text currently
 * shown.
 */
namespace App.Binding.Integer
{
    internal class IntField : TextInput.TextBox
    {
        protected override void UpdateUI()
        {
            int value = default;
            object data = GetFirstDataFunction(true)?.GetData();
            // Anything other than an int, including null or no data function at all, leaves both
            // the converter and the text untouched.
            if (data is int)
            {
                value = (int)data;
                WorldCreator3.UI.Controls.TextConverterInt converter = Converter as WorldCreator3.UI.Controls.TextConverterInt;
                if (converter != null)
                {
                    converter.Value = value;
                    base.ValidateText(this.Text, Text, false);
                }
            }
        }
    }
}
