/*
 * Plays the closing tiles over a gold scene, one frame at a time, and samples one pixel row of the
 * render target to follow the bottom-left tile. The tile stays gold before its flip and is
 * narrowed with black at both ends mid-flip. It shows the credit colour after the flip, darkens
 * during the fade, and is all black once the part finishes near 20.5 s.
 */
using System;
using Microsoft.Xna.Framework;
using Demo.LastTiles;
using Xunit;

namespace DemoTests
{
    [Collection("Demo")]
    public class ClosingTilesTests
    {
        private DemoFixture _fixture;

        public ClosingTilesTests(DemoFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TilesShowTheLastSwirlFlipInPlaceToTheCreditsThenFadeToBlackAndFinish()
        {
            // musicUp is static on Demo and shared by every test, so it is cleared before this
            // part runs.
            Demo.Demo.musicUp = false;
            var tiles = _fixture.Load(new LastTileDrawer());
            tiles.LoadContent(_fixture.Filled(Color.Gold));
            Color[] pixels = null;
            // The bottom-left tile, x 10 to 180 once the gaps open at 5 s, flips at 7 s.
            Func<int, Color> at = x => pixels[389 * 800 + x];
            for (int frame = 1; frame <= 616; frame++)
            {
                var time = DemoFixture.At(frame);
                tiles.Update(time);
                // Frame 616 is about 20.53 s and frame 615 about 20.5 s; Finished must be false
                // before 615, true at 616, and may be either value on the boundary frame 615.
                Assert.True(tiles.Finished == (frame == 616) || frame == 615, "finished at " + time.TotalGameTime);
                tiles.Draw(time);
                // pixels is refreshed only on the checked frames, and frame 615's copy is the one
                // the final assertion reads.
                if (frame == 200 || frame == 220 || frame == 250 || frame == 594 || frame == 615)
                {
                    pixels = DemoFixture.Pixels(tiles.RenderTarget);
                }
                if (frame == 200)
                {
                    Assert.Equal(Color.Gold, at(95));
                }
                if (frame == 220)
                {
                    // 300 ms into the flip the tile has narrowed about its own centre.
                    Assert.Equal(Color.Gold, at(95));
                    Assert.Equal(Color.Black, at(20));
                    Assert.Equal(Color.Black, at(170));
                }
                if (frame == 250)
                {
                    // Frame 250, about 8.33 s, is past the 7 s flip plus its two 400 ms halves, so
                    // the tile's front now shows the credit colour.
                    Assert.Equal(new Color(27, 161, 226), at(95));
                }
                if (frame == 594)
                {
                    // About 300 ms into the fade the credit tile is darkened, not yet black.
                    Assert.InRange(at(95).B, 1, 225);
                }
            }
            Assert.All(pixels, c => Assert.Equal(Color.Black, c));
        }
    }
}
