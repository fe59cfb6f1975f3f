/*
 * Converters between a text box's string and a typed value: float, uint, int, plain string, or an
 * SKColor written in hex. Convert parses the text, clamps numeric results to MinValue..MaxValue,
 * stores the result, optionally raises OnTextChanged with it, and returns whether the parsed
 * number was already in range, so out-of-range input is still kept in clamped form. Setting Value
 * goes the other way, formatting it and raising OnValueChanged with the string. Slide returns text
 * shifted by a distance, or the input unchanged when it cannot be parsed or the type has no
 * sliding.
 */
using SkiaSharp;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Dispatch;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls
{
    public abstract class TextConverterBase<T> : ITextConverter
    {
        /// <summary>
        /// Subclasses write this field in Convert, which stores parsed input without raising
        /// OnValueChanged.
        /// </summary>
        protected T value;

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                OnValueChanged?.Invoke(ConvertToString(this.value));
            }
        }

        public abstract event Action<T> OnTextChanged;
        public event Action<string> OnValueChanged;

        protected TextConverterBase()
        {

        }

        protected abstract string ConvertToString(T value);

        public abstract bool Convert(string text, bool invokeEvent);

        public abstract string Slide(string text, float distance);
    }

    public class TextConverterFloat : TextConverterBase<float>
    {
        public float MinValue { get; set; }
        public float MaxValue { get; set; }

        public float SlideScale { get; set; }

        public override event Action<float> OnTextChanged;

        public TextConverterFloat(float minValue = float.MinValue, float maxValue = float.MaxValue, float slideScale = 1.0f) : base()
        {
            MinValue = minValue;
            MaxValue = maxValue;
            SlideScale = slideScale;
        }

        protected override string ConvertToString(float value)
        {
            // Keeps at most seven fractional digits and drops trailing zeros, so 2.5 prints as
            // "2.5" and 3 as "3".
            return value.ToString("0.#######", CultureInfo.InvariantCulture);
        }

        private bool GetValue(string text, out float value)
        {
            // NumberStyles.Any with the invariant culture accepts a dot as decimal point and
            // commas as group separators, so "1,000" parses as 1000.
            return float.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }

        public override bool Convert(string text, bool invokeEvent)
        {
            if (GetValue(text, out var p))
            {
                // Checked before clamping: with bounds 0 and 10, text "12" stores 10 and raises
                // OnTextChanged with 10, yet returns false.
                var r = p >= MinValue && p <= MaxValue;

                value = FloatExtensions.Clamp(p, MinValue, MaxValue);

                if(invokeEvent) OnTextChanged?.Invoke(value);

                return r;
            }
            else return false;
        }

        public override string Slide(string text, float distance)
        {
            // The distance is scaled first: text "1.5", distance 2 and SlideScale 0.5 give "2.5"
            // when inside the bounds.
            if (GetValue(text, out var p)) return ConvertToString(FloatExtensions.Clamp(p + (distance * SlideScale), MinValue, MaxValue));

            else return text;
        }
    }


    public class TextConverterUint : TextConverterBase<uint>
    {
        public uint MinValue { get; set; }
        public uint MaxValue { get; set; }

        public override event Action<uint> OnTextChanged;

        public TextConverterUint(uint minValue = uint.MinValue, uint maxValue = uint.MaxValue) : base()
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        protected override string ConvertToString(uint value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private bool GetValue(string text, out uint value)
        {
            // Text such as "-1" fails to parse as uint, so Convert returns false and keeps the
            // previous value.
            return uint.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }

        public override bool Convert(string text, bool invokeEvent)
        {
            if (GetValue(text, out var p))
            {
                var r = p >= MinValue && p <= MaxValue;

                value = (uint)(p).Clamp(MinValue, MaxValue);

                if (invokeEvent) OnTextChanged?.Invoke(value);

                return r;
            }
            else return false;
        }

        public override string Slide(string text, float distance)
        {
            if (GetValue(text, out var p))
            {
                // The sum is computed in long, so 3 plus a distance of -5 gives -2 instead of
                // wrapping around as uint arithmetic would; the cast to long also truncates the
                // distance, so 2.9 moves by 2.
                var m = (uint)((p + (long)distance).Clamp((long)MinValue, (long)MaxValue));
                return ConvertToString(m);
            }

            else return text;
        }
    }

    public class TextConverterInt : TextConverterBase<int>
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public override event Action<int> OnTextChanged;
       
        /// <summary>
        /// The default lower bound is 0, so negative input is clamped unless MinValue is lowered.
        /// </summary>
        public TextConverterInt(int minValue = 0, int maxValue = int.MaxValue) : base()
        {

            MinValue = minValue;
            MaxValue = maxValue;
        }

        protected override string ConvertToString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private bool GetValue(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }

        public override bool Convert(string text, bool invokeEvent)
        {
           if(GetValue(text, out var p))
            {
                var r = p >= MinValue && p <= MaxValue;

                value = (p).Clamp(MinValue, MaxValue);

                if(invokeEvent) OnTextChanged?.Invoke(value);

                return r;
            }
            else return false;

        }

        public override string Slide(string text, float distance)
        {
            if (GetValue(text, out var p))
            {
                return ConvertToString((p + (int)distance).Clamp(MinValue, MaxValue));
            }
            else return text;
        }
    }

    public class TextConverterString : TextConverterBase<string>
    {
        private Func<string, bool> checkCallback;

        public override event Action<string> OnTextChanged;

        public TextConverterString(Func<string, bool> checkCallback) : base()
        {
            this.checkCallback = checkCallback;
        }

        protected override string ConvertToString(string value)
        {
            return value as string;
        }

        public override bool Convert(string text, bool invokeEvent)
        {
            // Raised before the check, so listeners see every text, including text the callback
            // rejects.
            if(invokeEvent) OnTextChanged?.Invoke(text);

            // Only accepted text is stored; rejected text leaves the previous value in place.
            if (checkCallback(text))
            {
                value = text;
                return true;
            }
            else return false;
        }

        public override string Slide(string text, float distance)
        {
            return text;
        }
    }

    public class TextConverterHexColor : TextConverterBase<SKColor>
    {
        public override event Action<SKColor> OnTextChanged;

        public TextConverterHexColor()
        {

        }

        protected override string ConvertToString(SKColor value)
        {
            // Packs the channels as AARRGGBB: alpha FF, red 12, green 34, blue 56 prints as
            // "FF123456".
            uint correctlyOrderedValue = (uint)value.Alpha << 24 | (uint)value.Red << 16 | (uint)value.Green << 8 | (uint)value.Blue;
            return correctlyOrderedValue.ToString("X8");
        }

        private bool GetValue(string text, out SKColor value)
        {
            // Text of up to six digits is left-padded with zeros and given an opaque FF alpha, so
            // "ABC" becomes "FF000ABC"; eight digits are read as AARRGGBB.
            if (text.Length <= 6)
            {
                for (; text.Length < 6; text = "0" + text) ;

                text = "FF" + text;
            }
            else if (text.Length < 8)
                text = "FF" + text;

            if (uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint result))
            {
                // Unpacks the same AARRGGBB layout, since the SKColor constructor takes red,
                // green, blue and then alpha.
                value = new SKColor((byte)(result >> 16), (byte)(result >> 8), (byte)result, (byte)(result >> 24));
                return true;
            }
            else
            {
                // Convert ignores this value on failure, so a bad hex string never replaces the
                // stored color.
                value = SKColor.Empty;
                return false;
            }
        }

        public override bool Convert(string text, bool invokeEvent)
        {
            if(GetValue(text, out var p))
            {
                value = p;

                if(invokeEvent) OnTextChanged?.Invoke(value);

                // Any parsable hex is accepted; colors have no range to check.
                return true;
            }
            else return false;
        }

        public override string Slide(string text, float distance)
        {
            return text;
        }
    }
}
