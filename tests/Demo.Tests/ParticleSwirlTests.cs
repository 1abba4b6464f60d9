/*
 * First checks the wireframe that the model processor put into the "abraham" model's Tag: 12
 * triangles, each stored as three chained edges between corners of a 300 by 200 by 700 box. Those
 * corners are then projected with the swirl's camera and placement. The part runs to frame 810,
 * about 27 s. At frame 775, about 25.8 s, not every projected corner may be lit yet; by the last
 * frame every corner has a line near it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo.SecondPart;
using Xunit;

namespace DemoTests
{
    [Collection("Demo")]
    public class ParticleSwirlTests
    {
        private DemoFixture _fixture;

        public ParticleSwirlTests(DemoFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void After26SecondsTheSegmentsMorphOntoTheModelsEdgesAndAreDrawnInPlace()
        {
            // The built model's Tag holds each triangle of the box as three edges, in pairs.
            var tag = (Dictionary<string, object>)_fixture.Demo.Content.Load<Model>("abraham").Tag;
            var edges = (List<Vector3>)tag["Vertices"];
            // 12 triangles times 3 edges times 2 endpoints gives 72 positions, and 36 indices.
            Assert.Equal(12 * 3 * 2, edges.Count);
            Assert.Equal(12 * 3, ((List<short>)tag["Polygons"]).Count);
            for (int i = 0; i < edges.Count; i += 6)
            {
                // Each edge starts where the previous one ends, and the last edge ends at the
                // first edge's start, so every six positions form a closed triangle.
                Assert.Equal(new[] { edges[i + 1], edges[i + 3], edges[i + 5] }, new[] { edges[i + 2], edges[i + 4], edges[i] });
                // The three starting points differ, so no triangle is degenerate.
                Assert.Equal(3, new[] { edges[i], edges[i + 2], edges[i + 4] }.Distinct().Count());
            }
            Assert.All(edges, v => Assert.True(Math.Abs(v.X) == 150 && (v.Y == 0 || v.Y == 200) && Math.Abs(v.Z) == 350, "not a corner of the box: " + v));

            Demo.Demo.musicUp = false;
            var swirl = _fixture.Load(new Verticepart());
            // One Update gives the part's Camera a view matrix to project with.
            swirl.Update(DemoFixture.At(1));
            var viewport = _fixture.Device.Viewport;
            var projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(30), viewport.AspectRatio, 1, 20000);
            // The world matrix translates by (21, 1, 1) and then rotates 1 radian about Y. Only
            // corners at least 10 px inside the 800 by 480 screen are kept, so Lit's 8 px window
            // stays within the pixel array.
            var corners = edges.Distinct().Select(v => viewport.Project(v, projection, swirl.Camera.ViewMatrix, Matrix.CreateTranslation(21, 1, 1) * Matrix.CreateRotationY(1)))
                .Where(p => p.X >= 10 && p.X < 790 && p.Y >= 10 && p.Y < 470).ToList();
            Assert.NotEmpty(corners);
            for (int frame = 2; frame <= 810; frame++)
            {
                swirl.Update(DemoFixture.At(frame));
                swirl.Draw(DemoFixture.At(frame));
                if (frame == 775)
                {
                    var early = DemoFixture.Pixels(swirl.RenderTarget);
                    Assert.False(corners.All(c => Lit(early, c)), "the wireframe showed before 26 s");
                }
            }
            var pixels = DemoFixture.Pixels(swirl.RenderTarget);
            Assert.All(corners, c => Assert.True(Lit(pixels, c), "no line at corner " + c));
        }

        /// <summary>
        /// Whether a line passes within 8 px of a projected point; the glow jitters by up to 4.
        /// </summary>
        private static bool Lit(Color[] pixels, Vector3 at)
        {
            // The window runs from 8 px before to 8 px after the point on each axis, 17 by 17
            // pixels, and counts a pixel as lit when its channel sum is over 30.
            for (int y = (int)at.Y - 8; y <= at.Y + 8; y++)
            {
                for (int x = (int)at.X - 8; x <= at.X + 8; x++)
                {
                    var c = pixels[y * 800 + x];
                    if (c.R + c.G + c.B > 30)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
