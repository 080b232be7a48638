/*
 * Plays UI sound effects and menu music chosen by an enum key, loading each AudioClip from
 * Resources by its configured path on first use and caching it. Init must run before Play,
 * LoadClip, PlayInSequence or PlayMenuMusic, because it builds the lookup maps from the serialized
 * m_Clips list and resumes AudioManager sound effects. PlayInSequence queues clips and uses a
 * timer, ticked in Update, to start each clip once the previous one's length has passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.FTUX;
using UnityEngine;

public class UIAudioController : MonoBehaviour
{
    public enum eAudioClipType
    {
        GENERIC_BUTTON,
        GENERIC_BACK_BUTTON,
        OPEN_MENU,
        CLOSE_MENU,
        TOGGLE_ON,
        TOGGLE_OFF,
        STORE_NOT_ENOUGH,
        STORE_PURCHASE_SOFT_CURRENCY,
        STORE_PURCHASE_HARD_CURRENCY,
        STORE_POPUP_IN,
        STORE_POPUP_OUT,
        CARROUSEL_SNAP,
        ROLL_OUT,
        TAB_TAP,
        INSUFFICIENT_FUEL,
        CHARACTER_UNLOCK,
        EVOLVE,
        EVOLVE_VOC,
        STAT_UPGRADE,
        MISSION_COLLECT,
        FUEL_TO_METER,
        MAIN_MENU_MUSIC,
    }

    [Serializable]
    public class ClipPathData
    {
        public eAudioClipType Type;
        public string Path;
    }

    private const float MENU_MUSIC_DUCKING_VOLUME = 0.2f;

    [HideInInspector]
    public List<ClipPathData> m_Clips = new List<ClipPathData>();

    /// <summary>
    /// Maps each type to its path entry; Dictionary.Add in Init throws if m_Clips holds the same
    /// Type twice.
    /// </summary>
    private Dictionary<eAudioClipType, ClipPathData> m_Map = new Dictionary<eAudioClipType, ClipPathData>();
    /// <summary>
    /// A null value means the clip is not loaded yet; a type missing from m_Clips has no key here,
    /// so indexing it throws KeyNotFoundException.
    /// </summary>
    private Dictionary<eAudioClipType, AudioClip> m_ClipLibrary = new Dictionary<eAudioClipType, AudioClip>();

    private BBDriftTimer m_Timer = new BBDriftTimer(0f, false);

    private Queue<eAudioClipType> m_SequencialClips = new Queue<eAudioClipType>();

    protected void Update()
    {
        if (m_Timer != null)
        {
            m_Timer.Update();
        }
    }

    public void Init()
    {
        m_Map.Clear();
        m_ClipLibrary.Clear();

        for (int i = 0; i < m_Clips.Count; ++i)
        {
            m_Map.Add(m_Clips[i].Type, m_Clips[i]);

            m_ClipLibrary.Add(m_Clips[i].Type, null);
        }

        if (!AudioManager.IsInstanceNull)
        {
            AudioManager.Instance.ResumeAllLoopingSFX();
            AudioManager.Instance.ResumeSFX();
            AudioManager.Instance.ResumeUISFX();
        }
    }

    protected void OnDestroy()
    {
        m_Map.Clear();
        m_ClipLibrary.Clear();
        m_Timer.m_OnDone = null;
    }

    public void Play(eAudioClipType clip)
    {
        // Loads on first use; a failed load leaves null, so the load is tried again on the next
        // call.
        if (m_ClipLibrary[clip] == null)
        {
            AudioClip loadedClip = Resources.Load<AudioClip>(LoadingManager.FormatPath(m_Map[clip].Path));
            m_ClipLibrary[clip] = loadedClip;
        }

        AudioManager audioManager = AudioManager.Instance;
        // The clip is still loaded when effects are muted or at zero volume; it just is not
        // played.
        if (m_ClipLibrary[clip] != null && !audioManager.IsSFXMuted && audioManager.SFXVolume > 0f)
        {
            if (clip == eAudioClipType.EVOLVE)
            {
                // EVOLVE lowers the music to MENU_MUSIC_DUCKING_VOLUME while it plays; every other
                // clip plays without ducking.
                AudioManager.Instance.PlaySFXWithMusicDucking(m_ClipLibrary[clip], MENU_MUSIC_DUCKING_VOLUME, 2.0f);
            }
            else
            {
                AudioManager.Instance.PlaySFX(m_ClipLibrary[clip]);
            }

        }
    }

    public void PlayInSequence(List<eAudioClipType> clips)
    {
        // Any sequence already queued is dropped, so the new list replaces it.
        m_SequencialClips.Clear();

        for (int i = 0; i < clips.Count; i++)
        {
            m_SequencialClips.Enqueue(clips[i]);
        }

        PlayNextInSequence();
    }

    public void LoadClip(eAudioClipType clip)
    {
        if (m_ClipLibrary[clip] == null)
        {
            AudioClip loadedClip = Resources.Load<AudioClip>(LoadingManager.FormatPath(m_Map[clip].Path));
            m_ClipLibrary[clip] = loadedClip;
        }
    }

    private void PlayNextInSequence()
    {
        if (m_SequencialClips != null && m_SequencialClips.Count > 0)
        {
            eAudioClipType clip = m_SequencialClips.Dequeue();
            Play(clip);
            // Example: a 1.5 s clip makes the next clip start after 1.5 s; a clip that fails to
            // load has length 0, so the next one follows at once.
            m_Timer.Start(GetClipLength(clip));
            m_Timer.m_OnDone = PlayNextInSequence;
        }
        else
        {
            // The hook is cleared once the queue is empty, so the timer stops calling back.
            m_Timer.m_OnDone = null;
        }
    }

    public void PlayMenuMusic()
    {
        AudioManager.Instance.SetMusicAsLooping(true);

        if (m_ClipLibrary[eAudioClipType.MAIN_MENU_MUSIC] != null)
        {
            AudioManager.Instance.MusicPaused = false;
            AudioManager.Instance.PlayMusic(m_ClipLibrary[eAudioClipType.MAIN_MENU_MUSIC]);
        }
        else
        {
            // The same lazy load as Play, so the music also plays on the first call when the clip
            // is not cached yet.
            AudioClip loadedClip = Resources.Load<AudioClip>(LoadingManager.FormatPath(m_Map[eAudioClipType.MAIN_MENU_MUSIC].Path));
            m_ClipLibrary[eAudioClipType.MAIN_MENU_MUSIC] = loadedClip;
            if (m_ClipLibrary[eAudioClipType.MAIN_MENU_MUSIC] != null)
            {
                AudioManager.Instance.MusicPaused = false;
                AudioManager.Instance.PlayMusic(m_ClipLibrary[eAudioClipType.MAIN_MENU_MUSIC]);
            }
        }
    }

    private float GetClipLength(eAudioClipType clip)
    {
        AudioClip loadedClip = m_ClipLibrary[clip];
        if (loadedClip != null)
        {
            return loadedClip.length;
        }

        // Loads on demand, so a clip that Play could not load is tried once more here.
        loadedClip = Resources.Load<AudioClip>(LoadingManager.FormatPath(m_Map[clip].Path));
        m_ClipLibrary[clip] = loadedClip;

        if (loadedClip != null)
        {
            return loadedClip.length;
        }

        return 0f;
    }
}
