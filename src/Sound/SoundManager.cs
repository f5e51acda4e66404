/*
 * Plays background music on one AudioSource and sound effects on a pool of twenty AudioSource
 * channels, all kept on a single object that survives scene loads. Music changes are queued:
 * PlayBGM stores the next track name and starts a fade-out, and each Update then fades the old
 * clip out, loads the queued clip from DataBase, fades it in and counts down its length to restart
 * it. Effects look up their clip by name, then reuse a channel that already holds a unique clip,
 * take the first idle channel, or replace the channel with the highest priority number. On/off
 * flags and volumes live in SettingsData and are pushed to the sources and to NGUITools when
 * changed.
 */
using System.Collections;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Structs;
using UnityEngine;
using System.Collections.Generic;


namespace Telnenex.SailCraft.Sound
{
    using Camera = UnityEngine.Camera;
    public class SoundManager : MonoBehaviour
    {
        #region Logger

        private class Logger : LoggerSingleton<Logger>
        {
            public Logger()
            {
                SetLoggerName("SoundManager");
            }
        }

        #endregion

        private enum FadeMode
        {
            None,
            FadeIn,
            FadeOut
        }

        /// <summary>
        /// Set by the first Awake and cleared in OnDestroy; other components reach the manager
        /// through Instance.
        /// </summary>
        private static SoundManager mInstance = null;

        /// <summary>
        /// Track that UpdateBGMusic loads once the music source has no clip; it stays set after the
        /// track starts, so UpdateRestart replays the same name.
        /// </summary>
        private string _nextMusicName;
        private string _playingMusicName;
        /// <summary>
        /// Seconds left in the current music clip, counted down by UpdateRestart while
        /// _isBgmLoopping is true.
        /// </summary>
        private float _bgmLength;

        private AudioSource mMusicSource;
        private AudioSource[] mSoundChannel;

        private Transform mCameraTransform = null;
        /// <summary>
        /// Last name passed to PlayBGM, replayed when EnableMusic is switched back on.
        /// </summary>
        private string mLastMusicName;
        private bool _isBgmLoopping;
        private FadeMode _fadeMode;
        /// <summary>
        /// Length in seconds of the current fade; _fadeTimer counts up from zero toward it.
        /// </summary>
        private float _fadeTime;
        private float _fadeTimer;
        private float _bgMusicFadeTime;

        /// <summary>
        /// Size of the effect channel pool created in Start.
        /// </summary>
        private int mSoundChannelsNumber = 20;

        /// <summary>
        /// Channels that were looping and playing when Pause ran; Resume plays exactly these again.
        /// </summary>
        private List<AudioSource> pauseLoopSoundList = new List<AudioSource>();

        public static SoundManager Instance
        {
            get { return mInstance; }
        }

        public bool EnableMusic
        {
            get { return SettingsData.Instance.EnableMusic; }
            // Turning music on replays the last requested track with a 0.1 second fade, or the
            // track for the current game state when none was requested. Turning it off stops the
            // source and clears the clip, both names and the restart countdown, but only while the
            // source is playing.
            set
            {
                SettingsData.Instance.EnableMusic = value;
                if (SettingsData.Instance.EnableMusic)
                {
                    if (mMusicSource != null)
                    {
                        if (!string.IsNullOrEmpty(mLastMusicName))
                        {
                            PlayBGMWithFade(mLastMusicName, 0.1f);
                        }
                        else
                        {
                            var music = GetDefaultBGMName();
                            PlayBGM(music, 0.1f);
                        }
                    }
                }
                else
                {
                    if (mMusicSource != null && mMusicSource.isPlaying)
                    {
                        mMusicSource.Stop();
                        mMusicSource.clip = null;
                        _playingMusicName = string.Empty;
                        _nextMusicName = string.Empty;
                        StopBgmLoopping();
                    }
                }
            }
        }

