using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's sound player: SFX (delayed, clamped, panned by screen x, from a ratio of the clip), UI SFX, keyed
/// loops (start clip, loop clip, end clip), sequences, and the music with its volume, fades and ducking. All of it
/// is kept in its own state and on the AudioSources it owns; the engine's AudioSources play the sound.
/// </summary>
public class AudioManager : SingletonComponent<AudioManager>
{
    #region Consts

    private const float DEFAULT_CLAMP_INTERVAL = 0.1f;
    private const float LOOP_FADE_OUT_DURATION = 0.5f;
    private const float MUSIC_FADE_OUT_DURATION = 1f;
    private const float MAX_PANNING = 0.8f;

    #endregion

    #region Nested types

    private enum eLoopPhase
    {
        START,
        LOOP,
        FADING
    }

    /// <summary>
    /// A keyed loop: its start clip plays once, then its loop clip loops until it is stopped, then its end clip.
    /// </summary>
    private class LoopingSFX
    {
        public AudioSource Source;
        public AudioClip Loop;
        public AudioClip End;
        public float Volume;
        public eLoopPhase Phase;
        public float FadeTimeLeft;
        public bool IsPaused;
    }

    /// <summary>
    /// Clips registered under an id: each play takes the next one, from the first again if it repeats.
    /// </summary>
    private class SequentialSFX
    {
        public AudioClip[] Clips;
        public bool Repeat;
        public int NextIndex;
    }

    /// <summary>
    /// Plays queued under a key, one every interval.
    /// </summary>
    private class SFXQueue
    {
        public readonly Queue<KeyValuePair<AudioClip, float>> Pending = new Queue<KeyValuePair<AudioClip, float>>();
        public float Interval;
        public float NextPlayTime;
        public int NextIndex;
    }

    #endregion

    [SerializeField] private AudioClip[] m_SFXLibrary;
    [SerializeField] private float m_SFXVolume = 1f;
    [SerializeField] private bool m_IsSFXMuted;
    [SerializeField] private float m_MusicVolume = 1f;

    private readonly List<AudioSource> m_SFXSources = new List<AudioSource>();
    private readonly Dictionary<object, float> m_LastPlayTimes = new Dictionary<object, float>();
    private readonly Dictionary<string, LoopingSFX> m_LoopingSFX = new Dictionary<string, LoopingSFX>();
    private readonly Dictionary<string, SequentialSFX> m_SequentialSFX = new Dictionary<string, SequentialSFX>();
    private readonly Dictionary<string, SFXQueue> m_SFXQueues = new Dictionary<string, SFXQueue>();

    private AudioSource m_UISource;
    private AudioSource m_MusicSource;
    private bool m_MusicPaused;
    private float m_CurrentMusicVolume;
    private float m_MusicFadeFrom;
    private float m_MusicFadeTo;
    private float m_MusicFadeDuration;
    private float m_MusicFadeElapsed;
    private bool m_IsMusicFading;
    private bool m_StopMusicAfterFade;
    private float m_DuckVolume = 1f;
    private float m_DuckTimeLeft;
    private bool m_PausedByFocusChange;

    #region Properties

    public bool IsSFXMuted
    {
        get { return m_IsSFXMuted; }
    }

    public float SFXVolume
    {
        get { return m_SFXVolume; }
    }

    /// <summary>
    /// Whether the manager pauses and resumes its sounds when the application is paused and resumed.
    /// </summary>
    public bool ShouldHandleFocusChange { get; set; }

    public bool MusicPaused
    {
        get { return m_MusicPaused; }
        set
        {
            m_MusicPaused = value;

            if (value)
            {
                m_MusicSource.Pause();
            }
            else
            {
                m_MusicSource.UnPause();
            }
        }
    }

    #endregion

    #region Life

    protected override void Initialize()
    {
        base.Initialize();

        DontDestroyOnLoad(gameObject);

        ShouldHandleFocusChange = true;
        m_CurrentMusicVolume = m_MusicVolume;

        m_MusicSource = CreateSource("Music");
        m_MusicSource.loop = true;
        m_MusicSource.volume = m_MusicVolume;
        m_UISource = CreateSource("UI SFX");
    }

