/*
 * Plays sound effects through AudioManager when flags animated by a timeline switch on. Each flag
 * is compared with its value from the previous frame, so a sound plays once when the flag turns
 * on, not on every frame it stays set.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelraTia.BBDrift.Timeline
{
  public class TimelineAudio : MonoBehaviour
  {


    [SerializeField]
    private bool m_PlayOnNextUpdate;
    [SerializeField]
    private AudioClip m_Audio;

    private bool m_PlayOnPreviousUpdate;

    [SerializeField]
    private bool m_PlaySpecificOnNextUpdate;
    [SerializeField]
    private float m_SpecificIndex;
    [SerializeField]
    private List<AudioClip> m_AudioList;
    [SerializeField]
    private bool m_Clamped;

    private bool m_PlaySpecificOnPreviousUpdate;
  

    void Update()
    {
 	    // Plays only on the frame the flag goes from false to true. To play again, the flag must
 	    // be cleared and then set again.
 	    if (m_PlayOnNextUpdate && !m_PlayOnPreviousUpdate)
	    {
          if (m_Clamped)
          {
              AudioManager.Instance.PlaySFXClamped(m_Audio, 0.1f);
          }
          else
          {
              AudioManager.Instance.PlaySFX(m_Audio);
          }            
	    }
	
  	  m_PlayOnPreviousUpdate = m_PlayOnNextUpdate;

      if (m_PlaySpecificOnNextUpdate && !m_PlaySpecificOnPreviousUpdate)
      {
          // The float index is floored, so 2.7 selects element 2. An index at or past Count, or a
          // null entry, plays nothing.
          int index = Mathf.FloorToInt(m_SpecificIndex);
          if ((m_AudioList != null) && index < m_AudioList.Count && m_AudioList[index] != null)
          {
              if (m_Clamped)
              {
                  AudioManager.Instance.PlaySFXClamped(m_AudioList[index], 0.1f);
              }
              else
              {
                  AudioManager.Instance.PlaySFX(m_AudioList[index]);
              }
          }
      }

      m_PlaySpecificOnPreviousUpdate = m_PlaySpecificOnNextUpdate;
    }
  }
}