        /// <summary>
        /// Picks the track by the state machine's current state: lobby gets the main loop, battle
        /// gets the bonus-battle loop for friend battles and the battle loop otherwise, the guide
        /// state also gets the battle loop, and any other or missing state falls back to the main
        /// loop.
        /// </summary>
        private string GetDefaultBGMName()
        {
            if (GameStateMachine.Instance.Current != null)
            {
                if (GameStateMachine.Instance.Current is LobbyState)
                {
                    return "bgm_main_loop";
                }
                else if (GameStateMachine.Instance.Current is BattleState)
                {
                    if (BattleProcess.Instance.BattleType == BattleType.Friend)
                    {
                        return "bgm_bonusbattle_loop";
                    }
                    else
                        return "bgm_battle_loop";
                }
                else if (GameStateMachine.Instance.Current is GuideState)
                {
                    return "bgm_battle_loop";
                }
            }

            return "bgm_main_loop";
        }

        public bool EnableSound
        {
            get { return SettingsData.Instance.EnableSound; }
            // No-op when the value is unchanged. Otherwise every channel's clip is cleared and its
            // component enabled flag and volume follow the setting; in the lobby the looping wave
            // sound is then restarted.
            set
            {
                if (SettingsData.Instance.EnableSound == value) return;

                SettingsData.Instance.EnableSound = value;


                ClearSoundClipResource();
                for (int i = 0; i < mSoundChannel.Length; ++i)
                {
                    mSoundChannel[i].enabled = SettingsData.Instance.EnableSound;
                    mSoundChannel[i].volume = SettingsData.Instance.SoundVolume;
                }

                // When sound has just been turned off, PlaySoundEffect only parks the wave clip on
                // channel 0 without playing it and returns null.
                if (GameStateMachine.Instance.Current != null &&
                    GameStateMachine.Instance.Current is LobbyState)
                    PlaySoundEffect("bgm_wave_loop", true);

                if (value)
                {
                    // The NGUI widget sound volume follows the effect volume while sound is on and
                    // is forced to zero while it is off.
                    NGUITools.soundVolume = SettingsData.Instance.SoundVolume;
                }
                else
                {
                    NGUITools.soundVolume = 0f;
                }
            }
        }

        public float SoundVolume
        {
            get { return SettingsData.Instance.SoundVolume; }
            // Clamps to 0..1 and snaps anything at or below 0.01 to zero, e.g. 0.005 becomes 0 and
            // turns sound off, while 0.5 stays 0.5 and turns it on. EnableSound reads the
            // already-updated setting, so channels end with the new volume either way.
            set
            {
                float v = Mathf.Clamp01(value);
                SettingsData.Instance.SoundVolume = v > 0.01f ? v : 0f;

                if (SettingsData.Instance.SoundVolume > 0f)
                {
                    EnableSound = true;
                }
                else
                {
                    EnableSound = false;
                }

                for (int i = 0; i < mSoundChannel.Length; ++i)
                {
                    mSoundChannel[i].volume = SettingsData.Instance.SoundVolume;
                }

                NGUITools.soundVolume = SettingsData.Instance.SoundVolume;
            }
        }

        public float MusicVolume
        {
            get { return SettingsData.Instance.MusicVolume; }
            // Same clamping and 0.01 snap as SoundVolume. The source volume is set before the
            // enable flag; a nonzero value turns music on (which starts a track) only if it was
            // off, and zero turns music off.
            set
            {
                float v = Mathf.Clamp01(value);
                SettingsData.Instance.MusicVolume = v > 0.01f ? v : 0f;

                // Needs mMusicSource, which Awake creates.
                mMusicSource.volume = SettingsData.Instance.MusicVolume;

                if (SettingsData.Instance.MusicVolume > 0f)
                {
                    if (!EnableMusic)
                    {
                        EnableMusic = true;
                    }
                }
                else
                {
                    EnableMusic = false;
                }
            }
        }

        /// <summary>
        /// Removes the clip reference from every channel; the loop runs to mSoundChannelsNumber, so
        /// mSoundChannel must already exist from Start.
        /// </summary>
        public void ClearSoundClipResource()
        {
            for (int i = 0; i < mSoundChannelsNumber; ++i)
            {
                mSoundChannel[i].clip = null;
            }
        }

        #region Unity method

