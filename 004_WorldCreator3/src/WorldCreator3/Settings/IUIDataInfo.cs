using System;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Settings;

/// <summary>
/// The value a settings control shows and edits. UIPropertyInfo binds it to a property.
/// </summary>
public interface IUIDataInfo
{
    ControlAttribute ControlAttribute { get; }
    Type Type { get; }
    object GetData();
    object GetSetData();
    object GetObject();
    object GetDefaultValue(object obj);
    void SetData(object obj, bool recordAction, Action<object> onSet = null);
}
