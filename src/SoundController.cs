using System;
using System.Windows;
using System.Windows.Threading;
using Common.Easing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace Demo
{
    public class SoundController
    {
        /// <summary>
        /// The fade timer fires every 33 ms, so a fade takes 37 ticks: 36 ticks reach 1188 ms and
        /// the 37th reaches 1221 ms, which passes FadeLength.
        /// </summary>
        private const int FadeTick = 33;
        private const int FadeLength = 1200;
        
        public SoundController()
        {
            GlobalFxVolume = 1.0f;
            GlobalBackgroundVolume = 1.0f;
            _fadetimer = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(FadeTick)};
            _fadetimer.Tick += this._fadetimer_Tick;

            // When the game loses control of the media player, the handler stops the looping
            // background track.
            MediaPlayer.MediaStateChanged += MediaPlayer_MediaStateChanged;
        }

        private void MediaPlayer_MediaStateChanged(object sender, EventArgs e)
        {
            if (!MediaPlayer.GameHasControl)
                this.StopBackgroundMusic();
        }

        private void _fadetimer_Tick(object sender, EventArgs e)
        {
            _elapsedfadeTime += FadeTick;
            // Eases the media player volume from 0 towards 1 over FadeLength, then scales it by
            // GlobalBackgroundVolume.
            MediaPlayer.Volume = Quintic.EaseInOut(_elapsedfadeTime, 0.0f, 1.0f, FadeLength) * GlobalBackgroundVolume;
            if (_elapsedfadeTime >= FadeLength)
            {
                // The last tick sets the exact target volume, because the elapsed time can
                // overshoot 1200 ms. Resetting the counter lets the next fade start from zero.
                MediaPlayer.Volume = GlobalBackgroundVolume;
                _fadetimer.Stop();
                _elapsedfadeTime = 0;
            } 
        }

        public void UpdateState()
        {
            if (!MediaPlayer.GameHasControl)
                this.StopBackgroundMusic();
            else
            {
                // Clearing _bgE makes PlayBackgroundMusic treat the remembered effect as new, so
                // it builds a fresh looping instance whenever none exists or the current one is
                // not playing.
                SoundEffect newBg = this._bgE;
                if (_bgSe == null || (_bgSe != null && _bgSe.State != SoundState.Playing))
                {
                    this.StopBackgroundMusic();
                    _bgE = null;
                    this.PlayBackgroundMusic(newBg);
                }
            }

        }

        /// <summary>
        /// The shared instance is created lazily on first access.
        /// </summary>
        public static SoundController Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new SoundController();
                }
                return _current;
            }   
        }

        public void PlayBackgroundMusic(SoundEffect effect)
        {
            if (MediaPlayer.GameHasControl)
            {
                // The current instance is stopped only when switching to a different effect.
                if (_bgE != effect && _bgSe!=null && _bgSe.State == SoundState.Playing)
                    this.StopBackgroundMusic();


                // A null effect leaves the current state unchanged.
                if (_bgE != effect || _bgSe == null)
                {
                    if (effect != null)
                    {
                        _bgE = effect;
                        if (_bgSe != null)
                            _bgSe.Dispose();
                        _bgSe = _bgE.CreateInstance();
                        _bgSe.IsLooped = true;
                        // While muted, the instance is created but not played, and _bgE remembers
                        // the track for UnMuteBackgroundMusic.
                        if (!_isBackgroundMusicMuted)
                        {
                            _bgSe.Play();
                        }
                    }
                    
                }
            }
        }

        public void StopBackgroundMusic()
        {
            // Only a playing instance is stopped immediately and released. An instance in any
            // other state stays referenced.
            if (_bgSe != null && _bgSe.State == SoundState.Playing)
            {
                _bgSe.Stop(true);
                _bgSe = null;
            }
        }

        public void MuteBackgroundMusic()
        {
            _isBackgroundMusicMuted = true;
            this.StopBackgroundMusic();
        }
        public void UnMuteBackgroundMusic()
        {
            _isBackgroundMusicMuted = false;
            if (_bgE != null)
            {
                // _bgE is nulled before replaying so PlayBackgroundMusic sees a changed effect and
                // rebuilds the instance.
                var sound = _bgE;
                _bgE = null;
                this.PlayBackgroundMusic(sound); 
            }
        }

        public void PlayEffect(SoundEffect effect)
        {
            // Plays the effect at GlobalFxVolume with no pitch shift and centred pan. The instance
            // is not tracked afterwards.
            if (!_isFxMuted)
                effect.Play(GlobalFxVolume, 0.0f, 0.0f); 
        }

        private bool _isBackgroundMusicMuted = false;
        private static SoundController _current;
        private DispatcherTimer _fadetimer;

        private SoundEffectInstance _bgSe;
        private SoundEffect _bgE;


        public float GlobalBackgroundVolume { get; set; }
        public float GlobalFxVolume { get; set; }


        public bool IsFxMuted
        {
            get { return _isFxMuted; }
            set { _isFxMuted = value; }
        }

        private int _elapsedfadeTime = 0;
        private bool _isFxMuted;
    }
}