        private void Awake()
        {
            // The implicit Unity bool check also treats a destroyed instance as absent, so a new
            // manager can take over after the old one is destroyed. Later managers still mark
            // themselves persistent and add their own music source below.
            if (mInstance == null || !mInstance)
            {
                mInstance = this;
            }
                
                
            DontDestroyOnLoad(transform.gameObject);

            // Reuses an AudioSource already on the object or adds one; this becomes the music
            // source, while effect channels are added as separate components in Start.
            mMusicSource = NGUITools.AddMissingComponent<AudioSource>(gameObject);
            mMusicSource.volume = MusicVolume;
        }

        private void Start()
        {
            // Channels are created here rather than in Awake, so the EnableSound, SoundVolume and
            // effect methods assume Start has already run.
            mSoundChannel = new AudioSource[mSoundChannelsNumber];

            for (int i = 0; i < mSoundChannelsNumber; ++i)
            {
                mSoundChannel[i] = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
                mSoundChannel[i].volume = SoundVolume;
                // Unity priority runs from 0 (most important) to 256 (least); new channels start
                // at 128 and take each clip's own priority when used.
                mSoundChannel[i].priority = 128;
            }


            // Music never loops on the source itself; UpdateRestart restarts the track after its
            // length has elapsed.
            mMusicSource.loop = false;
            mMusicSource.volume = MusicVolume;
            mMusicSource.playOnAwake = false;
            mMusicSource.priority = 100;
        }

        private void OnDestroy()
        {
            ClearSoundClipResource();
            mInstance = null;
        }

        #endregion


        private void EnableBgmLoopping(float time)
        {
            _bgmLength = time;
            _isBgmLoopping = true;
        }

        private void StopBgmLoopping()
        {
            _isBgmLoopping = false;
        }


        /// <summary>
        /// Called from Update after UpdateBGMusic. When the countdown set from the clip length
        /// drops below zero, the queued name is requested again through PlayBGM with a one-second
        /// fade: the finished clip is still assigned, so UpdateBGMusic first runs a one-second
        /// fade-out on it, clears it, and only then starts the track over with a fade-in.
        /// </summary>
        public void UpdateRestart()
        {
            if (_isBgmLoopping)
            {
                _bgmLength -= Time.deltaTime;
                if (_bgmLength < 0)
                {
                    StopBgmLoopping();

                    if (EnableMusic)
                    {
                        Instance.PlayBGM(this._nextMusicName, 1.0f);
                    }
                }
            }
        }

        /// <summary>
        /// A null name is recorded as the last music name but otherwise ignored.
        /// </summary>
        public void PlayBGM(string clipName, float fadeTime)
        {
            mLastMusicName = clipName;

            if (clipName == null)
            {
                return;
            }

            if (EnableMusic)
            {
                PlayBGMWithFade(clipName, fadeTime);
            }
            else
            {
                //只更改名字，方便重新启动背景乐样式:
                mMusicSource.clip = null;
                // With music off the source and pending name are emptied, and the name kept in
                // mLastMusicName above is what EnableMusic plays when music returns.
                _nextMusicName = null;
            }
        }

        /// <summary>
        /// Does nothing while music is disabled.
        /// </summary>
        public void StopBGM(float fadeTime)
        {
            if (EnableMusic)
            {
                StartCoroutine(StopBGMWithFade(fadeTime));
            }
        }

        /// <summary>
        /// Ramps volume linearly from MusicVolume down to zero over fadeTime seconds, one step per
        /// frame; with fadeTime 1 and half a second gone the volume is half of MusicVolume. A
        /// fadeTime of zero or less skips the ramp and stops at once. The clip and names are
        /// cleared even when nothing was playing.
        /// </summary>
        private IEnumerator StopBGMWithFade(float fadeTime)
        {
            if (mMusicSource.isPlaying)
            {
                float time = fadeTime;

                while (time > 0)
                {
                    mMusicSource.volume = (time / fadeTime) * MusicVolume;

                    time -= Time.deltaTime;
                    yield return null;
                }

                mMusicSource.Stop();

                StopBgmLoopping();
            }

            mMusicSource.clip = null;
            _playingMusicName = string.Empty;
            _nextMusicName = string.Empty;
        }

