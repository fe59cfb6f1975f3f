/*
 * A free-flying camera over the terrain that turns per-frame keyboard and mouse input into a
 * position and two angles, and those into view and projection matrices. RotationX (pitch) and
 * RotationY (yaw) drive the forward, up and side basis: their setters rebuild the basis and view
 * matrix, Position rebuilds only the view matrix, and the lens setters rebuild the projection.
 * Update reads the input and the scene view's terrain intersections to move, rotate or orbit,
 * zoom, pan and set focus, then clears the one-frame ignore flags. SetTarget works the other way,
 * deriving the angles from a look direction.
 */
using System;
using System.Numerics;
using Dispatch;
using Veldrid;
using Veldrid.Utilities;
using WorldCreator3.Input;
using WorldCreator3.Settings;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Render {
    /// <summary>
    /// A First-Person camera.
    /// </summary>
    public class Camera {

        public Matrix4x4 View => viewMatrix;
        public Matrix4x4 Projection => projectionMatrix;

        public bool IsDragging { get; private set; }

        private Matrix4x4 viewMatrix;
        private Matrix4x4 projectionMatrix;

        /// <summary>
        /// Each lens setter recomputes the projection immediately, so assigning several in a row
        /// rebuilds it once per assignment.
        /// </summary>
        public float NearPlane { get => nearPlane; set { nearPlane = value; UpdateProjectionMatrix();  } }
        public float FarPlane { get => farPlane; set { farPlane = value; UpdateProjectionMatrix(); } }
        public float AspectRatio { get => aspectRatio; set { aspectRatio = value; UpdateProjectionMatrix(); } }
        public float Fov { get => fov; set { fov = value; UpdateProjectionMatrix(); } }

        /// <summary>
        /// Moving the camera keeps the current basis and only rebuilds the view matrix.
        /// </summary>
        public Vector3 Position { get => position; set {
                position = value; 
                UpdateLookMatrix(); 
            }
        }
        /// <summary>
        /// Pitch is clamped to [-90, 90] degrees while yaw is unbounded. Both setters recompute
        /// forward, up and side from the angles, overwriting any basis that was set directly.
        /// </summary>
        public float RotationX { get => rotationX; set { rotationX = FloatExtensions.Clamp(value, -90f, 90f); UpdateViewMatrix(); } }
        public float RotationY { get => rotationY; set {
                rotationY = value;
                UpdateViewMatrix();
            }
        }

        public Vector3 Forward => forward;
        public Vector3 Up => up;
        public Vector3 Side => side;

        private float nearPlane = 0.1f;
        private float farPlane = 1000f;
        private float aspectRatio = 1f;
        private float fov = 90f;

        /// <summary>
        /// Orbit focus point: set by an Alt-drag orbit and also used as the forward zoom target.
        /// </summary>
        private Vector3? fp;
        /// <summary>
        /// One-frame suppression flags, set by the Ignore methods and cleared at the end of the
        /// next Update that runs with left Control released. While Control is held, only
        /// ignoreNextScrollZoom is cleared.
        /// </summary>
        private bool ignoreNextScrollZoom = false;
        private bool ignoreNextCameraRotate = false;
        private bool ignoreNextInput = false;

        private float rotationX = 0.0f;
        private float rotationY = 0.0f;
        private Vector3 position = new Vector3();

        private Vector3 forward = Vector3.UnitZ;
        private Vector3 side = Vector3.UnitX;
        private Vector3 up = Vector3.UnitY;
        private Vector2 dragStart = Vector2.Zero; // Has to be vector2, because MousePosition is also a Vector2
        /// <summary>
        /// World point grabbed when a middle-button pan starts. It is null when no pan is active or
        /// no terrain was under the mouse.
        /// </summary>
        private Vector3? dragPoint;
        public float MoveSpeed = 1.5f;
        public float LookSpeed = 20f;

        public void IgnoreNextScrollZoom() {
            ignoreNextScrollZoom = true;
        }
        public void IgnoreNextCameraRotate() {
            ignoreNextCameraRotate = true;
        }
        /// <summary>
        /// Suppresses movement, rotation and zoom for the next Update, and through ignoreNextInput
        /// it also disables the middle-button pan.
        /// </summary>
        public void IgnoreNextInput() {
            ignoreNextCameraRotate = true;
            ignoreNextScrollZoom = true;
            ignoreNextInput = true;
        }

        /// <summary>
        /// The pitch rotation about X is multiplied before the yaw about Y, so with row vectors
        /// pitch is applied first. At zero angles, forward is +Z, up is +Y and side is -X.
        /// </summary>
        private void UpdateViewMatrix() {

            Matrix4x4 rotation = Matrix4x4.CreateFromAxisAngle(Vector3.UnitX, -FloatExtensions.DegreesToRadians(rotationX))
                               * Matrix4x4.CreateFromAxisAngle(Vector3.UnitY, -FloatExtensions.DegreesToRadians(rotationY));

            forward = Vector3.TransformNormal(Vector3.UnitZ, rotation);
            up = Vector3.TransformNormal(Vector3.UnitY, rotation);
            side = Vector3.TransformNormal(-Vector3.UnitX, rotation);
            UpdateLookMatrix();
        }

        /// <summary>
        /// Reverses UpdateViewMatrix. Yaw is the direction of side in the XZ plane plus pi; up is
        /// then rotated by that yaw, and pitch is read from its Y and Z components. Both are
        /// returned in degrees, pitch in X and yaw in Y, with yaw in (0, 360].
        /// </summary>
        private Vector2 GetRotation() {
            Vector2 forwardFlat = Vector2.Normalize(new Vector2(this.side.X, this.side.Z));
            float angleY = MathF.Atan2(forwardFlat.Y, forwardFlat.X) + MathF.PI;
            Matrix4x4 rotateToXZ = Matrix4x4.CreateFromAxisAngle(Vector3.UnitY, angleY);
            Vector3 rotUpXZ = Vector3.TransformNormal(this.up, rotateToXZ);
            Vector2 upFlat = Vector2.Normalize(new Vector2(rotUpXZ.Y, rotUpXZ.Z));
            float angleX = -FloatExtensions.RadiansToDegrees(MathF.Atan2(upFlat.Y, upFlat.X));
            angleY = FloatExtensions.RadiansToDegrees(angleY);
            return new Vector2(angleX, angleY);
        }

        /// <summary>
        /// Moves to a fixed start position, aims at (0.5, 0, 0.5) and raises CameraMoved so
        /// dependents refresh.
        /// </summary>
        public void Reset() {

            Position = new Vector3(-0.3f, -0.6f, 0.5001f);
            SetTarget(new Vector3(0.5f, 0, 0.5f), Vector3.UnitY);
            Position = new Vector3(-0.3f, -0.6f, 0.5001f);
            WorldCreator.Change(PropertyChangedType.CameraMoved);
        }

        /// <summary>
        /// Runs once per frame. Holding left Control skips every camera input for that frame.
        /// </summary>
        public void Update() {

            InputManager input = WorldCreator.Input;
            float dt = WorldCreator.DeltaTime;
            bool orbitModifierHeld = input.IsKeyDown(Key.AltLeft);

            if (input.IsKeyDown(Key.ControlLeft)) {
                ignoreNextScrollZoom = false;
            }else {
                bool focusKeyDown = input.IsKeyDown(Key.T);
                if (focusKeyDown) {
                    //Manually Focus and Aperture change with mouse wheel.

                    Vector3? tPos = WorldCreator.SceneView.CurrentMouseTerrainIntersection;
                    if (tPos is Vector3 terrainPosition) {
                        // Focal distance is the camera-to-terrain distance scaled by the terrain
                        // base width. RenderSettingsChanged and a UI refresh fire only when the
                        // value actually changes.
                        float last = WorldCreator.Properties.Scene.FocalDistance;
                        WorldCreator.Properties.Scene.FocalDistance = Vector3.Distance(terrainPosition, this.position) * WorldCreator.Properties.TerrainBase.GetBaseWidth();
                        if (last != WorldCreator.Properties.Scene.FocalDistance) {
                            WorldCreator.Change(PropertyChangedType.RenderSettingsChanged);
                            WorldCreator.UpdateUI();
                        }
                    }
                    float lastAperture = WorldCreator.Properties.Scene.ApertureRadius;
                    // Each wheel unit changes the aperture radius by 0.05, floored at 0.
                    WorldCreator.Properties.Scene.ApertureRadius = FloatExtensions.Max(lastAperture + input.MouseWheelDelta *0.05f, 0f);
                    if (lastAperture != WorldCreator.Properties.Scene.ApertureRadius) {
                        WorldCreator.Change(PropertyChangedType.RenderSettingsChanged);
                        WorldCreator.UpdateUI();
                    }
                }
                //Camera Speed
                float sMul = input.IsKeyDown(Key.ShiftLeft) ? 2 : 1;
                //Move
                if (!ignoreNextInput && !orbitModifierHeld) {
                    // Speed is MoveSpeed, doubled with left Shift. When the terrain offset is
                    // known, speed is further scaled by InterpolateFrom(0.025, 1, ...) applied to
                    // the offset over 0.4 after Saturate.
                    float move = MoveSpeed;
                    move *= sMul;
                    if (WorldCreator.SceneView.CurrentCameraTerrainOffset is float terrainOffset) move *= FloatExtensions.InterpolateFrom(0.025f, 1f, FloatExtensions.Saturate(terrainOffset / 0.4f));

                    if (input.IsKeyDown(Key.W)) {
                        // Forward motion stops once the terrain point under the mouse is within
                        // 0.001 of the camera. S treats the intersection behind the camera the
                        // same way.
                        if (WorldCreator.SceneView.CurrentMouseTerrainIntersection is Vector3 a && Vector3.Distance(a, this.position) < 0.001f) {
                            //If the point we are looking at is the same as the position itself, we dont need to keep going.
                        }
                        else this.Position += this.forward * dt * move;
                    }
                    if (input.IsKeyDown(Key.A)) this.Position -= this.side * dt * move;
                    if (input.IsKeyDown(Key.D)) this.Position += this.side * dt * move;

                    if (input.IsKeyDown(Key.S)) {
                        if(WorldCreator.SceneView.CurrentMouseTerrainIntersectionBack is Vector3 a && Vector3.Distance(a, Position) < 0.001f) {
                            //If the point we are looking at is the same as the position itself, we dont need to keep going.
                        }else this.Position -= this.forward * dt * move;
                    }
                    // Q moves along world +Y but is skipped while the terrain offset is below
                    // 0.001; E has no such check.
                    if (input.IsKeyDown(Key.Q)) {
                        if (WorldCreator.SceneView.CurrentCameraTerrainOffset is float a && a < 0.001f) {
                        }else this.Position += Vector3.UnitY * dt * move;
                    }
                    if (input.IsKeyDown(Key.E)) this.Position -= Vector3.UnitY * dt * move;

                    if (input.IsKeyPressed(Key.F)) {
                        this.Reset();
                    }
                }
                //Rotation with mouse down
                if (!ignoreNextCameraRotate && input.IsButtonDown(MouseButton.Right)) {

                    // The drag callback is registered once per right-button press. It captures
                    // this call's orbitModifierHeld, so Alt at the moment the drag starts (and the
                    // callback's own writes) decides whether the drag orbits or free-looks.
                    if (!IsDragging) {
                        IsDragging = true;
                        dragStart = WorldCreator.Input.MousePosition;
                        WorldCreator.UIManager.StartInvisibleMouseDrag((delta) => {
                            var ldt = delta * WorldCreator.DeltaTime * LookSpeed;
                            if (orbitModifierHeld) {  // Orbit
                                // The first orbit step aims the camera at the default focus (0.5,
                                // 0, 0.5) and keeps that point as fp.
                                if (fp == null) {
                                    fp = new Vector3(0.5f, 0, 0.5f);
                                    SetTarget((Vector3)fp, Vector3.UnitY);
                                    orbitModifierHeld = true;
                                }

                                // Orbit around FOCUS POINT
                                if (fp is Vector3 focusPoint) {
                                    ldt = -ldt;

                                    Vector3 dif = Position - focusPoint;
                                    // ldt.Y becomes the pitch change actually allowed inside [-80,
                                    // 80]. With RotationX 75 and ldt.Y -10, the clamp gives 80, so
                                    // ldt.Y becomes -5 and RotationX ends at 80.
                                    ldt.Y = RotationX - FloatExtensions.Clamp(RotationX - ldt.Y, -80f, 80f);
                                    RotationX -= ldt.Y;
                                    RotationY -= ldt.X;
                                    // Correct the rotation
                                    Vector2 forwardFlat = Vector2.Normalize(new Vector2(dif.X, dif.Z));
                                    // The offset from the focus is turned into the Y-Z plane by
                                    // its horizontal angle, pitched about X by ldt.Y, then turned
                                    // back with the yaw change ldt.X added. Since these are pure
                                    // rotations, the distance to the focus stays the same.
                                    float originalAngle = MathF.Atan2(forwardFlat.X, forwardFlat.Y);
                                    dif = MatrixExtensions.Transform(Matrix4x4.CreateRotationY(-originalAngle), dif);
                                    dif = MatrixExtensions.Transform(Matrix4x4.CreateRotationX(-FloatExtensions.DegreesToRadians(ldt.Y)), dif);
                                    dif = MatrixExtensions.Transform(Matrix4x4.CreateRotationY(originalAngle + FloatExtensions.DegreesToRadians(ldt.X)), dif);

                                    // Apply rotation to Position
                                    Position = dif + focusPoint;
                                }
                            }
                            else {
                                // Free look turns the camera only while the mouse is over the
                                // scene, and it drops any orbit focus.
                                if (WorldCreator.MouseInScene) {
                                    fp = null;
                                    orbitModifierHeld = false;
                                    RotationX += ldt.Y;
                                    RotationY += ldt.X;
                                }
                            }
                        });
                    }
                }else {
                    // Releasing the right button ends the invisible drag and returns the system
                    // cursor to where the drag started.
                    if (!orbitModifierHeld) fp = null;
                    if (!input.IsButtonDown(MouseButton.Right) && IsDragging) {
                        IsDragging = false;
                        WorldCreator.UIManager.EndInvisibleMouseDrag();
                        WorldCreator.UIManager.SetSystemMousePosition(dragStart);
                    }
                }

                //Zoom with mouse wheel
                if (!focusKeyDown && !ignoreNextScrollZoom) {
                    if (WorldCreator.MouseInScene) {
                        if (WorldCreator.Input.MouseWheelDelta != 0) {

                            // Forward wheel targets the orbit focus first, then the terrain under
                            // the mouse. With no target, the camera moves straight along Forward.
                            Vector3? lookPoint = null;
                            if(WorldCreator.Input.MouseWheelDelta > 0) {
                                if (fp is Vector3 focusPoint) lookPoint = focusPoint;
                                else if (WorldCreator.SceneView.CurrentMouseTerrainIntersection is Vector3 worldMouse) lookPoint = worldMouse;
                            }
                            // Scrolling backwards uses the terrain point behind the camera, unless orbiting
                            else {
                                if (fp is not null) lookPoint = null;
                                else if (WorldCreator.SceneView.CurrentMouseTerrainIntersectionBack is Vector3 worldMouse) lookPoint = worldMouse;
                            }

                            // With MoveSpeed 1.5, no Shift, one wheel step and a point 2 away, the
                            // step is min(1 * min(0.135, 1), 1.995) = 0.135. At 0.1 away it
                            // shrinks to 0.0135, and it never exceeds dist - 0.005.
                            if (lookPoint != null) {
                                //We are looking at some position, so we need to correctly translate to move towards that point.
                                //The sign of the projection onto the look direction decides whether the wheel moves towards or away from the point.
                                Vector3 v = (Vector3)lookPoint - Position;
                                // Scrolling back toward the point behind the camera gives a
                                // negative wheel delta and a negative dot product. moveMul is then
                                // positive, so the step moves toward that point, i.e. backwards.
                                float moveMul = WorldCreator.Input.MouseWheelDelta * FloatExtensions.SignOf(Vector3.Dot(forward, v));
                                //Distance between look point & current position
                                float dist = Vector3.Distance(Position, (Vector3)lookPoint);
                                //We cant move all the way there, so we limit the movement.
                                if (dist > 0.001f) {

                                    //Within a distance of 1 the movement slows down, so that you slowly reach your target point
                                    float fixedSpeed = FloatExtensions.Clamp(dist, 0f, 1f);
                                    //Limit distance to scroll forward
                                    if (moveMul > 0) fixedSpeed = FloatExtensions.Max(fixedSpeed, 0f);

                                    //Move speed is our normal speed, sMul is one or two (camera speed)
                                    //The movement stops just short of the point so that we dont overshoot.
                                    this.Position += Vector3.Normalize(v) * FloatExtensions.Min(fixedSpeed * MathF.Min(MoveSpeed * sMul * moveMul * 0.09f, 1.0f), dist - 0.005f);
                                }
                            }
                            else {
                                // Without a target, each wheel unit moves 0.09 * MoveSpeed * sMul
                                // along Forward, backwards for negative deltas.
                                this.Position += this.Forward * MoveSpeed * sMul * WorldCreator.Input.MouseWheelDelta * 0.09f;
                            }
                        }
                    }
                }
                //Pan by dragging with the middle mouse button
                if(!orbitModifierHeld && !ignoreNextInput) {
                    // The ray passes through the mouse position, normalised by the main render
                    // texture size.
                    var ray = this.GetRay(input.MousePosition / new Vector2(WorldCreator.Renderer.MainRenderTexture.Width, WorldCreator.Renderer.MainRenderTexture.Height));

                    if(input.IsButtonDown(MouseButton.Middle)) {
                        // The first middle-button frame with the mouse over the scene grabs the
                        // terrain point. Later frames with more than 0.5 of mouse movement shift
                        // the camera horizontally so that point follows the cursor.
                        if(dragPoint is Vector3 p) {
                            if(input.MouseDelta.Length() > 0.5f) {
                                //Make raycast with known y-axis (drag point y-axis)
                                Plane plane = new Plane(-Vector3.UnitY, p.Y);
                                // Plane(-UnitY, p.Y) holds the points with y = p.Y, the height of
                                // the grabbed point.
                                if(Util.Extensions.RayExtensions.Intersects(ray, plane, out float dist)) {
                                    Vector3 diff = ray.GetPosition(dist) - p;
                                    this.Position -= new Vector3(diff.X, 0, diff.Z);
                                }
                            }
                        }
                        else {
                            if(WorldCreator.MouseInScene) dragPoint = WorldCreator.SceneView.CurrentMouseTerrainIntersection;
                        }
                    }else dragPoint = null;
                }else dragPoint = null;

                // AdjustPos is skipped while Alt is held. The ignore flags are reset last so they
                // cover exactly one Update.
                if (!orbitModifierHeld) AdjustPos();
                ignoreNextScrollZoom = false;
                ignoreNextCameraRotate = false;
                ignoreNextInput = false;
            }
        }

        /// <summary>
        /// Acts only when a terrain offset is known and is zero or negative. In that case it passes
        /// Y plus the offset minus 0.00005 to VectorExtensions.Set.
        /// </summary>
        private void AdjustPos() {
            float? offset = WorldCreator.SceneView.CurrentCameraTerrainOffset;
            if (offset is not float a) return;
            float epsilon = 0.00005f;

            float v = a - epsilon;

            if (a > 0) return;

            Position = VectorExtensions.Set(position, Position.Y + v, 1);
        }

        /// <summary>
        /// Builds the basis by cross products from the look direction, then converts it to angles.
        /// Setting RotationX and RotationY rebuilds the basis from those angles, with pitch clamped
        /// to [-90, 90]. A target equal to the position gives a zero vector, which
        /// Vector3.Normalize turns into NaN.
        /// </summary>
        public void SetTarget(Vector3 target, Vector3 up) {
            this.forward = Vector3.Normalize(target - this.position);
            this.side = Vector3.Cross(this.forward, up);
            this.up = Vector3.Cross(this.side, this.forward);
            Vector2 rot = GetRotation();
            RotationX = rot.X;
            RotationY = rot.Y;
            UpdateLookMatrix();
        }

        /// <summary>
        /// The value passed is half the fov converted to radians, so the default 90 gives pi/4.
        /// </summary>
        private void UpdateProjectionMatrix() {
            projectionMatrix = Matrix4x4.CreatePerspectiveFieldOfView(fov / 180 * MathF.PI * 0.5f, aspectRatio, nearPlane, farPlane);
        }

        /// <summary>
        /// uv runs from 0 to 1 across the view. The view-space direction scales x by M22/M11, which
        /// is the aspect ratio, and uses -|M22| for z. The transposed view matrix, whose rotation
        /// part inverts the view's rotation, turns the direction into world space, and
        /// TransformNormal ignores translation.
        /// </summary>
        public Veldrid.Utilities.Ray GetRay(Vector2 uv) {

            Ray ray = new Ray();
            ray.Direction.X = (uv.X * 2 - 1) * (Projection.M22 / Projection.M11);
            ray.Direction.Y = uv.Y * 2 - 1;
            ray.Direction.Z = -FloatExtensions.AbsFloat(Projection.M22);
            ray.Direction = Vector3.TransformNormal(Vector3.Normalize(ray.Direction), Matrix4x4.Transpose(View));
            ray.Origin = this.position;
            return ray;
        }

        /// <summary>
        /// Maps a world point through View and Projection, divides by W and rescales clip space
        /// from [-1, 1] to [0, 1]. A point straight ahead lands at (0.5, 0.5).
        /// </summary>
        public Vector2 Project(Vector3 v) {
            Vector4 p = new Vector4(v, 1);
            p = Vector4.Transform(Vector4.Transform(p, View), Projection);
            p /= p.W;
            p.X = p.X * 0.5f + 0.5f;
            p.Y = p.Y * 0.5f + 0.5f;
            return new Vector2(p.X, p.Y);
        }

        /// <summary>
        /// Every position, rotation and SetTarget change ends here, so View always reflects the
        /// latest position and basis.
        /// </summary>
        private void UpdateLookMatrix() {
            viewMatrix = Matrix4x4.CreateLookAt(position, position + forward, up);
        }
    }
}
