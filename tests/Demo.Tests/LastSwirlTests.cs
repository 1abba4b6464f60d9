/*
 * Runs the last swirl part for 70 frames and checks that particles are drawn and have moved. Each
 * frame is updated and drawn into the part's render target. That target is reduced to a 40 by 24
 * grid of 20 px cells at frames 60 and 70. The test then counts the lit cells and the cells whose
 * state changed.
 */
using System.Linq;
using Demo.LastVertice;
using Xunit;

namespace DemoTests
{
    [Collection("Demo")]
    public class LastSwirlTests
    {
        private DemoFixture _fixture;

        public LastSwirlTests(DemoFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheParticlesMoveAndAreDrawnIntoTheRenderTarget()
        {
            Demo.Demo.musicUp = false;
            var swirl = _fixture.Load(new LastVerticePart());
            bool[] before = null;
            for (int frame = 1; frame <= 70; frame++)
            {
                swirl.Update(DemoFixture.At(frame));
                swirl.Draw(DemoFixture.At(frame));
                if (frame == 60)
                {
                    // The frame-60 grid is the reference that the frame-70 grid is compared with
                    // ten frames later.
                    before = LitCells(DemoFixture.Pixels(swirl.RenderTarget));
                }
            }
            var after = LitCells(DemoFixture.Pixels(swirl.RenderTarget));
            Assert.True(before.Count(lit => lit) > 50, "no particles drawn");
            // The glow jitters the picture by a few pixels only; ten frames move most particles
            // into other 20 px cells.
            Assert.True(before.Zip(after, (a, b) => a != b).Count(moved => moved) > before.Count(lit => lit) / 2, "the particles did not move");
        }

        private static bool[] LitCells(Microsoft.Xna.Framework.Color[] pixels)
        {
            // An 800 by 480 target cut into 20 px squares gives 40 columns and 24 rows.
            var cells = new bool[40 * 24];
            for (int i = 0; i < pixels.Length; i++)
            {
                // For example, the pixel at x 45, y 25 lands in row 1, column 2, cell 42; one
                // pixel whose channel sum is over 30 is enough to light its cell.
                cells[i / 800 / 20 * 40 + i % 800 / 20] |= pixels[i].R + pixels[i].G + pixels[i].B > 30;
            }
            return cells;
        }
    }
}