        /// <summary>
        /// Only queues the name and starts a fade-out from a zero timer; UpdateBGMusic does the
        /// actual switch on later frames. Calling it again mid-fade replaces the queued name and
        /// restarts the fade-out from full MusicVolume.
        /// </summary>
        private void PlayBGMWithFade(string musicName, float fadeTime)
        {
            this._nextMusicName = musicName;

            //如果在放就执行淡出，然后在淡出中，等到淡出完成后重新开始一个新的
            this._fadeTime = fadeTime;
            _fadeMode = FadeMode.FadeOut;
            this._fadeTimer = 0;
        }

        private IEnumerator StreamPlay(string musicName)
        {
            yield return null;
        }

        /// <summary>
        /// Stops every channel whose clip is the same object as the named entry's clip; unknown
        /// names do nothing.
        /// </summary>
        public void StopSoundEffect(string name)
        {
            SoundProtype protype = DataBase.Instance.GetSoundClip(name);
            if (protype == null)
                return;

            StopSoundEffect(protype);
        }
        public void StopAllSoundEffect()
        {
            for (int i = 0; i < mSoundChannel.Length; ++i)
            {
                mSoundChannel[i].Stop();
            }
        }

        /// <summary>
        /// Only stops the source if it is one of this manager's channels.
        /// </summary>
        public void StopSoundEffect(AudioSource sound)
        {
            if (sound == null)
                return;

            foreach (AudioSource item in mSoundChannel)
            {
                if (item == sound)
                {
                    item.Stop();
                }
            }
        }

        /// <summary>
        /// Unlike the overload above, this stops any source, either at once when timeDelay is zero
        /// or less, or after the delay has elapsed.
        /// </summary>
        public void StopSoundEffect(AudioSource sound, float timeDelay)
        {
            if (sound == null)
                return;
            if (timeDelay <= 0.0f)
            {
                sound.Stop();
            }
            else
            {
                this.StartCoroutine(this.DelayStopSound(sound, timeDelay));
            }
        }

        /// <summary>
        /// The delay is measured in scaled frame time, so it runs slower or faster with
        /// Time.timeScale and does not finish while time is frozen.
        /// </summary>
        private IEnumerator DelayStopSound(AudioSource sound, float timeDelay)
        {
            float timeCount = timeDelay;
            while (timeCount > 0.0f)
            {
                timeCount -= Time.deltaTime;
                yield return null;
            }
            sound.Stop();
        }

        private void StopSoundEffect(SoundProtype audioToStop)
        {
            for (int i = 0; i < mSoundChannelsNumber; ++i)
            {
                AudioClip clip = mSoundChannel[i].clip;

                if (clip == audioToStop.Clip)
                {
                    mSoundChannel[i].Stop();
                }
            }
        }

        /// <summary>
        /// Stops every channel that holds a clip and remembers only those that were looping and
        /// playing; one-shot effects are not brought back.
        /// </summary>
        public void Pause()
        {
            pauseLoopSoundList.Clear();
            for (int i = 0; i < mSoundChannelsNumber; ++i)
            {
                AudioClip clip = mSoundChannel[i].clip;
                if (clip != null)
                {
                    if (mSoundChannel[i].loop && mSoundChannel[i].isPlaying)
                        pauseLoopSoundList.Add(mSoundChannel[i]);
                    mSoundChannel[i].Stop();
                }
            }
        }

        /// <summary>
        /// Play starts each remembered channel from the beginning, since Pause stopped rather than
        /// paused them. The list is not cleared here, only at the next Pause.
        /// </summary>
        public void Resume()
        {
            for (int i = 0; i < pauseLoopSoundList.Count; i++)
            {
                pauseLoopSoundList[i].Play();
            }
        }

        public void PlayOpenSoundEffect()
        {
            // The returned source ignores AudioListener.pause, so this click sound still plays
            // while the listener is paused; it is null when sound is off or the clip is missing.
            var asc = Instance.PlaySoundEffect("button_normal");

            if (asc != null)
            {
                asc.ignoreListenerPause = true;
            }
        }

