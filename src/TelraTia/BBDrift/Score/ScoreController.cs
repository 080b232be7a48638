/*
 * Turns ScoreEvents from the game event dispatcher into points. Each event's base value comes from
 * the config lookup times the event's modifier, then is multiplied by the current tier multiplier,
 * floored after the boost, and by the character's evolution multiplier. The controller tracks the
 * running score, the high score, totals per type and a fill that raises the multiplier tier, and
 * it caps the score at a boss target while a boss is active. Stored points are small; the UI and
 * popups show them times ScoreFactor. OnAwake must run before UpdateUI or any per-type read,
 * because it sets the config and zeroes every type total.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using TelraTia.Patterns.Pooling.Generic;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;

namespace TelraTia.BBDrift.Score
{
	public class ScoreController : MonoBehaviour, TelraTia.BBDrift.ExecutionOrder.IOrderableExecution
	{
		/// <summary>
		/// The names double as keys in the config's score lookup, which ScoreConfig parses with
		/// Enum.Parse.
		/// </summary>
		public enum eScoreType { DISTANCE, NEAR_MISS, ENTITY_HIT, ENTITY_AVOID, ENTITY_DESTROY, RAMMER_HIT, RAMMER_DESTROY, BASE_DESTROY };

		private const string DEBUDGE_TAG = "SCORE";
		private const string HIGH_SCORE_KEY = "HIGH_SCORE";

		private const float MULTIPLIER_PUNCH_SCALE      = 1.5f;
		private const float MULTIPLIER_PUNCH_DURATION   = 1.0f;
		private const int   MULTIPLIER_PUNCH_VIBRATO    = 3;
		private const float MULTIPLIER_PUNCH_ELASTICITY = 0.15f;

		private const float MULTIPLIER_BASE_SIZE = 1.0f;
		private const float MULTIPLIER_MAX_SIZE = 1.5f;

		private const string NORMAL_MULTIPLIER_BAR_SPRITE = "MultiplierBarFull2";
		private const string BOOSTED_MULTIPLIER_BAR_SPRITE = "MultiplierBarBlue";

		private const float MULTIPLIER_DESCRIPTION_X_OFFSET = 5.0f;

		private const int VISUAL_POOL_SIZE = 25;

		/// <summary>
		/// Vertical step, in GUI units, used to push a new popup clear of ones still on screen.
		/// </summary>
		private const float SCORE_VISUAL_SPACING = 50.0f;

		[Header("UI")]
		[SerializeField]
		private TextMeshPro m_ScoreText;
		[SerializeField]
		private BossPanelHandler m_BossPanelHandler;
		[SerializeField]
		[Space]
		private TextMeshPro m_MultiplierText;
		[SerializeField]
		private PulseHint m_MultiplierPulse;
		[SerializeField]
		private MultiplierBar m_MultiplierBar;
		[SerializeField]
		private Transform m_MultiplierBarRightBound;
		[SerializeField]
		private GameObject m_MultiplierParent;
		[SerializeField]
		private AlriLix m_MultiplierFillSprite;
		[SerializeField]
		[Space]
		private ScoreVisual m_ScoreVisualPrefab;
		[SerializeField]
		private Transform m_ScoreVisualAnchor;
		[SerializeField]
		[Space]
		private Material m_MultiplierVisualMaterial;
		[SerializeField]
		private Material m_BoostedMultiplierVisualMaterial;
		[SerializeField]
		private Color m_MultiplierParticleColor;
		[SerializeField]
		private Color m_BoostedMultiplierParticleColor;
		[SerializeField]
		private MeshRenderer m_BoostedVignette;
		[SerializeField]
		private ParticleSystem m_BoostedParticleSystem;

		[SerializeField]
		[Space]
		private List<TextOutline> m_TextGlows = new List<TextOutline>();

		[Header("SFX")]
		[SerializeField]
		private AudioClip m_MultiplierUpSFX;
		[SerializeField]
		private AudioClip m_HighScoreSFX;

		private Pool<ScoreVisual> m_ScoreVisualsPool;

		private ScoreConfig m_Config;

		private int m_Score;
		private int m_HighScore;
		/// <summary>
		/// Zero means no target: BossScoreReached is then false and RemainingScore is 0.
		/// </summary>
		private int m_TargetScore;

		private Dictionary<ScoreController.eScoreType, int> m_ScoreTotalPerType = new Dictionary<eScoreType, int>();

		/// <summary>
		/// Indexes both Multipliers and ScorePerMultiplierIncrement, so the increment list needs at
		/// least as many entries as the multiplier list.
		/// </summary>
		private int m_MultiplierIndex;
		private int m_MultiplierFill;
		private bool m_EnableScore = true;
		private float m_BoostMultiplier = 1.0f;
		/// <summary>
		/// Starts at -1 so the first UpdateUI runs OnMultiplierChanged, which sends the mission
		/// event and sets the bar colour but skips the gain effects because the previous index is
		/// negative.
		/// </summary>
		private int m_previousMultiplierIndex = -1;

		/// <summary>
		/// A composite value: ScoreConfig stores each level's multiplier already multiplied by
		/// those of every lower level.
		/// </summary>
		private int m_CharacterLevelScoreMultiplier = 1;

		private List<Transform> m_CurrentScoreVisualTransforms = new List<Transform>();

		/// <summary>
		/// Besides hiding the score and multiplier UI, false makes AddScore ignore every incoming
		/// event.
		/// </summary>
		public bool	EnableScore
		{
			get { return m_EnableScore; }
			set
			{
				if (value)
				{
					m_MultiplierParent.SetActive(true);
					m_ScoreText.gameObject.SetActive(true);
				}
				else
				{
					m_MultiplierParent.SetActive(false);
					m_ScoreText.gameObject.SetActive(false);
				}

				m_EnableScore = value;
			}
		}
		public int Score { get { return m_Score; } }
		public bool IsEnabled { get { return this.enabled; } }
		public string Name { get { return this.name; } }

		public Dictionary<eScoreType, int> ScoreTotalPerType { get { return m_ScoreTotalPerType; } }
		public float BoostMultiplier
		{
			get { return m_BoostMultiplier; }
			set
			{
				// Zero or negative values fall back to 1, which means no boost.
				m_BoostMultiplier = value > 0 ? value : 1;

				OnBoostMultiplierChanged();
			}
		}
		/// <summary>
		/// With boost 1.5 and a tier value of 3 this gives floor(4.5) = 4; an empty multiplier list
		/// counts as 1.
		/// </summary>
		private int Multiplier { get { return Mathf.FloorToInt(BoostMultiplier * (m_Config.Multipliers.Count > 0 ? m_Config.Multipliers[m_MultiplierIndex] : 1)); } }

		public bool BossScoreReached{ get { return m_TargetScore > 0 ? m_Score >= m_TargetScore : false; } }

		/// <summary>
		/// Target 50 with score 20 gives 30; score 60 would give -10, which clamps to 0.
		/// </summary>
		public int RemainingScore { get { return Mathf.Clamp(m_TargetScore - m_Score, 0, m_TargetScore); } }
		public int TotalScore { get { return m_Score; } }
		public int HighScore { get { return m_HighScore; } }
		/// <summary>
		/// Sums every type except DISTANCE, and relies on OnAwake having added a key for each type.
		/// </summary>
		public int HavocPoints
		{
			get
			{
				return m_ScoreTotalPerType[eScoreType.ENTITY_DESTROY] +
					   m_ScoreTotalPerType[eScoreType.ENTITY_HIT] +
					   m_ScoreTotalPerType[eScoreType.RAMMER_DESTROY] +
					   m_ScoreTotalPerType[eScoreType.RAMMER_HIT] +
					   m_ScoreTotalPerType[eScoreType.BASE_DESTROY] +
					   m_ScoreTotalPerType[eScoreType.ENTITY_AVOID] +
					   m_ScoreTotalPerType[eScoreType.NEAR_MISS];
			}
		}

		/// <summary>
		/// Reads the high score from save data and the car's evolution multiplier, then fills the
		/// popup pool before the first UpdateUI.
		/// </summary>
		public void OnAwake()
		{
			GameEventDispatcher.AddEventHandler<ScoreEvent>(AddScore);

			m_Config = Singleton<ConfigLoader>.Instance.ScoreConfig;

			m_Score = 0;

			m_HighScore = SaveManager.Instance.Load(HIGH_SCORE_KEY, 0);

			m_MultiplierIndex = 0;

			LoadCharacterScoreMultiplier();

			m_BoostedVignette.enabled = false;
			var boostedEmission = m_BoostedParticleSystem.emission;
			boostedEmission.enabled = false;

			m_ScoreTotalPerType.Clear();
			ScoreController.eScoreType[] types = (ScoreController.eScoreType[])System.Enum.GetValues(typeof(ScoreController.eScoreType));
			for (int i = 0; i < types.Length; ++i)
			{
				m_ScoreTotalPerType[types[i]] = 0;
			}

			m_ScoreVisualsPool = new Pool<ScoreVisual>(InstantiateScoreVisual);
			m_ScoreVisualsPool.Fill(VISUAL_POOL_SIZE);

			UpdateUI();
		}

		public void OnStart() {}

		public void OnUpdate()
		{
			// This line keeps the right bound of the multiplier fill and description updated according to the size of the multiplier text
			Vector3 pos = m_MultiplierBarRightBound.localPosition;
			// For example, a rendered width of 10 plus the offset of 5, under a parent scaled to
			// 1.5 by OnMultiplierChanged, gives a local x of 10.
			pos.x = (m_MultiplierText.renderedWidth + MULTIPLIER_DESCRIPTION_X_OFFSET) / m_MultiplierText.transform.parent.localScale.x; // factor out multiplier text parent spcale
			m_MultiplierBarRightBound.localPosition = pos;
		}

		public void OnLateUpdate() {}
		public void OnFixedUpdate() {}
		public void OnLateFixedUpdate() {}
		public void OnPhysicsUpdate() {}
		public void OnLatePhysicsUpdate() {}

		void OnDestroy()
		{
			// Unsubscribes so the dispatcher stops calling into a destroyed controller.
			GameEventDispatcher.RemoveEventHandler<ScoreEvent>(AddScore);
		}

		public void OnRunComplete()
		{
			// The high score is persisted only here; during a run it lives in memory.
			SaveManager.Instance.Save(HIGH_SCORE_KEY, m_HighScore);
		}

		/// <summary>
		/// Resets to the first tier without calling UpdateUI, so the next UpdateUI sees the index
		/// change and runs OnMultiplierChanged with a lower index: it sends the mission event and
		/// recolours the bar, but plays no gain effects.
		/// </summary>
		public void OnDamageTaken()
		{
			m_MultiplierFill = 0;
			m_MultiplierIndex = 0;
			if (m_MultiplierBar != null)
			{
				m_MultiplierBar.SetFill(0);
			}

			if (m_MultiplierText != null)
			{
				m_MultiplierText.text = string.Format("x{0}", Multiplier);
			}
		}

		public void LoadCharacterScoreMultiplier()
		{
			CarUtilities.eCars currentCar = InGameServiceLocator.Instance.GetService<PlayerCar>().CurrentCar;
			int currentEvoLevel = SingletonComponent<PlayerCarsDataManager>.Instance.CurrentEvolutionLevel(
							SingletonComponent<PlayerCarsDataManager>.Instance.Config.Cars[currentCar]);

			// Levels past the end of the config table use its last entry.
			m_CharacterLevelScoreMultiplier = GetCharacterScoreMultiplier(currentEvoLevel);
		}

		public void ShowCurrentBossPanel(float delay = 1.0f)
		{
			m_BossPanelHandler.ShowCurrentBossPanel(delay);
		}

		public int GetScoreForType(eScoreType type)
		{
			if (m_Config.ScoreLookup.ContainsKey(type))
			{
				return m_Config.ScoreLookup[type];
			}

			// A missing type scores 0, so that event adds nothing to the score or to the
			// multiplier fill.
			Debudge.LogError(DEBUDGE_TAG, "No score found for " + type);

			return 0;
		}

		public int GetScoreToAdd(int scoreValue)
		{
			// For example, a value of 2 with multiplier 3 and character multiplier 4 stores 24,
			// which the UI shows as 2400 when ScoreFactor is 100.
			return (int)(scoreValue * Multiplier * m_CharacterLevelScoreMultiplier);
		}

		public int UIGetScoreToAdd(int scoreValue)
		{
			return GetScoreToAdd(scoreValue) * m_Config.ScoreFactor;
		}

		public void SetScoreRequired(int score)
		{
			// Passing 0 turns the boss target off.
			m_TargetScore = score;
		}

		/// <summary>
		/// Gets the character's score multiplier based off their current level
		/// </summary>
		/// <returns>The character score multiplier.</returns>
		/// <param name="characterLevel">Character level.</param>
		public int GetCharacterScoreMultiplier(int characterLevel)
		{
			return m_Config.GetCharacterScoreMultiplier(characterLevel);
		}

		public void UpdateUI()
		{
			if (m_ScoreText != null)
			{
				int textScore = -1;

				if (Singleton<BossDataManager>.Instance.GetActiveBoss() != null)
				{
					// While a boss is active, the text counts down the points still needed instead
					// of showing the total.
					textScore = RemainingScore * m_Config.ScoreFactor;
				}
				else
				{
					textScore = m_Score * m_Config.ScoreFactor;
				}

				m_ScoreText.text = textScore.ToString();
			}

			if (m_MultiplierBar != null)
			{
				// The fraction of the current tier's threshold: a fill of 15 against a threshold
				// of 20 draws the bar at 0.75.
				m_MultiplierBar.SetFill((float)m_MultiplierFill / m_Config.ScorePerMultiplierIncrement[m_MultiplierIndex]);
			}

			if (m_MultiplierText != null)
			{
				m_MultiplierText.text = string.Format("x{0}", Multiplier);
			}

			if (m_previousMultiplierIndex != m_MultiplierIndex)
			{
				OnMultiplierChanged(m_previousMultiplierIndex);
				m_previousMultiplierIndex = m_MultiplierIndex;
			}

			m_TextGlows.ForEach(glow => glow.Render());
		}

		private void AddScore(ScoreEvent scoreEvent)
		{
			if (m_EnableScore && !BossScoreReached)
			{
				// Truncated toward zero: a base of 1 with a modifier of 2.5 becomes 2.
				int scoreValue = (int)(GetScoreForType(scoreEvent.Type) * scoreEvent.Modifier);
				int scoreToAdd = GetScoreToAdd(scoreValue);

				// Only while a boss is active, the gain is cut so the score lands exactly on the
				// target; after that BossScoreReached makes AddScore ignore later events.
				if (m_TargetScore > 0 &&
					m_Score + scoreToAdd >= m_TargetScore &&
					Singleton<BossDataManager>.Instance.GetActiveBoss() != null)
				{
					scoreToAdd = m_TargetScore - m_Score;
					m_BossPanelHandler.OnBossTargetScoreReached();
				}

				IncrementScore(scoreEvent, scoreToAdd, scoreEvent.ShouldShowScoreVisual);
				IncrementStatistic(scoreEvent.Type, scoreToAdd);
				// The fill advances by the raw value, before any multiplier is applied.
				IncrementModifier(scoreEvent, scoreValue);

				UpdateUI();
			}
		}

		private void IncrementScore(ScoreEvent scoreEvent, int scoreToAdd, bool showScoreVisual)
		{
			// This isn't really needed I just wanted to make sure the score number wouldn't roll over!
			// (Note: this would have to be a VERY long run!)
			// We do this way, rather than checking to see if the sum of the active score total with the
			// score being added is greater than the max value for an integer, because doing it that way
			// would cause the overflow to occur before the check, so it's not effective at actually preventing
			// the score number from rolling over
			if ((m_Score >= (int.MaxValue - scoreToAdd)))
			{
				m_Score = int.MaxValue;
			}
			else
			{
				m_Score += scoreToAdd;
			}

			// The in-memory high score follows the score, including points earned after reaching a
			// boss target.
			m_HighScore = Mathf.Max(m_Score, m_HighScore);

			if (showScoreVisual)
			{
				// Scaled by ScoreFactor so the popup matches the units shown in the score text.
				ShowScoreVisual(scoreEvent.Type, scoreToAdd * m_Config.ScoreFactor, GetValidScreenPosition(scoreEvent));
			}
		}

		private Vector2 GetValidScreenPosition(ScoreEvent scoreEvent)
		{
			Vector2 screenPosition = scoreEvent.ScreenPosition;

			// Each popup within the spacing shifts the position up by one step. This is a single
			// pass in list order, so popups already checked are not checked again after a shift.
			foreach (Transform t in m_CurrentScoreVisualTransforms)
			{
				if (Vector2.Distance(screenPosition, t.position) <= SCORE_VISUAL_SPACING)
				{
					screenPosition += Vector2.up * SCORE_VISUAL_SPACING;
				}
			}

			return screenPosition;
		}

		private void IncrementStatistic(eScoreType type, int scoreToAdd)
		{
			m_ScoreTotalPerType[type] += scoreToAdd;
		}

		/// <summary>
		/// The fill must exceed the threshold strictly, and it rises at most one tier per event.
		/// With a threshold of 10 and a fill of 12, the tier goes up and 2 carries over. A
		/// threshold of 0 blocks advancement, and at the last tier the fill keeps growing.
		/// </summary>
		private void IncrementModifier(ScoreEvent scoreEvent, int scoreValue)
		{
			// Increment the score towards the next multiplier every time you get a score point
			// of that type
			m_MultiplierFill += scoreValue;

			if (m_Config.ScorePerMultiplierIncrement[m_MultiplierIndex] > 0 &&
				m_MultiplierFill > m_Config.ScorePerMultiplierIncrement[m_MultiplierIndex] &&
				m_MultiplierIndex < m_Config.Multipliers.Count - 1) // Increase to next available multiplier, when you can
			{
				m_MultiplierFill -= m_Config.ScorePerMultiplierIncrement[m_MultiplierIndex];
				m_MultiplierIndex = Mathf.Min(m_MultiplierIndex + 1, m_Config.Multipliers.Count - 1);
			}
		}

		private void OnMultiplierChanged(int previousMultiplier)
		{
			var ev = new Dictionary<string, object>();
			ev.Add("OBJECT_ID_KEY", "CURRENT_SCORE_MULTIPLIER");
			ev.Add("NEW_VALUE_KEY", Multiplier);
			GameEventDispatcher.DispatchEvent<MissionEvent>(new MissionEvent(ev));

			// Sets the multiplier fill colors based on the current multiplier level, so it looks nice and clear which
			// "tier" of level they're currently in
			float multiplierLevelPercentage = (float)m_MultiplierIndex / (float)(m_Config.ScorePerMultiplierIncrement.Count - 1);
			m_MultiplierBar.OnMultiplierChanged(multiplierLevelPercentage);

			// Only visuals and audiosplease
			if (m_MultiplierIndex > previousMultiplier && previousMultiplier >= 0)
			{
				// Kaboom!
				AudioManager.Instance.PlaySFX(m_MultiplierUpSFX);

				m_MultiplierBar.PlayMultiplierGainedAnimation();

				// Change text size
				m_MultiplierPulse.enabled = false;
				m_MultiplierText.transform.localScale = Vector2.one;
				m_TextGlows.ForEach(glow => glow.RenderOnUpdate = true);
				m_MultiplierText.transform.parent.localScale = Vector3.one * Mathf.Lerp(MULTIPLIER_BASE_SIZE, MULTIPLIER_MAX_SIZE, multiplierLevelPercentage);
				m_MultiplierText.transform.DOPunchScale(Vector2.one * MULTIPLIER_PUNCH_SCALE, MULTIPLIER_PUNCH_DURATION, MULTIPLIER_PUNCH_VIBRATO, MULTIPLIER_PUNCH_ELASTICITY).OnComplete
					(
						() =>
						{
							m_MultiplierPulse.enabled = true;
							m_TextGlows.ForEach(glow => glow.RenderOnUpdate = false);
						}
					);
			}
		}

		/// <summary>
		/// The pool's factory: each copy is parented under the anchor and starts inactive, and the
		/// factory returns null when no prefab is set.
		/// </summary>
		private ScoreVisual InstantiateScoreVisual()
		{
			if (m_ScoreVisualPrefab != null)
			{
				ScoreVisual visual = Instantiate(m_ScoreVisualPrefab);
				visual.transform.parent = m_ScoreVisualAnchor;
				visual.gameObject.SetActive(false);

				return visual;
			}

			return null;
		}

		private void ShowScoreVisual(eScoreType type, int scoreValue, Vector2 position)
		{
			// DISTANCE never spawns a popup, though it still scores.
			if (type != eScoreType.DISTANCE)
			{
				ScoreVisual visual = m_ScoreVisualsPool.Get();
				visual.gameObject.SetActive(true);
				visual.Show(scoreValue, position, OnScoreVisualShown);

				// Tracked so GetValidScreenPosition can space later popups away from this one.
				m_CurrentScoreVisualTransforms.Add(visual.transform);
			}
		}

		/// <summary>
		/// Called by the ScoreVisual once its timeline ends; it deactivates the popup, returns it
		/// to the pool and stops tracking it for spacing.
		/// </summary>
		private void OnScoreVisualShown(ScoreVisual visual)
		{
			visual.gameObject.SetActive(false);
			m_ScoreVisualsPool.Release(visual);

			m_CurrentScoreVisualTransforms.Remove(visual.transform);
		}

		private void OnBoostMultiplierChanged()
		{
			// Exactly 1 counts as unboosted; any value above 1 switches the bar sprite, particles,
			// vignette and text material.
			if (BoostMultiplier <= 1)
			{
				m_MultiplierFillSprite.SwitchSprite(NORMAL_MULTIPLIER_BAR_SPRITE);
				var boostedEmission = m_BoostedParticleSystem.emission;
				boostedEmission.enabled = false;
				m_BoostedVignette.enabled = false;
				m_MultiplierText.fontSharedMaterial = m_MultiplierVisualMaterial;
			}
			else
			{
				m_MultiplierFillSprite.SwitchSprite(BOOSTED_MULTIPLIER_BAR_SPRITE);
				var boostedEmission = m_BoostedParticleSystem.emission;
				boostedEmission.enabled = true;
				m_BoostedVignette.enabled = true;
				m_MultiplierText.fontSharedMaterial = m_BoostedMultiplierVisualMaterial;
			}
		}
	}
}