    private void Update()
    {
        float deltaTime = Time.unscaledDeltaTime;

        UpdateLoopingSFX(deltaTime);
        UpdateSFXQueues();
        UpdateMusicVolume(deltaTime);
    }

    private void OnApplicationPause(bool isPaused)
    {
        if (!ShouldHandleFocusChange)
        {
            return;
        }

        if (isPaused)
        {
            m_PausedByFocusChange = !m_MusicPaused;
            PauseAllSFX(true);
            PauseAllLoopingSFX();
            MusicPaused = true;
        }
        else
        {
            PauseAllSFX(false);
            ResumeAllLoopingSFX();
            if (m_PausedByFocusChange)
            {
                PlayMusic();
            }
        }
    }

    #endregion

    #region SFX

    /// <summary>
    /// The clip of the SFX library with that name, or null.
    /// </summary>
    public AudioClip FindSFX(string clipName)
    {
        if (m_SFXLibrary != null && !string.IsNullOrEmpty(clipName))
        {
            for (int i = 0; i < m_SFXLibrary.Length; i++)
            {
                if (m_SFXLibrary[i] != null && m_SFXLibrary[i].name == clipName)
                {
                    return m_SFXLibrary[i];
                }
            }
        }

        return null;
    }

    public void PlaySFX(AudioClip clip, float delay = 0f)
    {
        PlayOnSFXSource(clip, false, delay, 1f, 0f);
    }

    /// <summary>
    /// Plays the SFX library's clip of that name, if it has one.
    /// </summary>
    public void PlaySFX(string clipName, bool loop = false, float delay = 0f, float volume = 1f)
    {
        PlayOnSFXSource(FindSFX(clipName), loop, delay, volume, 0f);
    }

    public void PlayDelayedSFX(string clipName, float delay)
    {
        PlaySFX(clipName, false, delay);
    }

    public void PlayDelayedSFX(AudioClip clip, float delay)
    {
        PlaySFX(clip, delay);
    }

    /// <summary>
    /// Plays the clip unless it was played less than <paramref name="minInterval"/> seconds ago.
    /// </summary>
    public void PlaySFXClamped(AudioClip clip, float minInterval = DEFAULT_CLAMP_INTERVAL)
    {
        if (TryClamp(clip, minInterval))
        {
            PlaySFX(clip);
        }
    }

    /// <summary>
    /// Plays one of the clips at random unless one of them was played less than <paramref name="minInterval"/> seconds ago.
    /// </summary>
    public void PlayRandomSFXClamped(AudioClip[] clips, float minInterval)
    {
        if (clips.Length > 0 && TryClamp(clips, minInterval))
        {
            PlaySFX(clips[Random.Range(0, clips.Length)]);
        }
    }

    /// <summary>
    /// Plays the clip from the given part of its length (0..1).
    /// </summary>
    public void PlaySFXFromRatio(AudioClip clip, float volume, float startRatio)
    {
        AudioSource source = PlayOnSFXSource(clip, false, 0f, volume, 0f, false);
        if (source != null)
        {
            source.time = Mathf.Clamp01(startRatio) * clip.length;
            source.Play();
        }
    }

    /// <summary>
    /// Plays the clip and lowers the music to <paramref name="duckVolume"/> of its volume for <paramref name="duration"/> seconds.
    /// </summary>
    public void PlaySFXWithMusicDucking(AudioClip clip, float duckVolume, float duration)
    {
        PlaySFX(clip);

        m_DuckVolume = duckVolume;
        m_DuckTimeLeft = duration;
        ApplyMusicVolume();
    }

    /// <summary>
    /// Plays the clip panned by the screen position of <paramref name="xPos"/>, unless it was played less than
    /// <paramref name="minInterval"/> seconds ago. Returns the source it plays on, or null.
    /// </summary>
    public AudioSource PlayPaningSFX(AudioClip clip, float xPos, float minInterval = 0f)
    {
        if (minInterval > 0f && !TryClamp(clip, minInterval))
        {
            return null;
        }

        return PlayOnSFXSource(clip, false, 0f, 1f, GetPanning(xPos));
    }

