using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using _3dlinecamera;

namespace Demo.LastVertice
{
    /// <summary>
    /// "Totally useful" camera class
    /// </summary>
    public  class Camera
    {
        /// <summary>
        /// Field of View
        /// </summary>
        private static float FOV = MathHelper.PiOver4;
        /// <summary>
        /// Near clipping plane distance
        /// </summary>
        private static float nearClip = 1f;
        /// <summary>
        /// Far clipping plane distance
        /// </summary>
        private static float farClip = 10000.0f;
        /// <summary>
        /// Our Viewing Matrix
        /// </summary>
        private Matrix _viewMatrix;
        /// <summary>
        /// Our projection Matrix
        /// </summary>
        private Matrix _projectionMatrix;
        /// <summary>
        /// Our aspect ratio for our projection matrix
        /// </summary>
        private float _aspectRatio;
        /// <summary>
        /// Current time used for calculating Positon and LookAt points on a duration (milliseconds)
        /// </summary>
        private double _time;
        /// <summary>
        /// The position of our camera!
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// The point for our camera to view
        /// </summary>
        public Vector3 LookAt;
        /// <summary>
        /// Generates our camera!
        /// </summary>
        /// <param name="viewport">Our viewport to use (for aspetct ratio)</param>
        public Camera(Viewport viewport)
        {
            // The float casts prevent integer division: 800 / 480 would give 1.
            _aspectRatio = (float)(viewport.Width) / (float)(viewport.Height);
            // Used only when no curves are set. Curve mode replaces it with FOV and the static
            // clip planes.
            _projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(40f), _aspectRatio, 1f, 100000.0f);
        }
        /// <summary>
        /// Gets our view matrix
        /// </summary>
        public Matrix ViewMatrix
        {
            get
            {
                return _viewMatrix;
            }
        }
        /// <summary>
        /// Gets our projection martix
        /// </summary>
        public Matrix ProjectionMatrix
        {
            get
            {
                return _projectionMatrix;
            }
        }
        /// <summary>
        /// Returns our camera position along our Curve
        /// </summary>
        public Curve3D CameraCurvePosition { get; set; }
        /// <summary>
        /// returns our camera LookAt Along our curve
        /// </summary>
        public Curve3D CameraCurveLookat { get; set; }
        /// <summary>
        /// Updates the camera based on the passed in game time (for animation)
        /// </summary>
        /// <param name="gameTime">The current game time</param>
        public void Update(GameTime gameTime)
        {
            // Both curves must be set. Otherwise the public Position and LookAt fields are used
            // directly.
            if (CameraCurvePosition != null && CameraCurveLookat != null)
            {
                UpdateCameraCurve(gameTime);
            }
            else
            {
                // Rebuilt on every call, so changes to Position or LookAt take effect at the next
                // Update. ViewMatrix stays all zeros until the first Update.
                _viewMatrix = Matrix.CreateLookAt(Position, LookAt, Vector3.Up);
            }
        }
        /// <summary>
        /// Updates the camera on our Position and LookAt curve
        /// </summary>
        /// <param name="gameTime">the current game time</param>
        private void UpdateCameraCurve(GameTime gameTime)
        {
            //get the values from our curves
                Vector3 position = CameraCurvePosition.GetPointOnCurve((float)_time);
                // Sampled before _time advances, so the first update reads the curves at 0.
                Vector3 lookat = CameraCurveLookat.GetPointOnCurve((float)_time);

                //Update our camera
                Position = position;
                LookAt = lookat;
                _viewMatrix = Matrix.CreateLookAt(position, lookat, Vector3.Up);
                _projectionMatrix = Matrix.CreatePerspectiveFieldOfView(FOV, _aspectRatio, nearClip, farClip);
                // Advances in milliseconds, so the curves must be parameterised in milliseconds.
                _time = _time + gameTime.ElapsedGameTime.TotalMilliseconds;
        }
    }
}
