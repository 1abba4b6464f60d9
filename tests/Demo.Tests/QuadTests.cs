/*
 * Builds one quad centred at (5, 0, 0), facing +Z with up along +Y, 2 wide and 4 high. It checks
 * the corner properties, the vertex order and texture coordinates, the shared normal, and that
 * both index triangles wind clockwise seen from the normal.
 */
using Microsoft.Xna.Framework;
using Demo;
using Xunit;

namespace DemoTests
{
    public class QuadTests
    {
        [Fact]
        public void CornersAndVerticesLieAroundTheOriginAndFaceTheNormal()
        {
            // Half the width and half the height give corners at x 4 and 6 and at y -2 and 2, all
            // at z 0.
            var quad = new Quad(new Vector3(5, 0, 0), Vector3.Backward, Vector3.Up, 2, 4);

            Assert.Equal(new[] { new Vector3(4, 2, 0), new Vector3(6, 2, 0), new Vector3(4, -2, 0), new Vector3(6, -2, 0), new Vector3(5, -2, 0) },
                new[] { quad.UpperLeft, quad.UpperRight, quad.LowerLeft, quad.LowerRight, quad.LowerCenter });
            // The vertices run lower-left, upper-left, lower-right, upper-right.
            Assert.Equal(new[] { quad.LowerLeft, quad.UpperLeft, quad.LowerRight, quad.UpperRight }, System.Array.ConvertAll(quad.Vertices, v => v.Position));
            Assert.All(quad.Vertices, v => Assert.Equal(Vector3.Backward, v.Normal));
            // Texture v grows downward: the lower-left corner is (0, 1) and the upper-right is (1,
            // 0).
            Assert.Equal(new Vector2(0, 1), quad.Vertices[0].TextureCoordinate);
            Assert.Equal(new Vector2(1, 0), quad.Vertices[3].TextureCoordinate);
            // Both triangles wind clockwise seen from the normal's side, the side XNA draws.
            for (int i = 0; i < 6; i += 3)
            {
                var a = quad.Vertices[quad.Indexes[i]].Position;
                var b = quad.Vertices[quad.Indexes[i + 1]].Position;
                var c = quad.Vertices[quad.Indexes[i + 2]].Position;
                // A negative dot product of the triangle's cross product with the normal means
                // clockwise when seen from the normal's side.
                Assert.True(Vector3.Dot(Vector3.Cross(b - a, c - a), quad.Normal) < 0);
            }
        }
    }
}