        /// <summary>
        /// Volume is the sound volume setting scaled by horizontal distance from the main camera.
        /// The scale is 1 up to 15 units, drops 0.1 per unit after that, and never goes below 0.3. For example, 20 units gives 0.5
        /// and 30 units gives 0.3. The y axis is ignored.
        /// </summary>
        public AudioSource PlaySoundEffect(string name, Vector3 pos)
        {
            float volume = 1.0f;
            if (mCameraTransform == null)
            {
                // The main camera's transform is looked up on the first call and cached afterward.
                mCameraTransform = Camera.main.transform;
            }

            if (mCameraTransform != null)
            {
                Vector3 camPos = mCameraTransform.position;
                camPos.y = 0;
                pos.y = 0;

                float dis = Vector3.Distance(camPos, pos);
                volume = 1 - ((dis - 15f) * 0.1f);
                if (volume < 0.3f)
                {
                    volume = 0.3f;
                }
                else if (volume > 1.0f)
                {
                    volume = 1.0f;
                }
            }

            // The distance scale multiplies the sound volume setting, e.g. 20 units with
            // SoundVolume 0.8 plays at 0.4.
            return PlaySoundEffect(name, false, volume * SoundVolume);
        }
        public AudioSource PlaySoundEffect(string name)
        {
            return PlaySoundEffect(name, false, SoundVolume, 0f);
        }
        public AudioSource PlaySoundEffectWithDelayed(string name, float delayed)
        {
            return PlaySoundEffect(name, false, SoundVolume, delayed);
        }
        public AudioSource PlaySoundEffect(string name, bool loop)
        {
            return PlaySoundEffect(name, loop, SoundVolume, 0f);
        }
        public AudioSource PlaySoundEffectWithDelayed(string name, bool loop, float delayed)
        {
            return PlaySoundEffect(name, loop, SoundVolume, delayed);
        }
        /// <summary>
        /// Returns null for an empty name, a name DataBase does not know, or when sound is off;
        /// names are trimmed before lookup.
        /// </summary>
        public AudioSource PlaySoundEffect(string name, bool loop, float volume, float delayed = 0f)
        {
            LoggerSingleton<AppLogger>.Debug("PlaySoundEffect {0}", name);
            if (string.IsNullOrEmpty(name))
                return null;

            name = name.Trim();

            SoundProtype soundClip = DataBase.Instance.GetSoundClip(name);
            if (soundClip == null)
                return null;

            if (!EnableSound)
            {
                // While sound is off the clip is parked on channel 0 without playing.
                mSoundChannel[0].clip = soundClip.Clip;
                return null;
            }

            return PlaySoundEffect(soundClip, loop, volume, delayed);
        }

