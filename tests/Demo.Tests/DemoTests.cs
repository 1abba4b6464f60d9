/*
 * Reads the one shared recording of a full demo run. It checks when the music starts, the order
 * and times at which parts hand over, and that the demo exits by itself. It also checks how the
 * SOUND_SYNC beat table drives musicUp and the beatPhase pulse. Both tests read the same frame
 * list, so neither replays the demo.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace DemoTests
{
    [Collection("Demo")]
    public class DemoTests
    {
        private DemoFixture _fixture;

        public DemoTests(DemoFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void PlaysEachPartInTurnAfterTheLeadInAndExitsItself()
        {
            var frames = _fixture.Run.Frames;
            var start = frames.First(f => f.Time > TimeSpan.FromSeconds(2));
            // Every frame of the lead-in, up to the first one past 2 s, must have the music not
            // playing.
            Assert.All(frames.TakeWhile(f => f != start), f => Assert.NotEqual(SoundState.Playing, f.Music));
            Assert.Equal(SoundState.Playing, start.Music);

            // A handover is the first frame, or any frame where the current or next part's name
            // differs from the frame before.
            var handovers = frames.Where((f, i) => i == 0 || f.Current != frames[i - 1].Current || f.Next != frames[i - 1].Next).ToList();
            // A null next part has a null name, which the string concatenation turns into nothing,
            // giving entries such as "Verticepart/".
            Assert.Equal(new[] { "TileDrawer/Verticepart", "Verticepart/", "TankPart/", "MetroPart/", "LastVerticePart/", "LastVerticePart/LastTileDrawer" },
                handovers.Select(f => f.Current + "/" + f.Next));
            // The tiles run 22 s from the end of the lead-in; the tank and the last tiles come on
            // the demo's clock.
            Assert.InRange(handovers[1].Time.TotalSeconds, 24, 24.1);
            // The ranges are about one 33.3 ms frame wide, because a handover can only land on a
            // frame boundary.
            Assert.InRange(handovers[2].Time.TotalSeconds, 42, 42.04);
            Assert.InRange(handovers[5].Time.TotalSeconds, 100, 100.04);
            Assert.InRange(frames.Last().Time.TotalSeconds, 120.5, 120.6);
            // Exited is set by the Exiting handler that DemoRun attaches, which also cancels the
            // exit so the fixture survives.
            Assert.True(_fixture.Run.Exited);
        }

        [Fact]
        public void BeatWindowsFromTheMusicStartSetMusicUpAndPulseThenTheTableRestarts()
        {
            var frames = _fixture.Run.Frames;
            var began = frames.First(f => f.Time > TimeSpan.FromSeconds(2)).Time;
            int[] sync = Demo.Demo.SOUND_SYNC;
            // A pulse is the frame on which beatPhase is exactly 1, the frame a beat window
            // starts.
            var pulses = frames.Select((f, i) => i).Where(i => frames[i].BeatPhase == 1).ToList();
            // since measures from the first frame after the lead-in, the same origin as the sync
            // table's millisecond entries.
            Func<int, double> since = i => (frames[i].Time - began).TotalMilliseconds;

            Assert.All(frames.Where(f => f.Time >= began && f.Time < began + TimeSpan.FromMilliseconds(sync[0])), f => Assert.False(f.MusicUp));
            // The pulse decays by 8 a second, to 0 by 125 ms.
            for (int k = 1; k <= 4; k++)
            {
                // Each frame is 1/30 s, so k frames after a pulse the phase is 1 - 8k/30: 0.7333
                // at k = 1, and at k = 4 it would be -0.0667, so it is clamped to 0.
                Assert.Equal(Math.Max(0, 1 - 8 * k / 30f), frames[pulses[0] + k].BeatPhase, 4);
            }
            // The first pass pulses on the first frame inside each window, odd windows up.
            for (int window = 0; window < sync.Length - 1; window++)
            {
                // Up to 34 ms late allows one frame of 33.3 ms between the table's time and the
                // frame that sees it.
                Assert.InRange(since(pulses[window]) - sync[window], 0, 34);
                Assert.Equal(window % 2 == 1, frames[pulses[window]].MusicUp);
            }
            // Past the last entry the table starts again, without its leading 1020 ms.
            double restart = since(pulses[sync.Length - 1]);
            // The first pulse of the second pass may lag by up to two frames, 68 ms.
            Assert.InRange(restart - sync[sync.Length - 1], 0, 68);
            for (int window = 0; window < sync.Length - 1; window++)
            {
                // Second-pass windows are timed from the restart pulse, each offset by its table
                // entry minus the first entry, within a frame either side.
                Assert.InRange(since(pulses[sync.Length - 1 + window]) - restart - (sync[window] - sync[0]), -34, 34);
                Assert.Equal(window % 2 == 1, frames[pulses[sync.Length - 1 + window]].MusicUp);
            }
        }
    }
}
