/*
 * Plays music and sound effects through an audio mixer, driven by named triggers configured in the
 * inspector. PlayMusic stops all music triggers, moves the mixer to the chosen trigger's snapshot
 * and starts its intro-then-loop coroutine. PlaySound starts all cues of a sound trigger in
 * parallel coroutines, each picking one clip. All playback borrows AudioSource components from a
 * pool on this GameObject through ClaimSource and hands them back through ReleaseSource. The
 * volume properties map 0–1 onto the mixer's -80 to 0 dB parameters and persist the settings on
 * each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;


public class AudioManager: MonoBehaviour
{
    [Serializable]
    public class AudioSettingsState
    {
        public float musicVolume = 1f;
        public float soundVolume = 1f;
    }

    private static AudioManager _instance;
    /// <summary>
    /// Nested trigger and cue classes use this to run coroutines on the manager and to claim pooled
    /// sources.
    /// </summary>
    public static AudioManager instance => Main.instance.audioManager;
    private AudioSettingsState _audioSettings = new AudioSettingsState();

    public AudioSettingsState audioSettings => _audioSettings;

    /// <summary>
    /// How an AudioCue picks a clip: Random avoids repeating the last one, Sequence steps to the
    /// next, and Provided uses the index passed to PlaySound.
    /// </summary>
    public enum AudioCuePlaybackStyle
    {
        Random,
        Sequence,
        Provided
    }

    [Serializable]
    private class MusicTrigger
    {
        [SerializeField]
        private string _name;
        [SerializeField]
        private AudioClip _intro;
        [SerializeField]
        private AudioClip _loop;
        [SerializeField, Tooltip("Ignored if loop is empty, otherwise, this is the period of time to wait after triggering the intro.")]
        private float _loopTrigger;
        [SerializeField]
        private bool _resumeFromLastPoint;
        /// <summary>
        /// Loop position that Stop saves while the loop source is playing; Play resumes from it
        /// when _resumeFromLastPoint is set.
        /// </summary>
        private float _lastPlaybackSeconds;

        [SerializeField]
        private AudioMixerSnapshot _snapshot;
        [SerializeField]
        private AudioMixerGroup _outputGroup;

        private Coroutine _playCoroutine;
        private AudioSource _introSource;
        private AudioSource _loopSource;

        public string name => _name;
        public AudioMixerSnapshot snapshot => _snapshot;

        public void Play()
        {
            // Stopping first releases any sources from an earlier play, so calling Play twice does
            // not hold two sets of pooled sources.
            Stop();

            IEnumerator coroutine;
            
            // A saved position of exactly 0 counts as nothing saved, so the intro plays again from
            // the start.
            if (_resumeFromLastPoint && _lastPlaybackSeconds != 0)
            {
                coroutine = ResumeCoroutine(_outputGroup);
            }
            else
            {
                coroutine = PlayCoroutine(_outputGroup);
            }

            _playCoroutine = instance.StartCoroutine(coroutine);
        }

        public void Stop()
        {
            if (_playCoroutine != null)
            {
                instance.StopCoroutine(_playCoroutine);
                _playCoroutine = null;
            }

            // Only a loop that is actually playing updates the position; stopping during the intro
            // wait keeps the earlier value.
            if (_loopSource != null && _loopSource.isPlaying)
            {
                _lastPlaybackSeconds = _loopSource.time;
            }

            if (_introSource != null)
            {
                _introSource.Stop();
                instance.ReleaseSource(_introSource);
                _introSource = null;
            }

            if (_loopSource != null)
            {
                _loopSource.Stop();
                instance.ReleaseSource(_loopSource);
                _loopSource = null;
            }
        }

        /// <summary>
        /// Resuming skips the intro and restarts only the loop at the saved time; with no loop clip
        /// it plays nothing.
        /// </summary>
        private IEnumerator ResumeCoroutine(AudioMixerGroup outputGroup)
        {
            if (_loop != null)
            {
                _loopSource = instance.ClaimSource(outputGroup);
                _loopSource.clip = _loop;
                _loopSource.time = _lastPlaybackSeconds;
                _loopSource.loop = true;
                _loopSource.Play();
            }

            yield break;
        }

        /// <summary>
        /// Both sources are claimed up front so that Stop can release them even if it interrupts
        /// the intro wait. The loop starts _loopTrigger real-time seconds after the intro starts,
        /// unaffected by Time.timeScale; with no intro it starts at once.
        /// </summary>
        private IEnumerator PlayCoroutine(AudioMixerGroup outputGroup)
        {
            if (_intro != null)
            {
                _introSource = instance.ClaimSource(outputGroup);
            }

            if (_loop != null)
            {
                _loopSource = instance.ClaimSource(outputGroup);
            }

            if (_intro != null)
            {
                _introSource.clip = _intro;
                _introSource.Play();
                yield return new WaitForSecondsRealtime(_loopTrigger);
            }

            if (_loop != null)
            {
                _loopSource.clip = _loop;
                _loopSource.loop = true;
                _loopSource.Play();
            }
        }
    }

    [Serializable]
    private class SoundTrigger
    {
        [SerializeField]
        private string _name;
        /// <summary>
        /// A _limit above 0 caps how many plays of this trigger may be in progress at once; 0 or
        /// less means no cap.
        /// </summary>
        [SerializeField, HideInInspector]
        private int _limit;
        [SerializeField]
        private List<AudioCue> _cues;

        private int _playing;
        /// <summary>
        /// Allows one start per frame; ClearFrameLimit resets it at the end of the frame, and calls
        /// in between are dropped.
        /// </summary>
        private bool _alreadyStartedThisFrame;

        public string name => _name;

        public void Play(int index = -1, float timeScale = 1.0f)
        {
            if ((_limit > 0 && _playing >= _limit) || _alreadyStartedThisFrame)
            {
                return;
            }

            _alreadyStartedThisFrame = true;
            instance.StartCoroutine(ClearFrameLimit());
            instance.StartCoroutine(PlayAllCues(index, timeScale));
        }

        private IEnumerator ClearFrameLimit()
        {
            yield return new WaitForEndOfFrame();
            _alreadyStartedThisFrame = false;
        }

        /// <summary>
        /// activeCues counts cues still running. Each cue's callback decrements it, and _playing,
        /// which the limit check reads, drops only once all have finished; with no cues the wait
        /// passes at once.
        /// </summary>
        private IEnumerator PlayAllCues(int index = -1, float timeScale = 1.0f)
        {
            ++_playing;

            int activeCues = 0;
            for (int i = 0; i < _cues.Count; ++i)
            {
                ++activeCues;
                instance.StartCoroutine(PlayCueThen(_cues[i], index, timeScale, () => --activeCues));
            }

            yield return new WaitUntil(() => activeCues == 0);

            --_playing;
        }

        private IEnumerator PlayCueThen(AudioCue cue, int index, float timeScale, Action then)
        {
            yield return instance.StartCoroutine(cue.PlayCoroutine(index, timeScale));
            then();
        }
    }

    [Serializable]
    private class AudioCue
    {
        /// <summary>
        /// Delay before the clip starts, multiplied by the timeScale given to PlaySound.
        /// </summary>
        [SerializeField]
        private float _time;
        [SerializeField]
        private List<AudioClip> _clips;
        [SerializeField]
        private AudioCuePlaybackStyle _playbackStyle;

        /// <summary>
        /// Starts at 0, so the first Sequence play picks clip 1 when there are several clips.
        /// </summary>
        private int _lastPlayed;

        public IEnumerator PlayCoroutine(int index = -1, float timeScale = 1.0f)
        {
            if (_clips.Count == 0)
            {
                yield break;
            }

            // Random with a single clip falls through here and plays clip 0.
            int playingIndex = 0;
            if (_playbackStyle == AudioCuePlaybackStyle.Provided)
            {
                if (index == -1)
                {
                    index = 0;
                }
                // Wraps large indices: index 5 with 3 clips plays clip 2, and -1 means clip 0.
                playingIndex = index % _clips.Count();
            }
            else if (_playbackStyle == AudioCuePlaybackStyle.Random && _clips.Count > 1)
            {
                // Range with int arguments excludes its maximum, so this picks from Count-1 values
                // and shifts any pick at or past the last clip up by one. With 3 clips and
                // _lastPlayed 1, picks 0 or 1 become 0 or 2.
                playingIndex = UnityEngine.Random.Range(0, _clips.Count() - 1);
                if (playingIndex >= _lastPlayed)
                {
                    ++playingIndex;
                }
            }
            else if (_playbackStyle == AudioCuePlaybackStyle.Sequence)
            {
                // With 3 clips and _lastPlayed 2 this plays clip 0.
                playingIndex = (_lastPlayed + 1) % _clips.Count();
            }

            // Unlike the music intro wait, this delay is scaled by Time.timeScale.
            yield return new WaitForSeconds(_time * timeScale);

            var source = instance.ClaimSource(instance._soundOutputGroup);
            source.clip = _clips[playingIndex];
            source.Play();
            _lastPlayed = playingIndex;

            // The source is held for the clip's length and then returned to the pool without an
            // explicit Stop.
            yield return new WaitForSeconds(source.clip.length);
            instance.ReleaseSource(source);
        }
    }

    [SerializeField]
    private AudioMixer _audioMixer;
    [SerializeField]
    private AudioMixerSnapshot _musicSilenceSnapshot;
#pragma warning disable CS0618 // Type or member is obsolete
    [SerializeField, FormerlySerializedAs("_musicCues")]
    private List<MusicTrigger> _musicTriggers;
#pragma warning restore CS0618 // Type or member is obsolete

    private Dictionary<string, MusicTrigger> _musicTriggerLookupCache;
    /// <summary>
    /// Built on first use from _musicTriggers; duplicate names make ToDictionary throw, and an
    /// unknown name in PlayMusic throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, MusicTrigger> _musicTriggerLookup => _musicTriggerLookupCache ?? (_musicTriggerLookupCache = _musicTriggers.ToDictionary(x => x.name, x => x));

    [SerializeField]
    private AudioMixerGroup _soundOutputGroup;
    [SerializeField]
    private List<SoundTrigger> _soundTriggers;

    private Dictionary<string, SoundTrigger> _soundTriggerLookupCache;
    /// <summary>
    /// Same lazy build for sound triggers; an unknown name in PlaySound throws.
    /// </summary>
    private Dictionary<string, SoundTrigger> _soundTriggerLookup => _soundTriggerLookupCache ?? (_soundTriggerLookupCache = _soundTriggers.ToDictionary(x => x.name, x => x));

    [SerializeField]
    private float _defaultSilenceTransitionDuration = 1.0f;
    [SerializeField]
    private float _defaultScreenTransitionDuration = 0.25f;

    private List<AudioSource> _claimedSources = new List<AudioSource>();
    private List<AudioSource> _dynamicSourcePool = new List<AudioSource>();

    public void Initialize()
    {
        musicVolume = _audioSettings.musicVolume;
        soundVolume = _audioSettings.soundVolume;
    }

    public void PlayMusic(string musicTriggerName, float? duration = null)
    {
        // Also stops the trigger about to play, which saves its loop position for a resume.
        StopMusic();

        var trigger = _musicTriggerLookup[musicTriggerName];

        // A null duration uses the default screen transition time; an explicit value, even 0, is
        // used as given.
        trigger.snapshot.TransitionTo(duration == null ? _defaultScreenTransitionDuration : duration.Value);
        trigger.Play();
    }

    /// <summary>
    /// A null name stops every music trigger.
    /// </summary>
    public void StopMusic(string exceptTriggerWithName = null)
    {
        foreach (var trigger in _musicTriggers)
        {
            if (trigger.name != exceptTriggerWithName)
            {
                trigger.Stop();
            }
        }
    }

    public void Silence(float? duration = null)
    {
        StopMusic();

        // Stops music first, then fades the mixer to the silence snapshot over the default or
        // given duration.
        _musicSilenceSnapshot.TransitionTo(duration == null ? _defaultSilenceTransitionDuration : duration.Value);
    }

    public void PlaySound(string soundTriggerName, int index = -1, float timeScale = 1.0f)
    {
        _soundTriggerLookup[soundTriggerName].Play(index, timeScale);
    }

    public float musicVolume
    {
        get { return GetNormalizedVolume("MusicVolume"); }
        // Each assignment updates the tracked settings object and writes the whole store at once.
        set
        {
            _audioSettings.musicVolume = value;
            SetNormalizedVolume("MusicVolume", value);
            PersistentStore.instance.UpdateTrackedObject(_audioSettings);
            PersistentStore.instance.WriteAll();
        }
    }

    public float soundVolume
    {
        get { return GetNormalizedVolume("SoundVolume"); }
        set
        {
            _audioSettings.soundVolume = value;
            SetNormalizedVolume("SoundVolume", value);
            PersistentStore.instance.UpdateTrackedObject(_audioSettings);
            PersistentStore.instance.WriteAll();
        }
    }

    private void SetNormalizedVolume(string property, float volume)
    {
        // Maps 0–1 linearly onto -80 to 0 dB, so 0.5 gives -40; Lerp clamps values outside 0–1.
        _audioMixer.SetFloat(property, Mathf.Lerp(-80f, 0f, volume));
    }

    private float GetNormalizedVolume(string property)
    {
        float volume;
        _audioMixer.GetFloat(property, out volume);
        // Inverse of the mapping above, reading the mixer rather than _audioSettings: -40 dB reads
        // back as 0.5.
        return (volume + 80.0f) / 80.0f;
    }

    /// <summary>
    /// When the pool is empty a new AudioSource component is added to this GameObject; otherwise
    /// the last pooled source is reused with loop and time reset.
    /// </summary>
    private AudioSource ClaimSource(AudioMixerGroup outputGroup)
    {
        if (_dynamicSourcePool.Count == 0)
        {
            var source = gameObject.AddComponent<AudioSource>();
            _dynamicSourcePool.Add(source);
        }
        var poolIndex = _dynamicSourcePool.Count - 1;
        var claimedSource = _dynamicSourcePool[poolIndex];
        claimedSource.outputAudioMixerGroup = outputGroup;
        claimedSource.loop = false;
        claimedSource.time = 0.0f;
        _dynamicSourcePool.RemoveAt(poolIndex);
        _claimedSources.Add(claimedSource);
        return claimedSource;
    }

    private void ReleaseSource(AudioSource source)
    {
        // Release does not stop the source, so callers stop it first when it may still be playing.
        _claimedSources.Remove(source);
        _dynamicSourcePool.Add(source);
    }
}
