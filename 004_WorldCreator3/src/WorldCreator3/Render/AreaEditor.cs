/*
 * Lets the user move, resize and rotate a rectangular filter area on the terrain, and draws the
 * area and its corner handles. Update runs each frame. It projects the area's four corners to
 * screen pixels, then either continues the current drag or starts a new one from a left click: a
 * click near a corner scales, a click inside the area translates, and a click elsewhere on terrain
 * rotates. When the button is released after a change, Update records an undo/redo pair. RenderUI
 * draws the handles from the sorted corner positions that Update computes. Render draws the area
 * through a shader and needs Initialize to have created its pipeline and buffer first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using Dispatch;
using SkiaSharp;
using Veldrid;
using Veldrid.Utilities;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Filter;
using WorldCreator3.Settings;
using Veldrid.SPIRV;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Render
{
    public class AreaEditor
    {

        /// <summary>
        /// Uniform data for the "Constants" buffer, which both shader stages read, so its field
        /// order and sizes must match the shader's declaration.
        /// </summary>
        private struct EditorUniforms
        {
            public Matrix4x4 View;
            public Matrix4x4 Projection;

            public Vector4 FillColor;
            public Vector4 BorderColor;

            /// <summary>
            /// Packed as Scale.X, Scale.Y, Position.X, Position.Y by UpdateConstants.
            /// </summary>
            public Vector4 ScaleAndOffset;
            /// <summary>
            /// Packed as sin and cos of the rotation in radians, then BlendSize and BlendRoundness.
            /// </summary>
            public Vector4 RotationAndBlend;
            public Vector3 CameraPosition;
        }

        /// <summary>
        /// An area is active only while its filter is enabled, the Filter tab is shown and the
        /// Filters property is selected. When a different area becomes active, the drag state is
        /// reset so a drag cannot carry over to it.
        /// </summary>
        private bool TryGetActiveArea(out FilterArea a)
        {
            var filter = WorldCreator.Properties.BiomeSettings.SelectedFilter?.Settings.Filter.Area;
            if (filter == null || !filter.Enabled || WorldCreator.Properties.SelectedPropertyTab != ObjectPropertiesTab.Filter || WorldCreator.Properties.BiomeSettings.SelectedProperty != BiomeProperty.Filters)
            {
                a = null;
                return false;
            }
            a = filter;
            if (a != currentArea)
            {
                editMode = EditMode.None;
                activeCornerIndex = -1;
                currentArea = a;
            }
            return true;
        }

        /// <summary>
        /// Maps the mouse's terrain point (X, Z) through the inverse area transform into
        /// unit-square space, where the area spans the open range (-0.5, 0.5) on both axes. For
        /// example, with scale 4, no rotation and position 0, the point (1.5, 0) maps to (0.375, 0)
        /// and counts as inside.
        /// </summary>
        private bool IsMouseOverArea(FilterArea a)
        {
            Vector3? vector3 = WorldCreator.SceneView.CurrentMouseTerrainIntersectionClamped;
            if (vector3 ==  null) return false;
            Vector2 vector = MatrixExtensions.Transform(
                MatrixExtensions.Invert(a.Transform),
                new Vector2(vector3.Value.X, vector3.Value.Z));
            return vector.X > -0.5f && vector.Y > -0.5f && vector.X < 0.5f && vector.Y < 0.5f;
        }

        /// <summary>
        /// Fills cornerPoints with screen pixels in unit-corner order, and fills
        /// sortedScreenCorners with the same corners ordered by projected depth.
        /// </summary>
        private void UpdateCornerPositions()
        {
            if (!TryGetActiveArea(out var a)) return;

            Matrix4x4 matrixIdentity = WorldCreator.SceneView.Camera.View * WorldCreator.SceneView.Camera.Projection;

            Matrix3x2 matrix = a.Transform;

            // SKMatrix is row-major with translation in its third column, so the Matrix3x2
            // translation terms M31 and M32 go there.
            SKMatrix skMatrix = new SKMatrix(matrix.M11, matrix.M21, matrix.M31, matrix.M12, matrix.M22, matrix.M32,
                0, 0, 1);
            // cornerPoints first holds the area's world X/Z corners; the second loop overwrites
            // them in place with pixel positions.
            skMatrix.MapPoints(cornerPoints, unitCorners);

            StoreVector2<int> size = WorldCreator.SceneView.Size;

            for (int i = 0; i < cornerPoints.Length; i++)
            {
                var i1 = i;
                // i1 gives each callback its own slot index. A null hit stores height 0.
                WorldCreator.SceneView.GetHeight(new Vector2(cornerPoints[i].X, cornerPoints[i].Y), (_, vector3) => { cornerHeights[i1] = vector3?.Y ?? 0; }, true);
            }

            for (int i = 0; i < cornerPoints.Length; i++)
            {
                var v = new Vector4(cornerPoints[i].X, cornerHeights[i], cornerPoints[i].Y, 1);

                v = matrixIdentity.Transform(v);
                // Dividing by W turns clip space into normalized coordinates before they are
                // mapped to pixels.
                v /= v.W;
                // The normalized vector, Z included, is stored before the pixel conversion so the
                // sort below can order corners by depth.
                projectedCorners[i] = (v, i);
                // Maps the range -1..1 to 0..size; for example, x = 0 on an 800-pixel-wide view
                // gives pixel 400. Y is scaled the same way, without a flip.
                v.X = (v.X * 0.5f + 0.5f) * size.X;
                v.Y = (v.Y * 0.5f + 0.5f) * size.Y;
                cornerPoints[i] = new(v.X, v.Y);
            }

            // Sorts by descending projected Z, so RenderUI draws the corners in that order and
            // later handles paint over earlier ones.
            Array.Sort(projectedCorners, (v0, v1) => v1.Vector.Z.CompareTo(v0.Vector.Z));

            for (int i = 0; i < projectedCorners.Length; i++)
            {
                var v = projectedCorners[i];
                v.Vector.X = (v.Vector.X * 0.5f + 0.5f) * size.X;
                v.Vector.Y = (v.Vector.Y * 0.5f + 0.5f) * size.Y;
                sortedScreenCorners[i] = new(v.Vector.X, v.Vector.Y);
            }
        }

         /// <summary>
         /// Must run before Render or Update. The resource layout order (constants, depth texture,
         /// sampler) must match the resource set built in UpdateConstants.
         /// </summary>
         public void Initialize()
        {
            pipeline = new();
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;
            pipeline.Description.BlendState = BlendStateDescription.SingleAlphaBlend;
            // Depth test and depth write are both off; the fragment stage receives the scene depth
            // as a texture instead.
            pipeline.Description.DepthStencilState = new DepthStencilStateDescription(false, false, ComparisonKind.LessEqual);
            pipeline.Description.Outputs = new OutputDescription(null, new OutputAttachmentDescription(PixelFormat.R8_G8_B8_A8_UNorm));
            pipeline.Description.RasterizerState = new RasterizerStateDescription(FaceCullMode.Back, PolygonFillMode.Solid, FrontFace.Clockwise, true, false);
            pipeline.Description.PrimitiveTopology = PrimitiveTopology.TriangleList;
            pipeline.Description.ResourceLayouts = new[] {
                gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("Constants", ResourceKind.UniformBuffer,ShaderStages.Vertex | ShaderStages.Fragment),
                    new ResourceLayoutElementDescription("DepthTexture", ResourceKind.TextureReadOnly, ShaderStages.Fragment),
                    new ResourceLayoutElementDescription("Sampler", ResourceKind.Sampler, ShaderStages.Fragment)))
            };
            shader = ResourceHelper.LoadCompilableVertFragShader(WorldCreator.DataPath + "Shaders/settingeditordepth.vert", WorldCreator.DataPath + "Shaders/settingeditordepth.frag", pipeline);
            shader.Rebuild();
            pipeline.Rebuild();

            constantBuffer = new ManagedConstantBuffer<EditorUniforms>();
        }
         
         public AreaEditor()
        {
	        projectedCorners = new (Vector4 Vector, int Index)[]
	        {
		        (Vector4.Zero, 0),
		        (Vector4.Zero, 0),
		        (Vector4.Zero, 0),
		        (Vector4.Zero, 0)
	        };

	        // Corner order is (-,-), (+,-), (+,+), (-,+), so the corner opposite index i is (i +
	        // 2) % 4, which the scale drag relies on.
	        unitCorners = new SKPoint[]
	        {
		        new SKPoint(-0.5f, -0.5f),
		        new SKPoint(0.5f, -0.5f),
		        new SKPoint(0.5f, 0.5f),
		        new SKPoint(-0.5f, 0.5f)
	        };

	        cornerPoints = new SKPoint[4];

	        sortedScreenCorners = new SKPoint[4];

	        cornerHeights = new float[4];

            // -1 means no corner is being dragged.
            activeCornerIndex = -1;
            editMode = EditMode.None;
        }
        private enum EditMode
        {
            Translate,
            Scale,
            Rotate,
            None
        }
        /// <summary>
        /// Refreshes the uniform values every frame and records their upload into b.
        /// </summary>
        private void UpdateConstants(FilterArea a, CommandList b)
        {
            constantBuffer.Data.View = WorldCreator.SceneView.Camera.View;
            constantBuffer.Data.Projection = WorldCreator.SceneView.Camera.Projection;
            constantBuffer.Data.CameraPosition = WorldCreator.SceneView.Camera.Position;
            constantBuffer.Data.ScaleAndOffset = new Vector4(a.Scale.X, a.Scale.Y, a.Position.X, a.Position.Y);
            constantBuffer.Data.RotationAndBlend = new Vector4(MathF.Sin(FloatExtensions.DegreesToRadians(a.Rotation)), MathF.Cos(FloatExtensions.DegreesToRadians(a.Rotation)), a.BlendSize, a.BlendRoundness);
            constantBuffer.Data.FillColor = WorldCreator.User.AreaFill.ToVector4();
            constantBuffer.Data.BorderColor = WorldCreator.User.AreaBorder.ToVector4();

            constantBuffer.Update(b);
            // The resource set is built on first use and rebuilt whenever the scene depth texture
            // object changes. The command list is ended, submitted and waited on before the old
            // set is disposed, and it is then begun again. The caller's earlier commands,
            // including the uniform upload, are therefore executed at this point.
            if (resourceSet == null || WorldCreator.SceneView.SceneDepthTexture != boundDepthTexture)
            {
                b.End();
                WorldCreator.Renderer.Graphics.SubmitCommands(b);
                WorldCreator.Renderer.Graphics.WaitForIdle();
                resourceSet?.Dispose();

                resourceSet = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(pipeline.Description.ResourceLayouts[0],
                    constantBuffer.DeviceBuffer, WorldCreator.SceneView.SceneDepthTexture, WorldCreator.Renderer.Graphics.LinearSampler));
                boundDepthTexture = WorldCreator.SceneView.SceneDepthTexture;
                b.Begin();
            }
        }

        /// <summary>
        /// While no invisible drag is active, a handle is light red when the mouse is within 10
        /// pixels of it or over the area, and every handle is red while any edit mode is active.
        /// </summary>
        public void RenderUI(SKCanvas canvas)
        {
            if (!TryGetActiveArea(out var area)) return;

            canvas.Save();
            using SKPaint paint = new SKPaint();
            paint.IsAntialias = true;
            for (int i = 0; i < sortedScreenCorners.Length; i++)
            {
                if (!WorldCreator.UIManager.IsInvisibleMouseDragging)
                {
                    // The 10-pixel radius matches the drawn circle and the corner hit test in
                    // Update.
                    bool hovered = Vector2.Distance(WorldCreator.Input.MousePosition, new Vector2(sortedScreenCorners[i].X, sortedScreenCorners[i].Y)) < 10;
                    paint.Color = hovered || IsMouseOverArea(area) ? new SKColor(255, 128, 128) : SKColors.White;
                    if (((editMode is EditMode.Translate or EditMode.Scale && i == activeCornerIndex)) || editMode != EditMode.None) paint.Color = SKColors.Red;

                }
                else paint.Color = SKColors.White;
                canvas.DrawCircle(sortedScreenCorners[i], 10, paint);
            }

            canvas.Restore();

        }

        /// <summary>
        /// UpdateConstants may end and restart cl, so it runs before the framebuffer, pipeline and
        /// resource set are bound. Three vertices are drawn with no vertex buffer, so the shader
        /// must generate the geometry.
        /// </summary>
        public void Render(CommandList cl, Framebuffer fb)
        {
            if (!TryGetActiveArea(out var a)) return;
            UpdateConstants(a, cl);

            cl.SetFramebuffer(fb);
            cl.SetPipeline(pipeline.Pipeline);
            cl.SetFullViewport(0);
            cl.SetGraphicsResourceSet(0, resourceSet);
            cl.Draw(3, 1, 0, 0);
            
        }

        /// <summary>
        /// Plane(-Y, -d) satisfies -y - d = 0, so it is the horizontal plane y =
        /// -dragPlaneDistance. With terrain at height 12 under the mouse, dragPlaneDistance is -12
        /// and the plane is y = 12. The mouse position is divided by the render texture size before
        /// the ray is built.
        /// </summary>
        private bool TryGetMousePlanePoint(out Vector3 a)
        {
            Plane plane = new Plane(-Vector3.UnitY, -dragPlaneDistance);

            Vector2 vector2 = new Vector2(WorldCreator.Renderer.MainRenderTexture.Width,
                WorldCreator.Renderer.MainRenderTexture.Height);

            Ray ray2 = WorldCreator.SceneView.Camera.GetRay(WorldCreator.Input.MousePosition / vector2);
            if (RayExtensions.Intersects(ray2, plane, out var distance))
            {
                a = ray2.GetPosition(distance);
                
                return true;
            }

            a = Vector3.Zero;
            return false;
        }

        /// <summary>
        /// Always refreshes the UI, but raises FilterChanged only when the filter settings are
        /// enabled.
        /// </summary>
        private void OnAreaChanged(FilterSettings a)
        {
            WorldCreator.UpdateUI();
            if(a.Enabled)
                WorldCreator.Change(PropertyChangedType.FilterChanged);
        }

        public void Update()
        {
            var filterAreaSettings = WorldCreator.Properties.BiomeSettings.SelectedFilter?.Settings;
            // No editing happens without an active area or during an invisible mouse drag.
            if (!TryGetActiveArea(out var areaFilter) || WorldCreator.UIManager.IsInvisibleMouseDragging) return;
            
            UpdateCornerPositions();

            if (editMode != EditMode.None)
            {
                // On release, an undo/redo entry is added only if the transform moved. The first
                // action reapplies the final values and the second restores the starting ones.
                // Both copy into locals so the closures keep these values.
                if (!WorldCreator.Input.IsButtonDown(0))
                {
                    if (startTransform != areaFilter.Transform)
                    {
                        var position0 = areaFilter.Position;
                        var scale0 = areaFilter.Scale;
                        var rot0 = areaFilter.Rotation;

                        var position1 = startPosition;
                        var scale1 = startScale;
                        var rot1 = startRotation;

                        ActionManager.Get.Add("Area filter transform", () =>
                        {
                            areaFilter.Position = position0;
                            areaFilter.Scale = scale0;
                            areaFilter.Rotation = rot0;
                            OnAreaChanged(filterAreaSettings);
                        }, () =>
                        {
                            areaFilter.Position = position1;
                            areaFilter.Scale = scale1;
                            areaFilter.Rotation = rot1;
                            OnAreaChanged(filterAreaSettings);
                        });
                    }

                    activeCornerIndex = -1;
                    editMode = EditMode.None;
                }

                else if (TryGetMousePlanePoint(out var vector))
                {
                    var transform0 = areaFilter.Transform;

                    if (editMode == EditMode.Translate)
                    {
                        // Moves the area by the plane offset between the drag start point and the
                        // current point.
                        var vector2 = new Vector2(vector.X, vector.Z) - new Vector2(dragStartPoint.X, dragStartPoint.Z);
                        areaFilter.Position = startPosition + vector2;
                    }
                    else if (editMode == EditMode.Scale)
                    {
                        // Rotates the world-space drag offset into the area's unrotated axes,
                        // using the rotation captured at drag start.
                        Matrix3x2 matrix = Matrix3x2.CreateRotation(-FloatExtensions.DegreesToRadians(startRotation));
                        Vector2 cornerSign = new Vector2(-unitCorners[activeCornerIndex].X, unitCorners[activeCornerIndex].Y) * 2;
                        SKPoint skPoint = unitCorners[(activeCornerIndex + 2) % unitCorners.Length];
                        Vector2 oppositeCorner = new Vector2(skPoint.X, -skPoint.Y) * startScale * 2;
                        Vector2 del = matrix.Transform(new Vector2(vector.X, vector.Z) -
                                                       new Vector2(dragStartPoint.X, dragStartPoint.Z));
                        // With no movement, the result equals startScale. Worked case: corner 0
                        // has cornerSign (1, -1) and oppositeCorner (Sx, -Sy). With startScale (4,
                        // 2) and del (1, 0), the new scale is (3, 2).
                        Vector2 vector10 = (del - oppositeCorner) * -cornerSign;

                        // Shift keeps startScale's aspect ratio and uses the length of the clamped
                        // drag vector as the new size.
                        if (WorldCreator.Input.IsKeyDown(Key.ShiftLeft)) vector10 = vector10.Max(Vector2.Zero).Length() * Vector2.Normalize(startScale);

                        // Negative sizes clamp to zero, so dragging past the opposite corner
                        // collapses the area instead of flipping it.
                        Vector2 vector11 = vector10.Max(Vector2.Zero);

                        // Half of this shift is added to the position so the opposite corner stays
                        // fixed. In the worked case, (1, 0) times (1, -1) is rotated back into
                        // world space, and the center moves 0.5 along X.
                        Vector2 scl = matrix.Invert().Transform((startScale - vector11) * cornerSign);

                        areaFilter.Scale = vector11;
                        areaFilter.Position = startPosition + scl * 0.5f;
                    }
                    else if (editMode == EditMode.Rotate)
                    {
                        Vector2 normalized = Vector2.Normalize(new Vector2(dragStartPoint.X, dragStartPoint.Z) - startPosition);
                        Vector2 normalized2 = Vector2.Normalize(new Vector2(vector.X, vector.Z) - startPosition);

                        // The angle between the start direction and the current direction, both
                        // measured from the area's center, is added to the starting rotation.
                        float num = startRotation +
                                    FloatExtensions.RadiansToDegrees(normalized.GetAngle(normalized2));

                        // Shift snaps to 15-degree steps; for example, 37 / 15 rounds to 2, which
                        // gives 30 degrees.
                        if (WorldCreator.Input.IsKeyDown(Key.ShiftLeft)) num = FloatExtensions.RoundFloat(num / 15) * 15;
                        areaFilter.Rotation = num;
                    }

                    // Notifies only on an actual change, so holding the mouse still during a drag
                    // does not raise repeated filter changes.
                    if(transform0 != areaFilter.Transform) OnAreaChanged(filterAreaSettings);
                }
            }
            else if (WorldCreator.MouseInScene)
            {
	            // While idle, this tracks the negated terrain height under the mouse, so a new
	            // drag uses the height at the click. Without a terrain hit it is 0, which gives
	            // the plane y = 0.
	            dragPlaneDistance = WorldCreator.SceneView.CurrentMouseTerrainIntersectionClamped is { } v0 ? -v0.Y : 0;

                // Checks in priority order: a corner starts a scale, a point inside the area
                // starts a translate, and any other terrain point starts a rotate. Each branch
                // first captures the starting transform values.
                if (WorldCreator.Input.IsButtonPressed(MouseButton.Left) && TryGetMousePlanePoint(out var vector2))
                {
                    for (int j = 0; j < cornerPoints.Length; j++)
                    {
                        // Scans cornerPoints from the last index to the first; the first handle
                        // within 10 pixels wins.
                        var i = cornerPoints.Length - j - 1;
                        bool on = Vector2.Distance(WorldCreator.Input.MousePosition, new Vector2(cornerPoints[i].X, cornerPoints[i].Y)) < 10;
                        if (on)
                        {
                            activeCornerIndex = j;
                            dragStartPoint = vector2;
                            startTransform = areaFilter.Transform;
                            startPosition = areaFilter.Position;
                            startScale = areaFilter.Scale;
                            startRotation = areaFilter.Rotation;
                            editMode = EditMode.Scale;
                            return;
                        }
                    }
                    if (WorldCreator.SceneView.CurrentMouseTerrainIntersectionClamped is { } v)
                    {
                        Vector2 vector = areaFilter.Transform.Invert().Transform(new Vector2(v.X, v.Z));
                        if (vector.X > -0.5f && vector.Y > -0.5f && vector.X < 0.5f && vector.Y < 0.5f)
                        {
                            dragStartPoint = vector2;
                            startTransform = areaFilter.Transform;
                            startPosition = areaFilter.Position;
                            startRotation = areaFilter.Rotation;
                            startScale = areaFilter.Scale;
                            editMode = EditMode.Translate;
                            return;
                        }

                        dragStartPoint = vector2;
                        startTransform = areaFilter.Transform;
                        startPosition = areaFilter.Position;
                        startScale = areaFilter.Scale;
                        startRotation = areaFilter.Rotation;
                        editMode = EditMode.Rotate;
                        startDirection = Vector2.Normalize(new Vector2(dragStartPoint.X, dragStartPoint.Z) - startPosition);
                    }
                }
            }
        }

                  
         private ManagedConstantBuffer<EditorUniforms> constantBuffer;
         private ManagedShader shader;

         /// <summary>
         /// Normalized-coordinate corners with their indices, reordered by depth every frame.
         /// </summary>
         private readonly (Vector4 Vector, int Index)[] projectedCorners;

         /// <summary>
         /// The area's corners in its own unit space, centered on the origin.
         /// </summary>
         private readonly SKPoint[] unitCorners;

         /// <summary>
         /// Screen pixel positions in unit-corner order, used for hit testing in Update.
         /// </summary>
         private readonly SKPoint[] cornerPoints;

         private readonly SKPoint[] sortedScreenCorners;

         private readonly float[] cornerHeights;
         private int activeCornerIndex;

         private EditMode editMode;

         /// <summary>
         /// Compared with the area's transform on release to decide whether an undo entry is
         /// needed.
         /// </summary>
         private Matrix3x2 startTransform;

         private Vector2 startPosition;

         private Vector2 startScale;

         private Vector2 startDirection;

         private float startRotation;

         /// <summary>
         /// Holds the negated height of the drag plane; see TryGetMousePlanePoint.
         /// </summary>
         private float dragPlaneDistance;

         private FilterArea currentArea;

         private ManagedGraphicsPipeline pipeline;

         /// <summary>
         /// The depth texture that resourceSet was created with; a mismatch triggers a rebuild in
         /// UpdateConstants.
         /// </summary>
         private Texture boundDepthTexture;

         private ResourceSet resourceSet;

         /// <summary>
         /// The world point on the drag plane where the current drag began.
         /// </summary>
         private Vector3 dragStartPoint;
    }
}
