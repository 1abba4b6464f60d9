using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Demo.TankRoaming;
using Xunit;

namespace DemoTests
{
    [Collection("Demo")]
    public class TankTests
    {
        private DemoFixture _fixture;

        public TankTests(DemoFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheTankDrivesOverTheHeightmapGroundAndThePartFinishesOnceItLeavesIt()
        {
            // Before the demo's camera cuts, which start at 44.7 s of the demo.
            Demo.Demo._elapsedTime = TimeSpan.Zero;
            Demo.Demo.musicUp = false;
            Demo.Demo.beatPhase = 0;
            var tank = _fixture.Load(new TankPart());

            int frame = 0;
            while (!tank.Finished && frame < 1000)
            {
                tank.Update(DemoFixture.At(++frame));
                tank.Draw(DemoFixture.At(frame));
                if (frame == 100)
                {
                    // The camera rides 650 above the tank, which has settled on the flat
                    // heightmap's 64 / 8 levels of 100 units.
                    Assert.Equal(800 + 650, tank.Camera.Position.Y, 1);
                    Assert.Contains(new Color(166, 93, 3), _fixture.Screen());
                }
                if (frame == 200)
                {
                    Assert.Equal((197 * 100 - 200 * 35) + 2200, tank.Camera.Position.Z, 1);
                }
            }
            // 35 units a frame from row 197 to row 1, then 15 frames to lift the ground away.
            Assert.InRange(frame, 560, 580);
        }
    }
}
