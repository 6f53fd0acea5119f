using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using PEX.Extentions;

/// <summary>
/// Manager for the audio.
/// </summary>
public class AudioManager : MonoBehaviour
{

    public string resourcesRootFolder;

    public AudioSource source;
    public AudioSource mainMusicSource;

    private List<AudioSource> parallelSounds;
    public int maxExhaustedSources = 4;
    private List<AudioSource> exhausted;
    private Dictionary<string, AudioSource> mappedSounds;
    private Dictionary<string, AudioSource> standaloneSources;
    private HashSet<string> stoppingLoops = new HashSet<string>();

    /// <summary>
    /// Holds the component from the first Awake; a second manager that wakes later destroys its own
    /// GameObject.
    /// </summary>
    private static AudioManager _instance;

    private bool _musicOn;
    private bool _soundOn;
    private bool _backgroundMusicPlay;

    private Dictionary<int, AudioSection> sections;

    /// <summary>
    /// Counter shared by fadeIn and fadeOut. Each fade records its value at start and stops
    /// stepping once a newer fade bumps it, so only the latest fade moves the volume.
    /// </summary>
    private int fadeGuard = 0;

    /// <summary>
    /// Gets the singleton instance of the audiomanager (it will create it if it does not exist)
    /// </summary>
    /// <value>The instance.</value>
    public static AudioManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // Lazy creation runs no inspector setup, so the two sources are added here with
                // playOnAwake off to stay silent until a play call.
                var container = new GameObject("AudioManager");
                _instance = container.AddComponent<AudioManager>();
                _instance.resourcesRootFolder = "Audio";
                _instance.source = container.AddComponent<AudioSource>();
                _instance.source.playOnAwake = false;
                _instance.mainMusicSource = container.AddComponent<AudioSource>();
                _instance.mainMusicSource.playOnAwake = false;
            }
            return _instance;
        }
    }

    public bool MusicOn
    {
        get { return _musicOn; }
        set
        {
            _musicOn = value;
            DataManager.MusicEnabled = _musicOn;

            // Pause, not Stop, keeps the music position so turning music back on resumes it.
            if (!_musicOn && mainMusicSource.isPlaying)
            {
                mainMusicSource.Pause();
            }
            else if (_musicOn && !mainMusicSource.isPlaying && BackgroundMusicPlay)
            {
                mainMusicSource.volume = 1.0f;
                mainMusicSource.Play();
            }
        }
    }

    public bool SoundOn
    {
        get { return _soundOn; }
        set
        {
            _soundOn = value;
            DataManager.SoundEnabled = _soundOn;
        }
    }


    /// <summary>
    /// Gets or sets a value indicating whether the main music should be playing
    /// </summary>
    /// <value><c>true</c> if background music play; otherwise, <c>false</c>.</value>
    public bool BackgroundMusicPlay
    {
        get
        {
            return _backgroundMusicPlay;
        }
        set
        {
            _backgroundMusicPlay = value;

            if (!_backgroundMusicPlay)
            {
                StopMainMusic();
            }
        }
    }

    public float BackgroundMusicVolume
    {
        get { return mainMusicSource.volume; }

        // Equal values start no fade. Either direction takes about (difference / 1.5) seconds,
        // e.g. 1.0 to 0.4 takes about 0.4 s.
        set
        {
            if (value > mainMusicSource.volume)
            {
                StartCoroutine(fadeIn(mainMusicSource, 1.5f, value));
            }
            else if (value < mainMusicSource.volume)
            {
                StartCoroutine(fadeOut(mainMusicSource, 1.5f, value));
            }
        }
    }


    public bool StopOnFadeOut { get; set; }


    // Use this for initialization
    void Awake()
    {
        // A duplicate manager, for example from reloading a scene that contains one, destroys
        // itself so the first instance and its state survive.
        if (_instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        
        _instance = this;

        // Settings come from DataManager here; the MusicOn and SoundOn setters write them back.
        _musicOn = DataManager.MusicEnabled;
        _soundOn = DataManager.SoundEnabled;

        parallelSounds = new List<AudioSource>();
        exhausted = new List<AudioSource>();
        mappedSounds = new Dictionary<string, AudioSource>();
        sections = new Dictionary<int, AudioSection>();

        // With this true, a fade that ends at volume 0 also stops the source.
        StopOnFadeOut = true;
        DontDestroyOnLoad(this.gameObject);
    }


    /// <summary>
    /// Gets a free audiosource (either a new one or an idle one)
    /// </summary>
    /// <returns>The free audio source.</returns>
    private AudioSource GetFreeAudioSource()
    {
        AudioSource src = null;
        // Reuses the most recently freed source first. New sources copy rolloff and min distance
        // from the main source so they sound alike.
        if (_instance.exhausted.Count > 0)
        {
            src = _instance.exhausted[_instance.exhausted.Count - 1];
            _instance.exhausted.RemoveAt(_instance.exhausted.Count - 1);
        }
        else
        {
            src = _instance.gameObject.AddComponent<AudioSource>();
            src.rolloffMode = _instance.source.rolloffMode;
            src.minDistance = _instance.source.minDistance;
        }
        return src;
    }


    /// <summary>
    /// Changes the music on/off state
    /// </summary>
    /// <returns>a value indicating if the music is now on or off.</returns>
    public bool SwitchMusicState()
    {
        MusicOn = !MusicOn;
        return _musicOn;
    }


    /// <summary>
    /// Changes the sound on/off state
    /// </summary>
    /// <returns>a value indicating if the sound is now on or off.</returns>
    public bool SwitchSoundState()
    {
        SoundOn = !SoundOn;
        return _soundOn;
    }


    /// <summary>
    /// Plays an oneshoot audio file
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    public static void PlayOneShootAudio(string clipName)
    {
        // The clip is reloaded on every call and replaces whatever this shared source was playing,
        // so one-shots cut each other off.
        if (Instance.SoundOn)
        {
            _instance.source.clip = Resources.Load<AudioClip>(_instance.resourcesRootFolder + "/Sound/" + clipName);
            _instance.source.Play();
        }
	}


    ///////////////////////////  PARALLEL SOUNDS  /////////////
    /// <summary>
    /// Plays a sound on a separate audiosource that will be reutilized after completion
    /// </summary>
    /// <param name="clipName">the soun name</param>
    /// <param name="completionCallback">a callback to execute when playback completes</param>
    public static void PlayParallel(string clipName, Action completionCallback)
    {
        if (Instance.SoundOn)
        {
            var src = _instance.GetFreeAudioSource();
            src.loop = false;
            src.clip = Resources.Load<AudioClip>(_instance.resourcesRootFolder + "/Sound/" + clipName);
            _instance.StartCoroutine(_instance.playAndDispose(src, completionCallback));
        }
    }


    /// <summary>
    /// Plays a sound on a separate audiosource from the specified folder
    /// </summary>
    /// <param name="clipName">the sound name</param>
    /// <param name="folder">the folder where the clip is stored</param>
    public static void PlayParallel(string clipName, string folder = "Sound")
    {
        if (Instance.SoundOn)
        {
            var src = _instance.GetFreeAudioSource();
            src.loop = false;
            src.clip = Resources.Load<AudioClip>(_instance.resourcesRootFolder + "/" + folder + "/" + clipName);
            _instance.StartCoroutine(_instance.playAndDispose(src));
        }
    }


    private IEnumerator playAndDispose(AudioSource src, Action completionCallback = null)
    {
        src.Play();

        // The wait uses the clip length, so a null clip from a failed load throws here and the
        // source is never pooled or freed.
        yield return new WaitForSeconds(src.clip.length);

        //wait for the end of the frame to dispose the audio source, making sure it was played correctly.
        yield return new WaitForEndOfFrame();

        // At most maxExhaustedSources idle sources are kept; extra ones are destroyed so
        // components do not pile up.
        if (exhausted.Count < maxExhaustedSources)
        {
            exhausted.Add(src);
        }
        else
        {
            Destroy(src);
        }

        // The callback runs only after the source has been pooled or destroyed.
        if (completionCallback != null)
        {
            completionCallback();
        }
    }


    /// <summary>
    /// Loads background music without playing it
    /// </summary>
    /// <param name="clipName">the Music name</param>
    public static void LoadMusic(string clipName)
    {
        // Skips reloading when the same clip is already assigned; the match is on the clip's asset
        // name.
        if (Instance.mainMusicSource.clip == null || !_instance.mainMusicSource.clip.name.Equals(clipName))
        {
            _instance.mainMusicSource.clip = Resources.Load<AudioClip>(_instance.resourcesRootFolder + "/Music/" + clipName);
        }
    }

    /// <summary>
    /// Plays a background music 
    /// </summary>
    /// <param name="clipName">The name of the clip in the Files/Audio/Music Directory</param>
    public static void PlayMainMusic(string clipName)
    {
        if (Instance.mainMusicSource.clip == null || !_instance.mainMusicSource.clip.name.Equals(clipName))
        {
            _instance.mainMusicSource.clip = Resources.Load<AudioClip>(_instance.resourcesRootFolder + "/Music/" + clipName);
        }

        // The clip loads even with music off, so a later MusicOn change can start it.
        _instance.mainMusicSource.loop = true;
        if (Instance.MusicOn)
        {
            _instance.mainMusicSource.volume = 1.0f;
            _instance.mainMusicSource.Play();
        }
    }


    /// <summary>
    /// Stops the main music.
    /// </summary>
    public static void StopMainMusic()
    {
        // Fades at rate 1.5 to 0, which also stops the source while StopOnFadeOut is true.
        _instance.StartCoroutine(_instance.fadeOut(_instance.mainMusicSource, 1.5f));
    }


    /// <summary>
    /// Plays a sound in loop that can be stopped at will. 
    /// </summary>
    /// <param name="loopKey">the ID to identify the playback</param>
    /// <param name="clipName">the sound name</param>
    public static void PlayLoop(string loopKey, string clipName, string folder = "Sound")
    {
        // A key already in use is ignored, so a second call never starts a second loop under the
        // same key.
        if (Instance.SoundOn && !Instance.mappedSounds.ContainsKey(loopKey))
        {
            var src = _instance.GetFreeAudioSource();

            src.loop = true;
            src.clip = Resources.Load<AudioClip>(_instance.resourcesRootFolder + "/" + folder + "/" + clipName);
            _instance.mappedSounds.Add(loopKey, src);
            src.Play();
        }
    }


    /// <summary>
    /// Stops a loop playback.
    /// </summary>
    /// <param name="loopKey">the ID to identify the playback</param>
    /// <param name="fadeOut">if the audio should be faded out</param>
    public static void StopLoop(string loopKey, bool fadeOut = true)
    {
        if (Instance.mappedSounds.ContainsKey(loopKey) && !_instance.stoppingLoops.Contains(loopKey))
        {
            var src = _instance.mappedSounds[loopKey];
            // Removal from the map and pooling wait until the fade ends, so during a fade
            // IsPlayingLoop still reports the loop and PlayLoop with that key is ignored.
            Action fader = () =>
            {
                src.Stop();
                _instance.mappedSounds.Remove(loopKey);
                _instance.stoppingLoops.Remove(loopKey);
                if (_instance.exhausted.Count < _instance.maxExhaustedSources)
                {
                    // loop and volume are reset before pooling so the next user of this source
                    // starts without looping and at full volume.
                    src.loop = false;
                    src.volume = 1.0f;
                    _instance.exhausted.Add(src);
                }
                else
                {
                    Destroy(src);
                }
            };

            if (fadeOut)
            {
                _instance.stoppingLoops.Add(loopKey);
                _instance.StartCoroutine(_instance.fadeOut(src, 1.5f, 0.0f, fader));
            }
            else
            {
                fader();
            }
        }
    }

    /// <summary>
    /// Determines whether a loop key is playing.
    /// </summary>
    /// <returns><c>true</c> if is playing loop the specified loopKey; otherwise, <c>false</c>.</returns>
    /// <param name="loopKey">the ID to identify the playback</param>
    public static bool IsPlayingLoop(string loopKey)
    {
        return Instance.mappedSounds.ContainsKey(loopKey) && _instance.mappedSounds[loopKey].isPlaying && _instance.mappedSounds[loopKey].loop;
    }

    /// <summary>
    /// Plays a background music that can be repeated
    /// </summary>
    /// 
    /// <param name="clipName">the Music name</param>
    /// <param name="folder">the folder where the clip is stored</param>
    public static void PlayMusicParallel(string clipName, string folder = "Music")
    {
        // Depends on MusicOn rather than SoundOn and plays once, then goes back to the pool like a
        // parallel sound.
        if (Instance.MusicOn)
        {
            AudioSource src = null;
            if (_instance.exhausted.Count > 0)
            {
                src = _instance.exhausted[_instance.exhausted.Count - 1];
                _instance.exhausted.RemoveAt(_instance.exhausted.Count - 1);
            }
            else
            {
                src = _instance.gameObject.AddComponent<AudioSource>();
                src.rolloffMode = _instance.source.rolloffMode;
                src.minDistance = _instance.source.minDistance;
            }

            src.loop = false;
            src.clip = Resources.Load<AudioClip>(_instance.resourcesRootFolder + "/" + folder + "/" + clipName);
            _instance.StartCoroutine(_instance.playAndDispose(src));
        }
    }

    private IEnumerator fadeOut(AudioSource src, float fadeOutFactor, float finalVolume = 0.0f, Action fadeOutCallback = null)
    {
        fadeGuard++;
        var fadeId = fadeGuard;

        // Each frame lowers the volume by deltaTime times the factor. After the loop the exact
        // target is set, unless a newer fade cut this one short.
        while (src.volume > Mathf.Max(finalVolume, 0.0f) && fadeGuard == fadeId)
        {
            src.volume = src.volume - Time.deltaTime * fadeOutFactor;
            yield return null;
        }

        if (fadeGuard == fadeId)
        {
            src.volume = finalVolume;
            if (finalVolume == 0.0f && StopOnFadeOut)
            {
                src.Stop();
            }
        }

        if (fadeOutCallback != null)
        {
            fadeOutCallback();
        }
    }

    private IEnumerator fadeIn(AudioSource src, float fadeInFactor, float finalVolume = 1.0f)
    {
        // A source that is not playing starts from silence; one already playing fades up from its
        // current volume.
        if (!src.isPlaying)
        {
            src.volume = 0.0f;
            src.Play();
        }
        fadeGuard++;
        var fadeId = fadeGuard;

        // The target is capped at 1 for the loop test, but finalVolume is still assigned exactly
        // afterwards.
        while (src.volume < Mathf.Min(finalVolume, 1.0f) && fadeGuard == fadeId)
        {
            src.volume = src.volume + Time.deltaTime * fadeInFactor;
            yield return null;
        }

        src.volume = finalVolume;
    }


    /// <summary>
    /// Registers a standalone audio source to be used when needed
    /// </summary>
    /// <param name="standaloneSource">the standalone audio source.</param>
    /// <param name="sourceKey">the key to identify the source.</param>
    public void RegisterStandaloneAudioSource(AudioSource standaloneSource, string sourceKey)
    {
        if (standaloneSources == null)
        {
            standaloneSources = new Dictionary<string, AudioSource>();
        }

        // Re-registering a key replaces the earlier source instead of throwing on a duplicate.
        if (standaloneSources.ContainsKey(sourceKey))
        {
            standaloneSources.Remove(sourceKey);
        }
        standaloneSources.Add(sourceKey, standaloneSource);
    }

    /// <summary>
    /// Deregisters a standalone audio source
    /// </summary>
    /// <param name="sourceKey">the key of the source to deregister.</param>
    public void DeregisterStandaloneAudioSource(string sourceKey)
    {
        if (standaloneSources != null) {
            standaloneSources.Remove(sourceKey);
        }
    }

    /// <summary>
    /// Gets the standalone audio source associated with the specified key.
    /// </summary>
    /// <returns>The associated AudioSource, null if there's no registered source with that key.</returns>
    /// <param name="sourceKey">the key of the standalone source.</param>
    public AudioSource StandaloneAudioSource(string sourceKey)
    {
        AudioSource result;
        return TryGetStandaloneAudioSource(sourceKey, out result) ? result : null;
    }

    /// <summary>
    /// Attempts to get the standalone audio source associated with a given key.
    /// </summary>
    /// <returns><c>true</c>, if the required source value has been set, <c>false</c> otherwise.</returns>
    /// <param name="sourceKey">the key of the standalone source.</param>
    /// <param name="requiredSource">the required standalone audio source.</param>
    public bool TryGetStandaloneAudioSource(string sourceKey, out AudioSource requiredSource)
    {
        if (standaloneSources != null)
        {
            return standaloneSources.TryGetValue(sourceKey, out requiredSource);
        }
        requiredSource = null;
        return false;
    }

    public static void RegisterSection(AudioSection section)
    {
        // Last registration wins for a given section ID.
        if (!Instance.sections.ContainsKey(section.ID))
        {
            _instance.sections.Add(section.ID, section);
        }
        else
        {
            _instance.sections[section.ID] = section;
        }
    }

    public static AudioSection GetSection(int sectionId)
    {
        AudioSection result = null;
        Instance.sections.TryGetValue(sectionId, out result);

        return result;
    }


    public interface AudioSection
    {
        int ID { get; }
    }
}