    /// <summary>
    /// Pans a playing source to the screen position of <paramref name="xPos"/>.
    /// </summary>
    public void ChangePaning(AudioSource source, float xPos)
    {
        if (source != null)
        {
            source.panStereo = GetPanning(xPos);
        }
    }

    public void StopSFX(AudioClip clip)
    {
        for (int i = 0; i < m_SFXSources.Count; i++)
        {
            if (m_SFXSources[i].clip == clip)
            {
                m_SFXSources[i].Stop();
            }
        }
    }

    /// <summary>
    /// Pauses (true) or resumes (false) the SFX that are playing.
    /// </summary>
    public void PauseAllSFX(bool pause)
    {
        for (int i = 0; i < m_SFXSources.Count; i++)
        {
            if (pause)
            {
                m_SFXSources[i].Pause();
            }
            else
            {
                m_SFXSources[i].UnPause();
            }
        }
    }

    public void ResumeSFX()
    {
        PauseAllSFX(false);
    }

    /// <summary>
    /// Plays a UI sound; <paramref name="interruptPrevious"/> stops the UI sound that is playing first.
    /// </summary>
    public void PlayUISFX(AudioClip clip, bool interruptPrevious)
    {
        if (clip == null)
        {
            return;
        }

        m_UISource.volume = m_SFXVolume;
        m_UISource.mute = m_IsSFXMuted;

        if (interruptPrevious)
        {
            m_UISource.Stop();
            m_UISource.clip = clip;
            m_UISource.Play();
        }
        else
        {
            m_UISource.PlayOneShot(clip);
        }
    }

    public void ResumeUISFX()
    {
        m_UISource.UnPause();
    }

    /// <summary>
    /// Stops the sound of the UI channel.
    /// </summary>
    public void StopUIMusic()
    {
        m_UISource.Stop();
    }

    /// <summary>
    /// An ad takes the screen: every sound and the music pause until they are resumed.
    /// </summary>
    public void OnAdStarted()
    {
        PauseAllSFX(true);
        PauseAllLoopingSFX();
        m_UISource.Pause();
        MusicPaused = true;
    }

    #endregion

    #region Sequences

    /// <summary>
    /// Registers clips under an id; each <see cref="PlaySequentialAudio(string, bool, float)"/> plays the next one.
    /// </summary>
    public void RegisterSequentialSFX(string id, AudioClip[] clips, bool repeat)
    {
        m_SequentialSFX[id] = new SequentialSFX { Clips = clips, Repeat = repeat };
    }

    public void ClearSequentialSFX(string id)
    {
        m_SequentialSFX.Remove(id);
    }

    /// <summary>
    /// Plays the next clip registered under the id, panned by <paramref name="xPos"/> if <paramref name="usePanning"/>.
    /// A sequence that does not repeat stays silent after its last clip.
    /// </summary>
    public void PlaySequentialAudio(string id, bool usePanning, float xPos)
    {
        SequentialSFX sequence;
        if (!m_SequentialSFX.TryGetValue(id, out sequence) || sequence.Clips == null || sequence.Clips.Length == 0)
        {
            return;
        }

        if (sequence.NextIndex >= sequence.Clips.Length)
        {
            if (!sequence.Repeat)
            {
                return;
            }

            sequence.NextIndex = 0;
        }

        AudioClip clip = sequence.Clips[sequence.NextIndex];
        sequence.NextIndex++;

        PlayOnSFXSource(clip, false, 0f, 1f, usePanning ? GetPanning(xPos) : 0f);
    }

    /// <summary>
    /// Queues the next of the clips under the key; the key's queue plays one clip every <paramref name="interval"/>
    /// seconds, and a call is dropped while <paramref name="maxQueued"/> plays already wait.
    /// </summary>
    public void PlaySequentialAudio(AudioClip[] clips, float interval, string key, float xPos, int maxQueued)
    {
        SFXQueue queue;
        if (!m_SFXQueues.TryGetValue(key, out queue))
        {
            queue = new SFXQueue();
            m_SFXQueues.Add(key, queue);
        }

        queue.Interval = interval;
        UpdateSFXQueue(queue);

        if (queue.Pending.Count >= maxQueued)
        {
            return;
        }

        AudioClip clip = clips[queue.NextIndex % clips.Length];
        queue.NextIndex++;
        queue.Pending.Enqueue(new KeyValuePair<AudioClip, float>(clip, xPos));

        UpdateSFXQueue(queue);
    }

