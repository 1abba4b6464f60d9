/*
 * Checks two camera classes against one contract. With only a position curve set, the view stays
 * the look-at matrix from Position to LookAt. Once both curves are set, each Update moves Position
 * and LookAt onto the curves and rebuilds the view from the new values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using _3dlinecamera;
using Xunit;

namespace DemoTests
{
    public class CameraTests
    {
        [Theory]
        [InlineData(typeof(CyteVo.Camera))]
        [InlineData(typeof(Demo.LastVertice.Camera))]
        public void WithBothCurvesTheCameraMovesAlongThemByMillisecondsElseItLooksFromPositionToLookAt(Type type)
        {
            // Using dynamic lets one test body drive both camera types, each constructed from an
            // 800 by 480 viewport.
            dynamic camera = Activator.CreateInstance(type, new Viewport(0, 0, 800, 480));
            camera.Position = new Vector3(1, 2, 3);
            camera.LookAt = Vector3.Zero;
            var position = new Curve3D();
            position.AddPoint(new Vector3(0, 0, 100), 0);
            position.AddPoint(new Vector3(1000, 0, 100), 1000);
            var lookAt = new Curve3D();
            lookAt.AddPoint(Vector3.Zero, 0);
            lookAt.AddPoint(new Vector3(0, 500, 0), 1000);

            // One curve alone does not drive the camera.
            camera.CameraCurvePosition = position;
            camera.Update(DemoFixture.At(1));
            Assert.Equal(Matrix.CreateLookAt(new Vector3(1, 2, 3), Vector3.Zero, Vector3.Up), (Matrix)camera.ViewMatrix);

            camera.CameraCurveLookat = lookAt;
            for (int frame = 1; frame <= 10; frame++)
            {
                camera.Update(DemoFixture.At(frame));
                // Each Update reads the curves where the last one left them, then moves on one
                // frame's milliseconds.
                float time = (float)DemoFixture.At(frame - 1).TotalGameTime.TotalMilliseconds;
                Assert.Equal(position.GetPointOnCurve(time), (Vector3)camera.Position);
                Assert.Equal(lookAt.GetPointOnCurve(time), (Vector3)camera.LookAt);
                Assert.Equal(Matrix.CreateLookAt(camera.Position, camera.LookAt, Vector3.Up), (Matrix)camera.ViewMatrix);
            }
            // The curve passes exactly through its first key.
            Assert.Equal(new Vector3(0, 0, 100), position.GetPointOnCurve(0));
            // The last Update read the curves at frame 9, about 300 ms, so the camera lies between
            // the curve's start at x 0 and its end at x 1000, within 1 to 500.
            Assert.InRange(((Vector3)camera.Position).X, 1, 500);
        }
    }
}
