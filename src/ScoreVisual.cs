/*
 * Shows a floating score number. Show sets the text, the position and a scale that grows with the
 * value, then starts a randomly delayed timer whose callback plays the timeline. Update waits
 * until the delay has elapsed and the director has stopped, then returns the visual once through
 * the stored callback.
 */
using UnityEngine;
using System;
using TMPro;
using TelraTia.BBDrift;
using TelraTia.Patterns.Pooling.Generic;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Common;

public class ScoreVisual : MonoBehaviour
{
	private const float MIN_SCALE = 1;
	private const float MAX_SCALE = 1.6f;
	private const float MAX_START_DELAY = 0.25f;
	
	[SerializeField]
	private TextMeshPro m_Text;
	[SerializeField]
	private UnityEngine.Playables.PlayableDirector m_Playable;

	private Action<ScoreVisual> m_OnDone;
	private Vector3 m_BaseScale;
	private int VALUE_FOR_MAX_SCALE = 1000;

	private BBDriftTimer m_DelayTimer = new BBDriftTimer(0,true);

	void Awake()
	{
		// Captured once so each Show scales from the prefab's size instead of compounding the
		// previous Show's scale.
		m_BaseScale = transform.localScale;
	}

	void Update()
	{
		if (m_OnDone != null && m_DelayTimer.IsDone && m_Playable.state != UnityEngine.Playables.PlayState.Playing)
		{
			OnHidden();
		}

		m_DelayTimer.Update();
	}

	/// <summary>
	/// Shows the score at the position, larger for larger scores, after a short random delay; onDone is called
	/// once its animation has played.
	/// </summary>
	public void Show(int scoreValue, Vector2 position, Action<ScoreVisual> onDone)
	{
		m_Text.text = scoreValue.ToString();
		transform.position = new Vector3(position.x, position.y, transform.position.z);
		// Lerp clamps its fraction, so a score of 500 gives 1.3 times the base scale and any score
		// from 1000 up gives 1.6.
		transform.localScale = m_BaseScale * Mathf.Lerp(MIN_SCALE, MAX_SCALE, (float)scoreValue / VALUE_FOR_MAX_SCALE);

		m_OnDone = onDone;
		m_DelayTimer.m_OnDone = () => m_Playable.Play();
		m_DelayTimer.Start(UnityEngine.Random.Range(0f, MAX_START_DELAY));
	}

	private void OnHidden()
	{
		if (m_OnDone != null)
		{
			// Cleared before the call so it fires once per Show, and a Show made from inside the
			// callback keeps its new callback.
			Action<ScoreVisual> done = m_OnDone;
			m_OnDone = null;
			done(this);
		}
	}
}
