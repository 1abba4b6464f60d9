/*
 * Checks the easing curves at their ends and midpoints, and checks the flip of both tile classes.
 * The tile test drives one tile of each kind through 60 frames with a 100 ms flip time. It checks
 * that each tile keeps full scale before the flip starts and swaps to its back texture at the
 * first frame that reaches zero width. It also checks that each tile ends at full scale, flipped
 * once and no longer flipping.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Common.Easing;
using Xunit;

namespace DemoTests
{
    [Collection("Demo")]
    public class RuleTests
    {
        private DemoFixture _fixture;

        public RuleTests(DemoFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void EasingCurvesRunFromBeginToBeginPlusChangeAlongTheirShape()
        {
            // All six curves share the (time, begin, change, duration) signature, so one delegate
            // type holds them.
            var curves = new Func<float, float, float, float, float>[] { Linear.EaseInOut, Quartic.EaseIn, Quartic.EaseOut, Quintic.EaseIn, Quintic.EaseOut, Quintic.EaseInOut };
            foreach (var ease in curves)
            {
                // Every curve returns begin at time 0 and begin plus change, here 182 - 12 = 170,
                // at the full duration.
                Assert.Equal(182, ease(0, 182, -12, 600), 3);
                Assert.Equal(170, ease(600, 182, -12, 600), 3);
            }
            Assert.Equal(176, Linear.EaseInOut(300, 182, -12, 600), 3);
            // 200 of 400 is t = 0.5, and 0.5 to the fourth is 1/16, so the result is 1 - 1/16.
            Assert.Equal(1 - 1 / 16f, Quartic.EaseIn(200, 1, -1, 400), 5);
            // The out curve uses t - 1 = -0.5, and -(1/16 - 1) is 15/16.
            Assert.Equal(1 - 1 / 16f, Quartic.EaseOut(200, 0, 1, 400), 5);
            Assert.Equal(1 / 32f, Quintic.EaseIn(300, 0, 1, 600), 5);
            Assert.Equal(1 - 1 / 32f, Quintic.EaseOut(300, 0, 1, 600), 5);
            // Time is divided by half the duration: 300 / 600 = 0.5, which is below 1, so the
            // result is half of 0.5 to the fifth, 1/64.
            Assert.Equal(1 / 64f, Quintic.EaseInOut(300, 0, 1, 1200), 5);
            Assert.Equal(0.5f, Quintic.EaseInOut(600, 0, 1, 1200), 5);
            // 900 / 600 = 1.5, minus 2 gives -0.5; (-1/32 + 2) / 2 = 1 - 1/64.
            Assert.Equal(1 - 1 / 64f, Quintic.EaseInOut(900, 0, 1, 1200), 5);
        }

        [Fact]
        public void ATileSwapsToItsBackAtZeroWidthThenGrowsBackAndFlipsOnlyOnce()
        {
            // Two 1 by 1 textures serve as front and back, and Visible is compared with them by
            // reference.
            var front = new Texture2D(_fixture.Device, 1, 1);
            var back = new Texture2D(_fixture.Device, 1, 1);
            foreach (var tile in new IProbe[] { new OpeningTile(front, back), new ClosingTile(front, back) })
            {
                bool swapped = false;
                for (int frame = 1; frame <= 60; frame++)
                {
                    float before = tile.Scale;
                    tile.Update(DemoFixture.At(frame));
                    // The flip starts at 100 ms and takes 400 ms to zero width, then 400 ms back.
                    if (frame < 3)
                    {
                        // Frames 1 and 2 are about 33 ms and 67 ms, before the flip starts at 100
                        // ms.
                        Assert.Equal(1, tile.Scale);
                    }
                    if (!swapped && tile.Visible == back)
                    {
                        swapped = true;
                        Assert.True(tile.Scale <= 0 && before > 0);
                        // Zero width is due at 100 + 400 = 500 ms. Frame 15 falls a hair under 500
                        // ms and frame 16 at about 533 ms, so either frame may show the swap.
                        Assert.InRange(frame, 15, 16);
                    }
                    Assert.Equal(swapped ? back : front, tile.Visible);
                }
                // The flip ends at 900 ms, and 60 frames reach 2 s.
                Assert.Equal(1, tile.Scale);
                Assert.True(tile.Flipped && !tile.Flipping);
            }
        }

        /// <summary>
        /// The probe gives one view of both Tile classes, whose flip state the subclasses below
        /// expose.
        /// </summary>
        private interface IProbe
        {
            float Scale { get; }
            Texture2D Visible { get; }
            bool Flipped { get; }
            bool Flipping { get; }
            void Update(GameTime gameTime);
        }

        private class OpeningTile : Demo.FirstPart.Tile, IProbe
        {
            public OpeningTile(Texture2D front, Texture2D back) : base(front, back, new Rectangle(0, 0, 1, 1), Vector2.Zero)
            {
                // A 100 ms flip start keeps the whole flip within the 60 frames.
                FlipTime = TimeSpan.FromMilliseconds(100);
            }

            public float Scale { get { return FlippingScale; } }
            public Texture2D Visible { get { return _visibleTexture; } }
            bool IProbe.Flipped { get { return Flipped; } }
            bool IProbe.Flipping { get { return Flipping; } }
        }

        private class ClosingTile : Demo.LastTiles.Tile, IProbe
        {
            public ClosingTile(Texture2D front, Texture2D back) : base(front, back, new Rectangle(0, 0, 1, 1), Vector2.Zero)
            {
                FlipTime = TimeSpan.FromMilliseconds(100);
            }

            public float Scale { get { return FlippingScale; } }
            public Texture2D Visible { get { return _visibleTexture; } }
            bool IProbe.Flipped { get { return Flipped; } }
            bool IProbe.Flipping { get { return Flipping; } }
        }
    }
}
