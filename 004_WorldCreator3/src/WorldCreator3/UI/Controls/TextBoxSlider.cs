/*
 * Float and int sliders that pair an EditorSlider position with a TextBox whose text is parsed and
 * clamped by a text converter. Typed text reaches TextChanged through the converter's
 * OnTextChanged, which turns the number into a 0..1 Location and raises OnLocationChanged.
 * LocationChanged maps that Location back onto the range, stores it, writes it into the converter
 * and raises OnValueChanged. The bounds live in the converter, so slider range and text clamping
 * share one pair of numbers. Writing the converter's Value raises its OnValueChanged, not
 * OnTextChanged, so the cycle ends there.
 */
using System;
using Dispatch;
using TextInput;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util.Helpers;

namespace WorldCreator3.UI.Controls
{
    internal class TextBoxSliderFloat : EditorSlider
    {
        private readonly TextConverterFloat textConverter;

        private float value;
        public float Value 
        { 
            get => value; 
            set 
            { 
                // TextChanged also reaches LocationChanged, which overwrites this field with the
                // interpolated value and raises OnValueChanged, so programmatic writes notify
                // listeners too.
                this.value = value;
                TextChanged(value);
                textConverter.Value = this.value;
            }
        }

        public float MinValue
        {
            get => textConverter.MinValue;
            set
            {
                textConverter.MinValue = value;
                // Re-normalizes the current value against the new range: value 5 sits at 0.5 in
                // 0..10 and at 0.25 once MaxValue becomes 20.
                TextChanged(this.value);
                textConverter.Value = this.value;
            }
        }
        public float MaxValue
        {
            get => textConverter.MaxValue;
            set
            {
                textConverter.MaxValue = value;
                TextChanged(this.value);
                textConverter.Value = this.value;
            }
        }
        public event Action<float> OnValueChanged;

        public TextBoxSliderFloat(float min, float max, float value)
        {
            this.textConverter = new TextConverterFloat();

            this.LayoutDirection = LayoutDirection.Horizontal;

            var textBox = AddGet(new TextBox(nameof(TextBoxSliderFloat), "Slider", nameof(TextBoxSliderFloat))
            {
                Margin = new Margin(5f, 0f, 0f, 0f),
                HorizontalLayoutMode = LayoutMode.Shrink,
                MinWidth = 60f,
                MaxWidth = 140f
            });

            textBox.Converter = textConverter;
            textConverter.OnTextChanged += TextChanged;

            // Subscribed before the bounds and value are assigned, because those setters already
            // raise OnLocationChanged.
            OnLocationChanged += LocationChanged;

            // Until these run, the converter's bounds are float.MinValue and float.MaxValue; the
            // Value assignment afterwards positions the handle within the real range.
            MinValue = min;
            MaxValue = max;
            
            Value = value;
        }

        private void TextChanged(float v)
        {
            // When MinValue equals MaxValue this float division gives NaN or infinity instead of
            // throwing.
            Location = (v - MinValue) / (MaxValue - MinValue);
            OnLocationChanged?.Invoke(Location);
        }

        private void LocationChanged(float v)
        {
            this.value = Interpolate.Lerp(MinValue, MaxValue, v);

            // Raises the converter's OnValueChanged with the formatted string, which does not
            // re-enter TextChanged.
            textConverter.Value = this.value;

            OnValueChanged?.Invoke(this.value);
        }
    }

    internal class TextBoxSliderInt : EditorSlider
    {
        private readonly TextConverterInt textConverter;

        private int value;
        public int Value
        {
            get => value;
            set
            {
                this.value = value;
                TextChanged(value);
                textConverter.Value = this.value;
            }
        }

        public int MinValue
        {
            get => textConverter.MinValue;
            set
            {
                textConverter.MinValue = value;
                TextChanged(this.value);
                textConverter.Value = this.value;
            }
        }
        public int MaxValue
        {
            get => textConverter.MaxValue;
            set
            {
                textConverter.MaxValue = value;
                TextChanged(this.value);
                textConverter.Value = this.value;
            }
        }
        public event Action<int> OnValueChanged;

        public TextBoxSliderInt(int min, int max, int value)
        {
            this.textConverter = new TextConverterInt();
            var textBox = AddGet(new TextBox(nameof(TextBoxSliderInt), "Slider", nameof(TextBoxSliderInt))
            {
                Margin = new Margin(0f, 4f, 0f, 0f),
                HorizontalLayoutMode = LayoutMode.Shrink,
                MinWidth = 60f,
                MaxWidth = 140f,
                Alignment = Alignment.Right,
            });

            textBox.Converter = textConverter;
            textConverter.OnTextChanged += TextChanged;

            OnLocationChanged += LocationChanged;

            MinValue = min;
            MaxValue = max;

            Value = value;
        }

        /// <summary>
        /// Like the float slider, this raises OnLocationChanged itself.
        /// </summary>
        private void TextChanged(int v)
        {
            // The cast makes the division floating-point: 3 in 0..4 gives 0.75 rather than integer
            // 0, and an empty range gives NaN or infinity rather than an exception.
            Location = (v - (float)MinValue) / (MaxValue - MinValue);
            OnLocationChanged?.Invoke(Location);
        }

        private void LocationChanged(float v)
        {
            // RoundInt turns the interpolated float into the stored int, so dragging lands on
            // whole numbers.
            this.value = FloatExtensions.RoundInt(Interpolate.Lerp(MinValue, MaxValue, v));

            textConverter.Value = Value;

            OnValueChanged?.Invoke(Value);
        }
    }
}