    private void UpdateSFXQueues()
    {
        foreach (SFXQueue queue in m_SFXQueues.Values)
        {
            UpdateSFXQueue(queue);
        }
    }

    private void UpdateSFXQueue(SFXQueue queue)
    {
        if (queue.Pending.Count > 0 && Time.unscaledTime >= queue.NextPlayTime)
        {
            KeyValuePair<AudioClip, float> next = queue.Pending.Dequeue();
            PlayOnSFXSource(next.Key, false, 0f, 1f, GetPanning(next.Value));
            queue.NextPlayTime = Time.unscaledTime + queue.Interval;
        }
    }

    #endregion

    #region Looping SFX

    /// <summary>
    /// Plays a loop under the key: <paramref name="start"/> once (if any), then <paramref name="loop"/> looping until
    /// it is stopped, then <paramref name="end"/>. If the key already plays, <paramref name="restartIfPlaying"/>
    /// replaces it, otherwise the call is ignored.
    /// </summary>
    public void PlayLoopingSFX(string key, AudioClip start, AudioClip loop = null, AudioClip end = null, float volume = 1f, bool restartIfPlaying = true)
    {
        if (m_LoopingSFX.ContainsKey(key))
        {
            if (!restartIfPlaying)
            {
                return;
            }

            RemoveLoopingSFX(key);
        }

        LoopingSFX looping = new LoopingSFX
        {
            Source = GetFreeSFXSource(),
            Loop = loop,
            End = end,
            Volume = volume
        };
        m_LoopingSFX.Add(key, looping);

        looping.Source.volume = volume * m_SFXVolume;
        looping.Source.mute = m_IsSFXMuted;
        looping.Source.panStereo = 0f;

        if (start != null)
        {
            looping.Phase = eLoopPhase.START;
            looping.Source.clip = start;
            looping.Source.loop = false;
            looping.Source.Play();
        }
        else
        {
            StartLoopPhase(looping);
        }
    }

    /// <summary>
    /// Loops the SFX library's clip of that name under the key.
    /// </summary>
    public void PlayLoopingSFX(string key, string loopClipName)
    {
        PlayLoopingSFX(key, null, FindSFX(loopClipName));
    }

    /// <summary>
    /// Stops the loop under the key and plays its end clip; <paramref name="fadeOut"/> fades the loop out first.
    /// </summary>
    public void StopLoopingSFX(string key, bool fadeOut = true)
    {
        LoopingSFX looping;
        if (!m_LoopingSFX.TryGetValue(key, out looping) || looping.Phase == eLoopPhase.FADING)
        {
            return;
        }

        if (looping.End != null)
        {
            PlayOnSFXSource(looping.End, false, 0f, looping.Volume, 0f);
        }

        if (fadeOut)
        {
            looping.Phase = eLoopPhase.FADING;
            looping.FadeTimeLeft = LOOP_FADE_OUT_DURATION;
        }
        else
        {
            RemoveLoopingSFX(key);
        }
    }

    /// <summary>
    /// Stops the loop under the key at once, without its end clip.
    /// </summary>
    public void RemoveLoopingSFX(string key)
    {
        LoopingSFX looping;
        if (m_LoopingSFX.TryGetValue(key, out looping))
        {
            looping.Source.Stop();
            looping.Source.loop = false;
            m_LoopingSFX.Remove(key);
        }
    }

    public AudioSource GetLoopingSFXSource(string key)
    {
        LoopingSFX looping;
        return m_LoopingSFX.TryGetValue(key, out looping) ? looping.Source : null;
    }

    /// <summary>
    /// Whether a loop is held under the key, even paused or fading out.
    /// </summary>
    public bool IsLoopingSFXPlaying(string key)
    {
        return m_LoopingSFX.ContainsKey(key);
    }

    /// <summary>
    /// Whether the loop under the key sounds now: not paused and not fading out.
    /// </summary>
    public bool IsLoopingSFXActivelyPlaying(string key)
    {
        LoopingSFX looping;
        return m_LoopingSFX.TryGetValue(key, out looping) && !looping.IsPaused && looping.Phase != eLoopPhase.FADING && looping.Source.isPlaying;
    }

