/*
 * Converts app enums and values into other forms: a UI alignment to a unit direction vector, any
 * object to a localized display label, an enum with one flag's bits cleared, and a texture channel
 * use to the matching material slot. Every method is a stateless extension, so callers can use
 * them in any order. Enum values that are not listed fall back to a neutral result: a zero vector
 * or the None material type.
 */
using System;
using System.Numerics;
using Discovery;
using Settings.Markers;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Helpers;

namespace EnumMapping
{
    internal static class MappingExtensions
    {
        /// <summary>
        /// X grows to the right and Y grows downward, so the top positions get -1 in Y; each
        /// component is -1, 0 or 1, e.g. RightTop gives (1, -1).
        /// </summary>
        public static Vector2 ToVector(this WorldCreator3.UI.Alignment a)
        {
            switch (a)
            {
                case WorldCreator3.UI.Alignment.LeftTop:
                    return new Vector2(-1, -1);
                case WorldCreator3.UI.Alignment.Top:
                    return new Vector2(0, -1);
                case WorldCreator3.UI.Alignment.RightTop:
                    return new Vector2(1, -1);
                case WorldCreator3.UI.Alignment.Right:
                    return new Vector2(1, 0);
                case WorldCreator3.UI.Alignment.RightBottom:
                    return new Vector2(1, 1);
                case WorldCreator3.UI.Alignment.Bottom:
                    return new Vector2(0, 1);
                case WorldCreator3.UI.Alignment.LeftBottom:
                    return new Vector2(-1, 1);
                case WorldCreator3.UI.Alignment.Left:
                    return new Vector2(-1, 0);
                // Any alignment value not listed above yields (0, 0), meaning no offset.
                default:
                    return new Vector2(0, 0);
            }
        }

        public static string ToDisplayString(this object a)
        {
            // Types marked with MarkerAttribute show their raw ToString text instead of a
            // localized one.
            if (TypeExtensions.GetAttribute<MarkerAttribute>(a.GetType()) != null)
                return a.ToString();

            // The lookup key joins the runtime type name and the value's text, e.g. a value Bar of
            // type Foo gives the key object_Foo_Bar.
            return Localization.Get("object_" + a.GetType().Name + "_" + a);
        }

        public static T RemoveFlag<T>(this T input, T flag) where T : Enum
        {
            // Clears the flag bits through int arithmetic, e.g. input 0b0111 with flag 0b0010
            // gives 0b0101.
            int myInt = Convert.ToInt32(input) & ~Convert.ToInt32(flag);
            return (T)(object)myInt; // Have to convert enum to object and not to generic since generic does not define the flags but only the numbers
        }
        public static SubstanceMaterialPattern.SubstanceMaterialType ToMaterialType(this SubstanceWrapper.SubstanceChannelUse a)
        {
            switch (a)
            {
                case SubstanceWrapper.SubstanceChannelUse.BASE_COLOR:
                    return SubstanceMaterialPattern.SubstanceMaterialType.Albedo;
                case SubstanceWrapper.SubstanceChannelUse.NORMAL:
                    return SubstanceMaterialPattern.SubstanceMaterialType.Normal;
                case SubstanceWrapper.SubstanceChannelUse.ROUGHNESS:
                    return SubstanceMaterialPattern.SubstanceMaterialType.Roughness;
                // Height channels map to the Displacement slot.
                case SubstanceWrapper.SubstanceChannelUse.HEIGHT:
                    return SubstanceMaterialPattern.SubstanceMaterialType.Displacement;
                case SubstanceWrapper.SubstanceChannelUse.AMBIENT_OCCLUSION:
                    return SubstanceMaterialPattern.SubstanceMaterialType.AmbientOcclusion;
                default:
                    break;
            }

            return SubstanceMaterialPattern.SubstanceMaterialType.None;
        }
    }
}
