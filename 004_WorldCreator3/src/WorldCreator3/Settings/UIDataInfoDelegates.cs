using System;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI.Actions;

namespace WorldCreator3.Settings
{
    /// <summary>
    /// The delegate-backed sibling of UIPropertyInfo: the value is read and written through the
    /// given functions instead of a property. With a separate value getter, GetData returns the
    /// choices (a list for drop-downs) and GetSetData the current value; otherwise both return
    /// the value. There is no owning object, so GetObject is null and a reset uses the default.
    /// </summary>
    public class UIDataInfoDelegates : IUIDataInfo
    {
        readonly Action<object> setter;
        readonly Func<object> dataGetter, valueGetter;
        readonly object defaultValue;
        readonly PropertyChangedType propertyChangedType;
        object previousValue;

        public UIDataInfoDelegates(Action<object> setter, Func<object> getter, object defaultValue, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing)
            : this(setter, getter, getter, defaultValue, propertyChangedType)
        {
        }

        public UIDataInfoDelegates(Action<object> setter, Func<object> dataGetter, Func<object> valueGetter, object defaultValue, PropertyChangedType propertyChangedType)
        {
            this.setter = setter;
            this.dataGetter = dataGetter;
            this.valueGetter = valueGetter;
            this.defaultValue = defaultValue;
            this.propertyChangedType = propertyChangedType;
        }

        public ControlAttribute ControlAttribute => null;

        public Type Type => (GetSetData() ?? defaultValue)?.GetType();

        public object GetData() => dataGetter?.Invoke();

        public object GetSetData() => valueGetter?.Invoke();

        public object GetObject() => null;

        public object GetDefaultValue(object obj) => defaultValue;

        /// <summary>
        /// As UIPropertyInfo: unrecorded writes (a slider being dragged) keep the value from
        /// before the first of them, so the recorded write that ends the edit undoes to it.
        /// </summary>
        public void SetData(object obj, bool recordAction, Action<object> onSet = null)
        {
            if (setter == null)
                return;
            previousValue ??= GetSetData();
            if (recordAction)
            {
                var oldValue = previousValue;
                ActionManager.Get.Do(nameof(UIDataInfoDelegates), () => SetValue(obj, onSet), () => SetValue(oldValue, onSet));
                previousValue = null;
            }
            else
                SetValue(obj, onSet);
        }

        void SetValue(object value, Action<object> onSet)
        {
            setter(value);
            onSet?.Invoke(value);
            if (propertyChangedType != PropertyChangedType.Nothing)
                WorldCreator.Change(propertyChangedType);
        }
    }
}
