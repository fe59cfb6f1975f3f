/*
 * Shows a curve property as the base row with a 250-pixel curve editor added, and turns a curve
 * into a fixed 1024-byte block. Write samples the curve at 256 evenly spaced points and copies
 * those floats as raw bytes, so GetSize and the sample count must agree.
 */
using System.IO;
using System.Reflection;
using Controls.Base;
using CurveEditor;
using Strings2;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using UI = WorldCreator3.UI;

namespace ChangeablePropertyAttribute
{
    internal class CurveAttribute : BaseControl, IDataAttribute
    {
        public CurveAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing) : base(name, propertyChangedType, true)
        {
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            var c = base.Create(propertyInfo);

            c.AddGet<CurveEditorControl>(new CurveEditorControl()
            {
                Name = StringLookup.Decode2(-2036318166 ^ -2036323668),
                VerticalLayoutMode = UI.LayoutMode.Absolute,
                AbsoluteHeight = 250
            });

            return c;
        }

        public int GetSize()
        {
            return 1024;
        }

        public string GetName(PropertyInfo property, string name)
        {
            return $"{StringLookup.Decode2(-1269747965 ^ -1269730475)}{name}{StringLookup.Decode2(692467334 ^ 692476952)}{64}{StringLookup.Decode2(542809861 ^ 542809485)}";
        }

        public void Write(MemoryStream stream, object value)
        {
            // A value that is not a Curve writes no bytes at all, so the stream gets nothing for
            // that property.
            if (value is not Curve curve)
                return;

            var samples = new float[256];
            // Dividing by 255 puts the first sample at t = 0 and the last at exactly t = 1; for
            // example, i = 51 reads t = 0.2.
            for (int i = 0; i < 256; i++)
                samples[i] = curve.Get(i / 255f);

            var bytes = new byte[GetSize()];
            // 256 floats of 4 bytes each fill exactly the 1024 bytes from GetSize.
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            stream.Write(bytes);
        }
    }
}
