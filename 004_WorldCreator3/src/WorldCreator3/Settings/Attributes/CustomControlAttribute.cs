/*
 * Builds the base row and stores the property info on it under DEF. It then binds the static
 * method named by functionName on containingType as a FunctionDelegate and calls it with the row,
 * so that method can add its own content. Binding or call failures are logged as errors, and the
 * row is still returned.
 */
using System.Runtime.CompilerServices;
using Controls.Base;
using Strings2;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.Attributes
{
    internal partial class CustomControlAttribute : BaseControl
    {
        private System.Type? type;
        private string? functionName;

        /// <summary>
        /// dynamic chooses PropertyChangedType.Dynamic over Nothing, and vertical is passed
        /// straight to the base.
        /// </summary>
        public CustomControlAttribute([CallerMemberName] string name = null!, Type containingType = null, string functionName = null, bool vertical = false, bool dynamic = false) : base(name, dynamic ? PropertyChangedType.Dynamic : PropertyChangedType.Nothing, vertical)
        {
            this.type = containingType;
            this.functionName = functionName;
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            var control = base.Create(propertyInfo);
            control.SetCustomProperty("DEF", propertyInfo);

            try
            {
                // Delegate.CreateDelegate throws when the type or name is null or when no matching
                // static method exists. That exception lands in the catch below.
                if (Delegate.CreateDelegate(typeof(FunctionDelegate), type, functionName!) is not FunctionDelegate function)
                    return control;
                function(control);
            }
            catch (Exception ex)
            {
                Logger.Log($"Cannot bind function ({functionName})" +
                    $" to {type?.Name}" + StringLookup.Decode2(-1562310250 ^ -1562306428), ex, LogType.Error);
            }

            return control;
        }

        public override ControlAttributeType AttributeType => ControlAttributeType.SimpleControl;
    }
}
