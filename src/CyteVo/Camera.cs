/*
 * Produces the view and projection matrices for a 3D scene. The view comes from a fixed Position
 * and LookAt, or, when both Curve3D paths are set, from points sampled along them at an
 * accumulated time in milliseconds. Callers set either, call Update once per frame, then read
 * ViewMatrix and ProjectionMatrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using _3dlinecamera;

namespace CyteVo
{
    public class Camera{
		private static float FOV = MathHelper.PiOver4;
		private static float nearClip = 1.0f;
		private static float farClip = 10000.0f;
		private Matrix _viewMatrix;
		private Matrix _projectionMatrix;
		private float _aspectRatio;
        private double _time=0;
		public Vector3 Position;
		public Vector3 LookAt;

		public Curve3D CameraCurvePosition
		{
			get;
			set;
		}
		
		public Curve3D CameraCurveLookat
		{
			get;
			set;
		}
		
		/// <summary>
		/// The initial projection uses a 40° field of view with planes 1 to 100000; following a
		/// curve replaces it with the 45° field of view and the 1 to 10000 planes held in the
		/// static fields.
		/// </summary>
		public Camera(Viewport viewport){
			_aspectRatio = (float)viewport.Width / (float)viewport.Height;
			_projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(40),
			                                                        _aspectRatio, 1.0f, 100000.0f);
		}
		
		public Matrix ViewMatrix{
			get{return _viewMatrix;}
		}
		
		public Matrix ProjectionMatrix {
			get{return _projectionMatrix;}
		}
			
		
		public void Update(GameTime gameTime){
			if(CameraCurvePosition!=null&&CameraCurveLookat!=null)
			{
				UpdateCameraCurve(gameTime);	
			}
			else{
				_viewMatrix = Matrix.CreateLookAt(Position,LookAt,Vector3.Up);
			}
		}
		
		void UpdateCameraCurve(GameTime gameTime){
			Vector3 campos = CameraCurvePosition.GetPointOnCurve((float)_time);
			Vector3 lookat = CameraCurveLookat.GetPointOnCurve((float)_time);
			
			Position = campos;
			LookAt = lookat;
			_viewMatrix = Matrix.CreateLookAt(campos,lookat,Vector3.Up);
			_projectionMatrix = Matrix.CreatePerspectiveFieldOfView(FOV, _aspectRatio, nearClip, farClip);
			// Time advances after sampling, so the first frame reads both curves at 0 and each
			// later frame at the sum of elapsed milliseconds so far.
			_time+=gameTime.ElapsedGameTime.TotalMilliseconds;
		}
		
	}
}
