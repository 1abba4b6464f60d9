/*
 * Plays the opening tiles for 662 frames over a next scene cleared to gold, so a tile showing gold
 * has flipped to its back. Every sixth frame the test draws, samples each tile's centre and
 * records the first time it turns gold. It also checks that the mail tile's pixels change while
 * its front shows, and that the gaps fill with gold after 16.8 s. Finished must become true
 * exactly at 22 s. Each tile must turn between 0.4 and 0.61 s after its listed flip time, and
 * never turn back.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Demo.FirstPart;
using Xunit;

namespace DemoTests
{
    [Collection("Demo")]
    public class OpeningTilesTests
    {
        private DemoFixture _fixture;

        public OpeningTilesTests(DemoFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TilesFlipOnceToTheNextSceneThenTheGapsCloseAndThePartFinishesAt22Seconds()
        {
            Demo.Demo.musicUp = false;
            var device = _fixture.Device;
            // The next scene is cleared to gold before the part loads, making gold the colour of
            // every tile's back.
            device.SetRenderTarget(_fixture.Demo.NextScreen);
            device.Clear(Color.Gold);
            var tiles = _fixture.Load(new TileDrawer());
            // Flip times by tile, 2 * column + row, row 0 at the bottom.
            double[] flips = { 12, 7, 6, 8, 3, 2, 12.5, 10 };
            var shown = new double?[8];
            Color[] mail = null;

            for (int frame = 1; frame <= 662; frame++)
            {
                var time = DemoFixture.At(frame);
                tiles.Update(time);
                Assert.Equal(time.TotalGameTime >= TimeSpan.FromSeconds(22), tiles.Finished);
                // Drawing every sixth frame samples every 200 ms.
                if (frame % 6 != 0)
                {
                    continue;
                }
                tiles.Draw(time);
                var pixels = DemoFixture.Pixels(tiles.RenderTarget);
                Func<int, int, bool> gold = (x, y) => pixels[y * 800 + x] == Color.Gold;
                for (int i = 0; i < 8; i++)
                {
                    // Tile i sits in column i / 2 and row i % 2, 182 px apart with its 172 px face
                    // centred 86 px in; tile 3, for example, is sampled at x 278, y 202.
                    bool back = gold(10 + 182 * (i / 2) + 86, 298 - 182 * (i % 2) + 86);
                    // Once a tile has shown gold it must keep showing it.
                    Assert.True(back || shown[i] == null, "tile " + i + " turned back");
                    if (back && shown[i] == null)
                    {
                        shown[i] = time.TotalGameTime.TotalSeconds;
                    }
                }
                // The mail tile, column 1 of the upper row, counts while its front shows.
                var count = Enumerable.Range(116, 172).SelectMany(y => pixels.Skip(y * 800 + 192).Take(172)).ToArray();
                // Frames 30 and 60 are 1 s and 2 s, and the mail tile's region must differ between
                // them.
                if (frame == 30 || frame == 60)
                {
                    Assert.True(mail == null || !mail.SequenceEqual(count), "the mail count did not change");
                    mail = count;
                }
                // Until 16.2 s the gap between tiles and the strip above them are empty; 600 ms
                // later both show the next scene.
                bool closed = time.TotalGameTime.TotalSeconds > 16.8;
                if (closed || time.TotalGameTime.TotalSeconds < 16.2)
                {
                    Assert.Equal(closed, gold(187, 389));
                    Assert.Equal(closed, gold(400, 50));
                }
            }
            for (int i = 0; i < 8; i++)
            {
                // A tile is first seen gold once its flip has passed halfway, 400 ms in, and
                // sampling every 200 ms adds up to one more step.
                Assert.InRange(shown[i].Value - flips[i], 0.4, 0.61);
            }
        }
    }
}
