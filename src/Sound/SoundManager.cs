/*
 * Plays the game's music and sound effects from one shared instance. Initialize creates and
 * registers the two fade tweens, and GetAssets loads the clips; both must run before any Play or
 * fade call, since the fields stay null until then. Update runs each frame to set MediaPlayer
 * volume from the fade state and to advance the two cooldown timers that throttle collision
 * sounds. Music changes go through the fade-out tween: PlayTimeOfDayMusic registers the next song
 * and FadeMusicIn as callbacks on it, then starts the fade-out. Playback of each effect is skipped
 * while Blocks.SoundVolume is exactly 0.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Blocks.Assets;
using Blocks.Utils.Tweening;

namespace Blocks.Sound
{
    internal class SoundManager
    {
        private const float FADE_DURATION = .5f; // seconds
        private const float THRUSTER_VOLUME_ADJUST = .3f; // [0,1]
        private const float THRUSTER_PAN_AMOUNT = .5f; // [0,1]
        /// <summary>
        /// Minimum seconds between two wood sounds, and separately between two platform sounds,
        /// compared against _woodTimer and _platformTimer.
        /// </summary>
        private const float SOUND_TIMER_LENGTH = .5f;

        private static readonly SoundManager instance = new SoundManager();

        private enum MusicState
        {
            PLAYING,
            FADING_IN,
            FADING_OUT
        }

        private Song _musicDay, _musicDusk, _musicNight;
        private SoundEffect[] _sfxSelect;
        /// <summary>
        /// Each of these is one reusable SoundEffectInstance, so its state, pan and looping can be
        /// controlled, as the thruster needs. The plain SoundEffect fields use fire-and-forget
        /// Play, which lets copies overlap.
        /// </summary>
        private SoundEffectInstance _sfxSuccess, _sfxFailure, _sfxNextLevel, _sfxMoveIn, _sfxMoveOut, _sfxOptionChange, _sfxStateChange, _sfxPerfection, _sfxThruster, _sfxTowerLarge;
        private SoundEffect _sfxExplosion, _sfxTowerSmall;
        private SoundEffect[] _sfxWood;
        private SoundEffect[] _sfxPlatform;

        private float _woodTimer;
        private float _platformTimer;

        private TweenFloat _fadeInTween;
        private TweenFloat _fadeOutTween;
        
        private MusicState _musicState;
        private Blocks.TimeOfDay _currentMusicTimeOfDay;

        private SoundManager() { }

        public static SoundManager Instance { get { return instance; } }


        public void Initialize()
        {
            _musicState = MusicState.PLAYING;
            // Starting at Night matches PlayStartupMusic, so a later PlayTimeOfDayMusic(Night)
            // returns early instead of starting a night song again.
            _currentMusicTimeOfDay = Blocks.TimeOfDay.Night;

            _woodTimer = 0.0f;
            _platformTimer = 0.0f;

            MediaPlayer.IsRepeating = true;
            // Both tweens are built once, running 0 to 1 and 1 to 0, and FadeMusicIn and
            // FadeMusicOut reuse them through Reset and Start.
            _fadeInTween = new TweenFloat(0.0f, 1.0f, FADE_DURATION, 0.0f, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);
            _fadeOutTween = new TweenFloat(1.0f, 0.0f, FADE_DURATION, 0.0f, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);

            TweenManager.Instance.AddTween(_fadeInTween);
            TweenManager.Instance.AddTween(_fadeOutTween);
        }

        public void Update(GameTime gt)
        {
            // A finished fade is recognised only when the tween value exactly equals its EndValue
            // (1 for fade-in, 0 for fade-out). After that, the PLAYING case sets the volume
            // straight to Blocks.MusicVolume.
            if (_musicState == MusicState.FADING_IN && _fadeInTween.Value == _fadeInTween.EndValue)
            {
                _musicState = MusicState.PLAYING;
            }
            else if (_musicState == MusicState.FADING_OUT && _fadeOutTween.Value == _fadeOutTween.EndValue)
            {
                _musicState = MusicState.PLAYING;
            }

            // Volume is only rewritten when it differs from its target, so an unchanged setting
            // costs no MediaPlayer call while playing.
            switch (_musicState)
            {
                case MusicState.PLAYING:
                    {
                        if (MediaPlayer.Volume != Blocks.MusicVolume)
                        {
                            MediaPlayer.Volume = Blocks.MusicVolume;
                        }
                    }
                    break;

                case MusicState.FADING_IN:
                    {
                        // The fade value scales the user's volume: with MusicVolume 0.8 and the
                        // tween at 0.5, the player volume is set to 0.4.
                        if (MediaPlayer.Volume != _fadeInTween.Value * Blocks.MusicVolume) {
                            MediaPlayer.Volume = _fadeInTween.Value * Blocks.MusicVolume;
                        }
                    }
                    break;

                case MusicState.FADING_OUT:
                    {
                        if (MediaPlayer.Volume != _fadeOutTween.Value * Blocks.MusicVolume)
                        {
                            MediaPlayer.Volume = _fadeOutTween.Value * Blocks.MusicVolume;
                        }
                    }
                    break;
            }

            // Both cooldowns grow every frame without bound until a successful PlayRandomWood or
            // PlayRandomPlatform resets them.
            _woodTimer += (float)gt.ElapsedGameTime.TotalSeconds;
            _platformTimer += (float)gt.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// Night music is not loaded here. _musicNight comes only from SetStartupSong, so
        /// PlayNightMusic plays whatever song that call supplied.
        /// </summary>
        public void GetAssets()
        {
            _musicDay = AssetManager.Instance.GetSong("MusicDay");
            _musicDusk = AssetManager.Instance.GetSong("MusicDusk");

            _sfxSelect = new SoundEffect[4];
            _sfxSelect[0] = AssetManager.Instance.GetSound("Select1");
            _sfxSelect[1] = AssetManager.Instance.GetSound("Select2");
            _sfxSelect[2] = AssetManager.Instance.GetSound("Select3");
            _sfxSelect[3] = AssetManager.Instance.GetSound("Select4");

            _sfxWood = new SoundEffect[4];
            _sfxWood[0] = AssetManager.Instance.GetSound("Wood1");
            _sfxWood[1] = AssetManager.Instance.GetSound("Wood2");
            _sfxWood[2] = AssetManager.Instance.GetSound("Wood3");
            _sfxWood[3] = AssetManager.Instance.GetSound("Wood4");

            _sfxPlatform = new SoundEffect[3];
            _sfxPlatform[0] = AssetManager.Instance.GetSound("Platform1");
            _sfxPlatform[1] = AssetManager.Instance.GetSound("Platform2");
            _sfxPlatform[2] = AssetManager.Instance.GetSound("Platform3");

            _sfxSuccess = AssetManager.Instance.GetSound("Success").CreateInstance();
            _sfxFailure = AssetManager.Instance.GetSound("Failure").CreateInstance();
            _sfxNextLevel = AssetManager.Instance.GetSound("NextLevel").CreateInstance();
            _sfxThruster = AssetManager.Instance.GetSound("Thruster").CreateInstance();
            // Looped, so it continues until StopThruster is called; its own volume is fixed at
            // THRUSTER_VOLUME_ADJUST.
            _sfxThruster.IsLooped = true;
            _sfxThruster.Volume = THRUSTER_VOLUME_ADJUST;
            _sfxMoveOut = AssetManager.Instance.GetSound("MoveOut").CreateInstance();
            _sfxMoveIn = AssetManager.Instance.GetSound("MoveIn").CreateInstance();
            _sfxOptionChange = AssetManager.Instance.GetSound("OptionChange").CreateInstance();
            _sfxStateChange = AssetManager.Instance.GetSound("StateChange").CreateInstance();
            _sfxTowerLarge = AssetManager.Instance.GetSound("TowerLarge").CreateInstance();
            _sfxTowerSmall = AssetManager.Instance.GetSound("TowerSmall");
            _sfxPerfection = AssetManager.Instance.GetSound("Perfection").CreateInstance();
            _sfxExplosion = AssetManager.Instance.GetSound("Explosion");
        }

        public void SetStartupSong(Song song)
        {
            this._musicNight = song;
        }

        public void PlayRandomSelect()
        {
            // Random.Next excludes the upper bound, so the index is 0 to 3 for the four clips.
            int index = Blocks.Random.Next(0, _sfxSelect.Length);
            if (Blocks.SoundVolume != 0.0f) _sfxSelect[index].Play();
        }
        public bool PlayRandomWood(float velocity)
        {
            // check sound timer
            if (_woodTimer < SOUND_TIMER_LENGTH || velocity < 20.0f) return false;

            // Impact speed maps linearly to volume, capped at 1: velocity 50 plays at 0.5 and 150
            // at 1.0. Anything under 20 was already rejected, so the quietest sound plays at 0.2.
            velocity = Math.Min(1.0f, velocity / 100.0f);

            int index = Blocks.Random.Next(0, _sfxWood.Length);
            if (Blocks.SoundVolume != 0.0f) _sfxWood[index].Play(velocity, 0.0f, 0.0f);
            // The cooldown resets and true is returned even when SoundVolume is 0 and nothing was
            // heard, so callers see the same throttling either way.
            _woodTimer = 0.0f;
            return true;
        }
        /// <summary>
        /// Uses the same gate and volume curve as PlayRandomWood, but with its own cooldown, so
        /// wood and platform impacts do not block each other.
        /// </summary>
        public bool PlayRandomPlatform(float velocity)
        {
            // check sound timer
            if (_platformTimer < SOUND_TIMER_LENGTH || velocity < 20.0f) return false;

            velocity = Math.Min(1.0f, velocity / 100.0f);

            int index = Blocks.Random.Next(0, _sfxPlatform.Length);
            if (Blocks.SoundVolume != 0.0f) _sfxPlatform[index].Play(velocity, 0.0f, 0.0f);
            _platformTimer = 0.0f;
            return true;
        }
        public void PlaySuccess(bool special)
        {
            if (special)
            {
                if (Blocks.SoundVolume != 0.0f) _sfxPerfection.Play();
            }
            else
            {
                if (Blocks.SoundVolume != 0.0f) _sfxSuccess.Play();
            }
        }
        public void PlayExplosion()
        {
            // NextDouble is in [0, 1), so pan falls in [-1, 1); 0.25 gives -0.5, halfway to the
            // left.
            float pan = (float)Blocks.Random.NextDouble() * 2 - 1;

            if (Blocks.SoundVolume != 0.0f) _sfxExplosion.Play(1f, pan, 0);
        }
        public void PlayThruster(bool left)
        {
            // Play is called only when the loop is not already playing, so repeated calls every
            // frame do not restart it.
            if (_sfxThruster.State != SoundState.Playing && Blocks.SoundVolume != 0.0f) _sfxThruster.Play();
            // Pan is updated on every call, even while playing or muted: left gives -0.5 and right
            // 0.5.
            _sfxThruster.Pan = THRUSTER_PAN_AMOUNT * (left == true ? -1 : 1);
        }
        public void StopThruster()
        {
            // Stopped whatever the sound volume, so a loop started before the volume was turned
            // off does not keep going.
            if (_sfxThruster.State != SoundState.Stopped) _sfxThruster.Stop();
        }
        public void PlayOptionChange()
        {
            if (Blocks.SoundVolume != 0.0f) _sfxOptionChange.Play();
        }
        public void PlayStateChange()
        {
            if (Blocks.SoundVolume != 0.0f) _sfxStateChange.Play();
        }
        public void PlayTowerLarge()
        {
            if (Blocks.SoundVolume != 0.0f) _sfxTowerLarge.Play();
        }
        public void PlayTowerSmall()
        {
            if (Blocks.SoundVolume != 0.0f) _sfxTowerSmall.Play();
        }
        public void PlayNextLevel()
        {
            if (Blocks.SoundVolume != 0.0f) _sfxNextLevel.Play();
        }
        public void PlayFailure()
        {
            if (Blocks.SoundVolume != 0.0f) _sfxFailure.Play();
        }
        public void PlayMoveOut()
        {
            if (Blocks.SoundVolume != 0.0f) _sfxMoveOut.Play();
        }
        public void PlayMoveIn()
        {
            if (Blocks.SoundVolume != 0.0f) _sfxMoveIn.Play();
        }
        public void PlayTimeOfDayMusic(Blocks.TimeOfDay timeOfDay)
        {
            // Compared against the time of day recorded by the last request or song start, so a
            // repeat request during a running fade is ignored.
            if (_currentMusicTimeOfDay == timeOfDay) return;
            
            _currentMusicTimeOfDay = timeOfDay;

            // The matching song's start is queued on the fade-out tween ahead of FadeMusicIn. Any
            // time of day other than Day or Dusk falls back to night music.
            if (timeOfDay == Blocks.TimeOfDay.Day) AddFadeOutCallback(PlayDayMusic);
            else if (timeOfDay == Blocks.TimeOfDay.Dusk) AddFadeOutCallback(PlayDuskMusic);
            else AddFadeOutCallback(PlayNightMusic);

            AddFadeOutCallback(FadeMusicIn);
            FadeMusicOut();
        }
        public void PlayTimeOfDayMusic()
        {
            PlayTimeOfDayMusic(Blocks.CurrentTimeOfDay);
        }
        private void PlayDayMusic()
        {
            // Also records the time of day, which keeps the early-return check in
            // PlayTimeOfDayMusic in step with what MediaPlayer is playing.
            MediaPlayer.Play(_musicDay);
            _currentMusicTimeOfDay = Blocks.TimeOfDay.Day;
        }        
        private void PlayDuskMusic()
        {
            MediaPlayer.Play(_musicDusk);
            _currentMusicTimeOfDay = Blocks.TimeOfDay.Dusk;
        }
        private void PlayNightMusic()
        {
            MediaPlayer.Play(_musicNight);
            _currentMusicTimeOfDay = Blocks.TimeOfDay.Night;
        }
        public void PlayStartupMusic()
        {
            PlayNightMusic();
        }
        public void StopMusic()
        {
            MediaPlayer.Stop();
        }
        public void FadeMusicOut()
        {
            // Setting the state first lets the next Update drive the volume from this tween. Reset
            // and Start reuse the same tween object, created in Initialize, for every fade-out.
            _musicState = MusicState.FADING_OUT;
            _fadeOutTween.Reset();
            _fadeOutTween.Start();
        }
        public void FadeMusicIn()
        {
            _musicState = MusicState.FADING_IN;
            _fadeInTween.Reset();
            _fadeInTween.Start();
        }
        public void AddFadeOutCallback(TransitionCallback callback)
        {
            _fadeOutTween.AddCallback(callback);
        }
        public void AddFadeInCallback(TransitionCallback callback)
        {
            _fadeInTween.AddCallback(callback);
        }
    }
}
