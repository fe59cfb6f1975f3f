/*
 * Binds a UI control to one property through reflection, with separate object getters and
 * PropertyInfo values for reading and for writing, so a control can show one value and write
 * another. SetData writes through SetValue, and can register the write with ActionManager as an
 * undoable action. That action's undo restores the value seen before a run of unrecorded writes.
 * Each write reports its PropertyChangedType to WorldCreator.Change unless that type is Nothing.
 */
using System;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI.Actions;
using System.Reflection;

namespace WorldCreator3.Settings
{
    public class UIPropertyInfo : IUIDataInfo
    {
        /// <summary>
        /// The getters are called on every access, so the bound object may differ from call to
        /// call.
        /// </summary>
        readonly Func<object> getObjectGetter, setObjectGetter;

        readonly PropertyInfo getPropertyInfo, setPropertyInfo;
        public ControlAttribute ControlAttribute { get; }
        

        PropertyChangedType propertyChangedType;
        /// <summary>
        /// Holds the value from before the first of a run of unrecorded writes, so the recorded
        /// write that ends the run can undo back to it.
        /// </summary>
        object previousValue = null;
        public void SetData(object obj, bool recordAction, Action<object> onSet = null)
        {
            var settingObj = setObjectGetter();
            if (settingObj == null)
                return;
            var prevObject = setPropertyInfo.GetValue(settingObj);
            // Skips only equal value types, and for a recorded write only when no start point is
            // held or it also equals obj. Example: unrecorded writes 1→2→3 keep 1 as the start
            // point, so a recorded write of 3 still runs and its undo restores 1.
            if (prevObject != null && prevObject.GetType().IsValueType && prevObject.Equals(obj) && (!recordAction || previousValue==null || previousValue.Equals(obj)))
                return;

            if (previousValue == null)
                previousValue = prevObject;

            if (recordAction)
            {
                // A local copy fixes the undo value, because previousValue is cleared after Do.
                var oldValue = previousValue;
                ActionManager.Get.Do(setPropertyInfo.Name, () => {
                    SetValue(obj);
                    onSet?.Invoke(obj);
                },
                () => {
                    SetValue(oldValue);
                    onSet?.Invoke(oldValue);
                });
            }
            else
            {
                SetValue(obj);
                onSet?.Invoke(obj);
            }

            // After a recorded write, the next write takes the current value as its start point.
            if(recordAction)
                previousValue = null;
        }

        /// <summary>
        /// Re-reads setObjectGetter, since undo and redo lambdas run later against whatever object
        /// it returns then.
        /// </summary>
        void SetValue(object a)
        {
            setPropertyInfo.SetValue(setObjectGetter(), a);
            if(propertyChangedType!=PropertyChangedType.Nothing)
                WorldCreator.Change(propertyChangedType);
        }

        public object GetData()
        {
            var obj = getObjectGetter();
            // With no PropertyInfo, the object itself is the data.
            if (getPropertyInfo == null || obj == null)
                return obj;

            return getPropertyInfo.GetValue(obj);
        }

        public object GetSetData()
        {
            var obj = setObjectGetter();
            if (setPropertyInfo == null || obj == null)
                return obj;

            return setPropertyInfo.GetValue(obj);
        }

        public object GetObject() => getObjectGetter();

        public object GetSetObject() => setObjectGetter();

        /// <summary>
        /// Reads the get property from a caller-supplied object rather than the bound one.
        /// </summary>
        public object GetDefaultValue(object obj)
        {
            return getPropertyInfo?.GetValue(obj);
        }

        /// <summary>
        /// Null when no property is bound.
        /// </summary>
        public System.Type Type => getPropertyInfo?.PropertyType;

        /// <summary>
        /// Binds to the object itself: GetData returns it and nothing is written.
        /// </summary>
        public UIPropertyInfo(Func<object> objectGetter) : this(objectGetter, null, PropertyChangedType.Nothing)
        {
        }

        public UIPropertyInfo(Func<object> objectGetter, PropertyInfo propertyInfo, PropertyChangedType propertyChangedType)
        {
            this.getObjectGetter = this.setObjectGetter = objectGetter;
            this.getPropertyInfo = this.setPropertyInfo = propertyInfo;
            this.propertyChangedType = propertyChangedType;
        }

        public UIPropertyInfo(Func<object> objectGetter, PropertyInfo propertyInfo, ControlAttribute controlAttribute)
        {
            this.getObjectGetter = this.setObjectGetter = objectGetter;
            this.getPropertyInfo = this.setPropertyInfo = propertyInfo;
            ControlAttribute = controlAttribute;
            // A missing attribute means writes send no change notification.
            this.propertyChangedType = controlAttribute==null? PropertyChangedType.Nothing : controlAttribute.PropertyChangedType;
        }

        /// <summary>
        /// Reading and writing can target different objects and properties.
        /// </summary>
        public UIPropertyInfo(Func<object> getObjectGetter, Func<object> setObjectGetter, PropertyInfo getPropertyInfo, PropertyInfo setPropertyInfo, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing)
        {
            this.getObjectGetter = getObjectGetter;
            this.setObjectGetter = setObjectGetter;
            this.getPropertyInfo = getPropertyInfo;
            this.setPropertyInfo = setPropertyInfo;
            this.propertyChangedType = propertyChangedType;
        }
    }
}