        /// <summary>
        /// Returns the channel used, or null when sound is off, the clip is missing or destroyed,
        /// or no channel can be replaced.
        /// </summary>
        private AudioSource PlaySoundEffect(SoundProtype soundClip, bool loop, float volume, float delayed)
        {
            AudioSource result = null;

            // A unique sound only restarts a channel that already holds its clip, matched by name.
            // If no channel holds it, a channel is chosen as for any other sound.
            if (EnableSound && soundClip.Clip)
            {

                //查找是否已经在某个音轨上播放了，只播放一次的情况：
                if (soundClip._unique)
                {
                    foreach (AudioSource item in mSoundChannel)
                    {
                        // Matching is by clip name; the reused channel keeps its previous loop
                        // flag and priority, and only the volume and start time change.
                        if (item.clip != null && item.clip.name == soundClip.Clip.name)
                        {
                            item.volume = volume;
                            if (delayed > 0)
                            {
                                item.PlayDelayed(delayed);
                            }
                            else
                            {
                                item.Play();
                            }

                            result = item;
                            break;
                        }
                    }
                }
                if (result == null)
                {
                    bool found = false;

                    int lowestPriorityChannelIdx = -1;
                    int lowestPriority = 0; // remember priority PriorityLowest = 256, PriorityHighest = 0 
                    // The scan stops at the first idle channel; until then it remembers the first
                    // channel with the largest priority number seen, the least important on
                    // Unity's scale. For example, with priorities 128, 200, 200 and all busy,
                    // index 1 is chosen because only a strictly larger number replaces the
                    // candidate.
                    for (int i = 0; i < mSoundChannelsNumber; ++i)
                    {
                        if (mSoundChannel[i].priority > lowestPriority)
                        {
                            lowestPriority = mSoundChannel[i].priority;
                            lowestPriorityChannelIdx = i;
                        }

                        if (!mSoundChannel[i].isPlaying)
                        {
                            mSoundChannel[i].clip = soundClip.Clip;
                            mSoundChannel[i].loop = loop;
                            mSoundChannel[i].priority = soundClip._priority;
                            mSoundChannel[i].volume = volume;
                            if (delayed > 0)
                            {
                                mSoundChannel[i].PlayDelayed(delayed);
                            }
                            else
                            {
                                mSoundChannel[i].Play();
                            }

                            result = mSoundChannel[i];
                            found = true;
                            break;
                        }
                    }

                    // lowestPriority starts at zero, so if every channel has priority 0 no
                    // candidate is found and the sound is dropped with a null result.
                    if (!found && lowestPriorityChannelIdx >= 0
                        && lowestPriorityChannelIdx < mSoundChannelsNumber)
                    {
                        // note: Replace the one of the lowest priority if there isn't an idle track.
                        mSoundChannel[lowestPriorityChannelIdx].Stop();
                        mSoundChannel[lowestPriorityChannelIdx].clip = soundClip.Clip;
                        mSoundChannel[lowestPriorityChannelIdx].loop = loop;
                        mSoundChannel[lowestPriorityChannelIdx].priority = soundClip._priority;
                        mSoundChannel[lowestPriorityChannelIdx].volume = volume;
                        if (delayed > 0)
                        {
                            mSoundChannel[lowestPriorityChannelIdx].PlayDelayed(delayed);
                        }
                        else
                        {
                            mSoundChannel[lowestPriorityChannelIdx].Play();
                        }

                        result = mSoundChannel[lowestPriorityChannelIdx];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fade handling runs before the restart countdown each frame.
        /// </summary>
        private void Update()
        {
            UpdateBGMusic();
            UpdateRestart();
        }

        private void UpdateBGMusic()
        {
            // Fade-out lowers the volume linearly from MusicVolume to zero; when the timer reaches
            // the fade time the source is stopped and its clip cleared, which lets the block at
            // the end start the queued track. With a fade time of zero the stop happens on the
            // first frame.
            if (_fadeMode == FadeMode.FadeOut)
            {
                var deltaTime = Time.deltaTime;
                _fadeTimer += deltaTime;
                mMusicSource.volume = (1f - _fadeTimer / _fadeTime) * this.MusicVolume;

                if (_fadeTimer >= _fadeTime)
                {
                    _fadeMode = FadeMode.None;
                    _fadeTimer = 0f;
                    mMusicSource.Stop();
                    _playingMusicName = string.Empty;

                    StopBgmLoopping();

                    mMusicSource.clip = null;
                }
            }
            else if (_fadeMode == FadeMode.FadeIn)
            {
                _fadeTimer += Time.deltaTime;
                // Fade-in raises volume in proportion to elapsed time, e.g. fade time 1 and 0.25
                // seconds gone gives a quarter of MusicVolume, and holds at MusicVolume once the
                // time is reached.
                mMusicSource.volume = (_fadeTimer > _fadeTime) ? MusicVolume : ((_fadeTimer / _fadeTime) * MusicVolume);

                if (_fadeTimer >= _fadeTime)
                {
                    _fadeMode = FadeMode.None;
                    _fadeTimer = 0f;
                }
            }

            // Runs every frame after the fade step. If no clip was loaded when a fade-out began,
            // this starts the queued track on that same first frame and switches straight to
            // fade-in. The clip is assigned even when music is off, but then it is neither played
            // nor counted down.
            if (mMusicSource.clip == null && !string.IsNullOrEmpty(_nextMusicName))
            {
                var speudoMusic = DataBase.Instance.GetSoundClip(_nextMusicName);
                if (speudoMusic != null)
                {
                    mMusicSource.clip = speudoMusic.Clip;
                    if (EnableMusic)
                    {
                        mMusicSource.volume = 0f;
                        mMusicSource.Play();
                        _playingMusicName = _nextMusicName;
                        // The countdown uses the clip length in seconds, so UpdateRestart fires
                        // once the clip has had time to finish.
                        EnableBgmLoopping(mMusicSource.clip.length);
                        _fadeMode = FadeMode.FadeIn;
                        _fadeTimer = 0f;
                    }
                }
            }
        }
    }


}
