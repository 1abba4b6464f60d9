using System;
using Microsoft.Xna.Framework;
using Demo.Metro;
using Xunit;

namespace DemoTests
{
    [Collection("Demo")]
    public class MetroTests
    {
        private DemoFixture _fixture;

        public MetroTests(DemoFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheMapFadesInMovesAndTurnsThroughItsWaypointsThenFadesOutAndFinishes()
        {
            Demo.Demo.musicUp = false;
            var metro = _fixture.Load(new MetroPart());
            Color[] screen = null;
            // The translucent grey map shows red; the arcs under it are green.
            Func<int, int, bool> map = (x, y) => screen[y * 800 + x].R > 40;
            int frame = 0;
            while (!metro.Finished && frame < 1000)
            {
                var time = DemoFixture.At(++frame);
                metro.Update(time);
                metro.Draw(time);
                if (frame == 1 || frame == 90 || frame == 165 || frame == 418 || metro.Finished)
                {
                    screen = _fixture.Screen();
                }
                if (frame == 1)
                {
                    Assert.False(map(400, 240), "no fade in");
                }
                if (frame == 90)
                {
                    Assert.True(map(700, 240));
                }
                if (frame == 165)
                {
                    // At (734, 164) the map's right edge has moved into the screen.
                    Assert.False(map(700, 240));
                }
                if (frame == 418)
                {
                    // Turned a quarter at (400, 741): the map's bottom edge stands upright at the
                    // left of the screen.
                    Assert.True(map(10, 240));
                    Assert.False(map(240, 10));
                }
            }
            Assert.InRange(DemoFixture.At(frame).TotalGameTime.TotalSeconds, 20.5, 20.6);
            Assert.All(screen, c => Assert.True(c.R + c.G + c.B < 30, "not faded out"));
        }
    }
}
