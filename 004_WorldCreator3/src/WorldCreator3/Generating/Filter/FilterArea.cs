/*
 * Describes a transformable region with position, scale, rotation and blend settings, whose
 * Enabled flag and values raise FilterChanged through their control attributes. Transform and
 * Transform4x4 rebuild the same scale-rotate-translate matrix on each access and are not written
 * to JSON. Test exists only to attach a custom control, whose EnabledToggle method rearranges the
 * generated settings UI so that a toggle button enables and disables the area's other controls.
 */
using System;
using System.Numerics;
using App.Controls.Toggle;
using Controls.Scaling;
using Controls.SingleAxis;
using Dispatch;
using Newtonsoft.Json;
using SettingsControls;
using Tuning;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;
using WorldCreator3.Util;

namespace WorldCreator3.Generating.Filter;

public class FilterArea
{
    [Layout("Test", fillmode: LayoutMode.Fill, minmode: LayoutMode.Shrink, Order = 1)]
    [JsonIgnore]
    [CustomControl(null, typeof(CustomControls), "EnabledToggle", true)]
    public object Test { get; set; }

    [MemberNameControl("Enabled", PropertyChangedType.Nothing, PropertyChangedType = PropertyChangedType.FilterChanged)]
    public bool Enabled { get; set; }

    [JsonIgnore]
    public Matrix3x2 Transform =>
        Matrix3x2.CreateScale(Scale.X, Scale.Y)
        *
        Matrix3x2.CreateRotation(FloatExtensions.DegreesToRadians(Rotation))
        *
        Matrix3x2.CreateTranslation(Position);

    [JsonIgnore]
    public Matrix4x4 Transform4x4 =>
        Matrix4x4.CreateScale(Scale.X, Scale.Y, 1)
        * 
        Matrix4x4.CreateRotationZ(FloatExtensions.DegreesToRadians(Rotation))
        *
        Matrix4x4.CreateTranslation(Position.X, Position.Y, 0);

    [Layout("Position", fillmode: LayoutMode.Fill, minmode: LayoutMode.Shrink, Order = 1)]
    [SingleAxisControl("Position", 1024f, PropertyChangedType = PropertyChangedType.FilterChanged)]
    public Vector2 Position { get; set; }

    [ScaleControl("Scale", 1024f, PropertyChangedType = PropertyChangedType.FilterChanged)]
    public Vector2 Scale { get; set; }

    [RangeSliderControl(-180f, 180f, false, "Rotation", PropertyChangedType.FilterChanged)]
    public float Rotation { get; set; }

    [RangeSliderControl(0f, 1f, false, "BlendSize", PropertyChangedType.FilterChanged)]
    public float BlendSize { get; set; }

    [RangeSliderControl(0f, 1f, false, "BlendRoundness", PropertyChangedType.FilterChanged)]
    public float BlendRoundness { get; set; }

    public static class CustomControls
    {
        public static void EnabledToggle(UI.Control container)
        {
            UI.Control parentContainer = container;

            // The rearrangement is passed to DeferAction rather than run inline, so it acts on the
            // control tree as it stands when the action runs.
            WorldCreator.DeferAction(
                () =>
                {
                    try
                    {
                        parentContainer.Parent.StyleName = "ParentContainerTogglable";

                        // Assumes a fixed tree shape in which the grandchild at [1][1] of the
                        // parent is a ToggleButton.
                        var nameControl = (ToggleButton)
                            parentContainer.Parent[1][1];
                        nameControl.Parent.OverrideProperties.Add("Fill content");
                        nameControl.Parent.Margin = new UI.Margin(
                            0,
                            5,
                            0,
                            0
                        );

                        // Uses the control after the parent if one exists; otherwise it uses the
                        // last child of the toggle's grandparent.
                        var container2 =
                            parentContainer.Parent.NextControl ?? nameControl.Parent.Parent[
                                nameControl.Parent.Parent.Count - 1];

                        // The initial state comes from the bound FilterArea's Enabled value, and
                        // the handler below keeps it in step with the toggle from then on.
                        container2.Enabled = ((
                            FilterArea
                        )
                        parentContainer.GetFirstDataFunction(true).GetObject()).Enabled;

                        nameControl.AddToggledHandler(
                            (
                            b
                            ) => container2.Enabled = b);

                        nameControl.Parent.Parent.Add(container2);

                        nameControl.Parent.Parent.Insert(
                            0,
                            new UI.Control
                                {
                                    StyleName = "ParentContainerTogglableToggle",
                                    Text = "Enabled",
                                    LayoutMode = LayoutMode.Content
                                });
                        nameControl.Parent.Parent.Padding = new UI.Margin(5);
                        nameControl.Parent.PreviousControl.RemoveAndDelete();
                    }
                    catch (Exception ex)
                    {
                        // Any failure, such as a bad cast or a missing child index, is only
                        // logged. Changes made before the failure are not undone, so the UI can be
                        // left partly rearranged.
                        Logger.Log(
                            "Failed generating UI for FilterArea",
                            ex,
                            LogType.Error);
                    }
                });
        }
    }
}