    public void PauseAllLoopingSFX()
    {
        foreach (LoopingSFX looping in m_LoopingSFX.Values)
        {
            looping.IsPaused = true;
            looping.Source.Pause();
        }
    }

    public void ResumeAllLoopingSFX()
    {
        foreach (LoopingSFX looping in m_LoopingSFX.Values)
        {
            looping.IsPaused = false;
            looping.Source.UnPause();
        }
    }

    /// <summary>
    /// Stops every loop at once; each plays its end clip.
    /// </summary>
    public void StopAllLoopingSFX()
    {
        foreach (string key in new List<string>(m_LoopingSFX.Keys))
        {
            StopLoopingSFX(key, false);
        }
    }

    private void StartLoopPhase(LoopingSFX looping)
    {
        looping.Phase = eLoopPhase.LOOP;
        looping.Source.clip = looping.Loop;
        looping.Source.loop = true;
        looping.Source.Play();
    }

    private void UpdateLoopingSFX(float deltaTime)
    {
        List<string> finished = null;

        foreach (KeyValuePair<string, LoopingSFX> pair in m_LoopingSFX)
        {
            LoopingSFX looping = pair.Value;
            if (looping.IsPaused)
            {
                continue;
            }

            if (looping.Phase == eLoopPhase.START && !looping.Source.isPlaying)
            {
                if (looping.Loop != null)
                {
                    StartLoopPhase(looping);
                }
                else
                {
                    (finished = finished ?? new List<string>()).Add(pair.Key);
                }
            }
            else if (looping.Phase == eLoopPhase.FADING)
            {
                looping.FadeTimeLeft -= deltaTime;
                looping.Source.volume = looping.Volume * m_SFXVolume * Mathf.Clamp01(looping.FadeTimeLeft / LOOP_FADE_OUT_DURATION);

                if (looping.FadeTimeLeft <= 0f)
                {
                    (finished = finished ?? new List<string>()).Add(pair.Key);
                }
            }
        }

        if (finished != null)
        {
            for (int i = 0; i < finished.Count; i++)
            {
                RemoveLoopingSFX(finished[i]);
            }
        }
    }

    #endregion

    #region Music

    /// <summary>
    /// Resumes the paused music, or plays the current music again if it stopped.
    /// </summary>
    public void PlayMusic()
    {
        if (m_MusicPaused)
        {
            MusicPaused = false;
        }
        else if (!m_MusicSource.isPlaying && m_MusicSource.clip != null)
        {
            m_MusicSource.Play();
        }

        m_StopMusicAfterFade = false;
    }

    public void PlayMusic(AudioClip clip)
    {
        m_MusicPaused = false;
        m_IsMusicFading = false;
        m_StopMusicAfterFade = false;
        m_CurrentMusicVolume = m_MusicVolume;
        ApplyMusicVolume();

        m_MusicSource.clip = clip;
        m_MusicSource.Play();
    }

    /// <summary>
    /// Stops the music, after fading it out if <paramref name="fadeOut"/>.
    /// </summary>
    public void StopMusic(bool fadeOut)
    {
        if (fadeOut && m_MusicSource.isPlaying)
        {
            FadeMusicVolume(MUSIC_FADE_OUT_DURATION, 0f);
            m_StopMusicAfterFade = true;
        }
        else
        {
            m_MusicSource.Stop();
            m_IsMusicFading = false;
        }
    }

    public void SetMusicVolume(float volume)
    {
        m_MusicVolume = volume;
        m_CurrentMusicVolume = volume;
        m_IsMusicFading = false;
        ApplyMusicVolume();
    }

    /// <summary>
    /// Moves the music volume to <paramref name="targetVolume"/> over <paramref name="duration"/> seconds.
    /// </summary>
    public void FadeMusicVolume(float duration, float targetVolume)
    {
        m_MusicFadeFrom = m_CurrentMusicVolume;
        m_MusicFadeTo = targetVolume;
        m_MusicFadeDuration = duration;
        m_MusicFadeElapsed = 0f;
        m_IsMusicFading = true;

        UpdateMusicVolume(0f);
    }

