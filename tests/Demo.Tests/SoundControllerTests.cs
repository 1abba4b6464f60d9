/*
 * Drives one SoundController through playing, stopping, muting and unmuting background music, then
 * effect playback, reading its private looping track by reflection after each step to check its
 * state and disposal.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Demo;
using Xunit;

namespace DemoTests
{
    [Collection("Demo")]
    public class SoundControllerTests
    {
        /// <summary>
        /// Shared "Demo" collection fixture whose loaded demo supplies the content manager for the
        /// sound asset.
        /// </summary>
        private DemoFixture _fixture;

        public SoundControllerTests(DemoFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void BackgroundMusicPlaysStopsMutesAndUnmutesAndEffectsPlayAtTheGlobalVolumeUnlessMuted()
        {
            var music = _fixture.Demo.Content.Load<SoundEffect>("drumnbass_v2");
            var sound = new SoundController();
            // Reads the private field anew on each call, so it yields the current instance, or
            // null, after each step.
            Func<SoundEffectInstance> track = () => (SoundEffectInstance)typeof(SoundController).GetField("_bgSe", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sound);

            sound.PlayBackgroundMusic(music);
            var playing = track();
            Assert.Equal(SoundState.Playing, playing.State);
            Assert.True(playing.IsLooped);
            sound.StopBackgroundMusic();
            Assert.Equal(SoundState.Stopped, playing.State);
            Assert.Null(track());

            // While muted the track is kept but not played; unmuting plays it.
            sound.MuteBackgroundMusic();
            sound.PlayBackgroundMusic(music);
            var unplayed = track();
            Assert.Equal(SoundState.Stopped, unplayed.State);
            sound.UnMuteBackgroundMusic();
            Assert.Equal(SoundState.Playing, track().State);
            // The kept instance is disposed once unmuting starts playback.
            Assert.True(unplayed.IsDisposed);
            sound.MuteBackgroundMusic();
            Assert.Null(track());

            sound.GlobalFxVolume = 0.5f;
            sound.PlayEffect(music);
            // A volume the sound card cannot take shows that the global one is used.
            sound.GlobalFxVolume = 2;
            Assert.Throws<ArgumentOutOfRangeException>(() => sound.PlayEffect(music));
            // Muted effects are not played at all.
            sound.IsFxMuted = true;
            // The volume is still 2 here, so passing without an exception shows that the muted
            // effect is skipped.
            sound.PlayEffect(music);
        }
    }
}
