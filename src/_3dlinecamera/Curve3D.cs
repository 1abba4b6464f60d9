using Microsoft.Xna.Framework;

namespace _3dlinecamera
{
    /// <summary>
    /// A path through 3D space, one XNA Curve per axis. The cameras read it in milliseconds of
    /// game time, so points are keyed in milliseconds.
    /// </summary>
    public class Curve3D
    {
        private Curve _curveX = new Curve();
        private Curve _curveY = new Curve();
        private Curve _curveZ = new Curve();

        public void AddPoint(Vector3 point, float time)
        {
            _curveX.Keys.Add(new CurveKey(time, point.X));
            _curveY.Keys.Add(new CurveKey(time, point.Y));
            _curveZ.Keys.Add(new CurveKey(time, point.Z));
            // Smooth tangents make the path pass through each point without a corner.
            _curveX.ComputeTangents(CurveTangent.Smooth);
            _curveY.ComputeTangents(CurveTangent.Smooth);
            _curveZ.ComputeTangents(CurveTangent.Smooth);
        }

        public Vector3 GetPointOnCurve(float time)
        {
            return new Vector3(_curveX.Evaluate(time), _curveY.Evaluate(time), _curveZ.Evaluate(time));
        }
    }
}