    public void SetMusicAsLooping(bool isLooping)
    {
        m_MusicSource.loop = isLooping;
    }

    private void UpdateMusicVolume(float deltaTime)
    {
        if (m_DuckTimeLeft > 0f)
        {
            m_DuckTimeLeft -= deltaTime;
            if (m_DuckTimeLeft <= 0f)
            {
                m_DuckVolume = 1f;
            }
        }

        if (m_IsMusicFading)
        {
            m_MusicFadeElapsed += deltaTime;
            float ratio = m_MusicFadeDuration > 0f ? Mathf.Clamp01(m_MusicFadeElapsed / m_MusicFadeDuration) : 1f;
            m_CurrentMusicVolume = Mathf.Lerp(m_MusicFadeFrom, m_MusicFadeTo, ratio);

            if (ratio >= 1f)
            {
                m_IsMusicFading = false;

                if (m_StopMusicAfterFade)
                {
                    m_StopMusicAfterFade = false;
                    m_MusicSource.Stop();
                    m_CurrentMusicVolume = m_MusicVolume;
                }
            }
        }

        ApplyMusicVolume();
    }

    private void ApplyMusicVolume()
    {
        m_MusicSource.volume = m_CurrentMusicVolume * m_DuckVolume;
    }

    #endregion

    #region Sources

    private AudioSource CreateSource(string sourceName)
    {
        GameObject sourceObject = new GameObject(sourceName);
        sourceObject.transform.SetParent(transform, false);

        AudioSource source = sourceObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        return source;
    }

    /// <summary>
    /// A pooled SFX source that plays nothing and holds no loop; a new one if all are busy.
    /// </summary>
    private AudioSource GetFreeSFXSource()
    {
        for (int i = 0; i < m_SFXSources.Count; i++)
        {
            AudioSource source = m_SFXSources[i];
            if (!source.isPlaying && !IsHeldByLoop(source))
            {
                return source;
            }
        }

        AudioSource created = CreateSource("SFX " + m_SFXSources.Count);
        m_SFXSources.Add(created);
        return created;
    }

    private bool IsHeldByLoop(AudioSource source)
    {
        foreach (LoopingSFX looping in m_LoopingSFX.Values)
        {
            if (looping.Source == source)
            {
                return true;
            }
        }

        return false;
    }

    private AudioSource PlayOnSFXSource(AudioClip clip, bool loop, float delay, float volume, float panning, bool play = true)
    {
        if (clip == null)
        {
            return null;
        }

        AudioSource source = GetFreeSFXSource();
        source.clip = clip;
        source.loop = loop;
        source.volume = volume * m_SFXVolume;
        source.mute = m_IsSFXMuted;
        source.panStereo = panning;

        if (play)
        {
            if (delay > 0f)
            {
                source.PlayDelayed(delay);
            }
            else
            {
                source.Play();
            }
        }

        return source;
    }

    /// <summary>
    /// True (and the play is counted) unless the sound was played less than <paramref name="minInterval"/> seconds ago.
    /// </summary>
    private bool TryClamp(object sound, float minInterval)
    {
        if (sound == null)
        {
            return false;
        }

        float lastPlayTime;
        if (m_LastPlayTimes.TryGetValue(sound, out lastPlayTime) && Time.unscaledTime - lastPlayTime < minInterval)
        {
            return false;
        }

        m_LastPlayTimes[sound] = Time.unscaledTime;
        return true;
    }

    /// <summary>
    /// The stereo pan of a world x position: from the left to the right edge of the main camera's view.
    /// </summary>
    private float GetPanning(float xPos)
    {
        Camera mainCamera = CameraManager.IsInstanceNull ? null : CameraManager.Instance.MainCamera;
        if (mainCamera == null)
        {
            return 0f;
        }

        float viewportX = mainCamera.WorldToViewportPoint(new Vector3(xPos, mainCamera.transform.position.y, 0f)).x;
        return Mathf.Clamp((viewportX * 2f - 1f) * MAX_PANNING, -MAX_PANNING, MAX_PANNING);
    }

    #endregion
}
