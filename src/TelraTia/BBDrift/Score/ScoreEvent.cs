/*
 * Carries one scoring occurrence to ScoreController.AddScore through the game event dispatcher:
 * the score type, a modifier on its base value, a popup position in GUI-camera world space and an
 * optional object id. The constructors chain, each one adding a field to the defaults set by the
 * first.
 */
using System;
using TelraTia.BBDrift.GameEvents;
using UnityEngine;

namespace TelraTia.BBDrift.Score
{
	public class ScoreEvent : IGameEvent
	{
		public ScoreController.eScoreType Type;
		public float Modifier;
		public Vector2 ScreenPosition;
		public string ObjectID;
		/// <summary>
		/// Setting this to false still scores the event but skips its popup.
		/// </summary>
		public bool ShouldShowScoreVisual = true;

		public ScoreEvent(ScoreController.eScoreType type, float modifier = 1.0f)
		{
			Type = type;
			Modifier = modifier;
			ScreenPosition = Vector2.zero;
			ObjectID = string.Empty;
		}

		public ScoreEvent(ScoreController.eScoreType type, float modifier, Vector2 worldPosition) : this(type, modifier)
		{
			ScreenPosition = ConvertWorldToUIPosition(worldPosition);
		}

		public ScoreEvent(ScoreController.eScoreType type, float modified, Vector2 worldPosition, string objectID) : this(type, modified, worldPosition)
		{
			ObjectID = objectID;
		}

		/// <summary>
		/// Projects through the main camera to screen pixels and back through the GUI camera so the
		/// popup sits over the object; if either camera is missing it returns the origin.
		/// </summary>
		private Vector2 ConvertWorldToUIPosition(Vector2 worldPosition)
		{
			Camera main = CameraManager.Instance.MainCamera;
			Camera gui = CameraManager.Instance.GUICamera;
			if (main != null && gui != null)
			{
				// First world space to screen spacek
				Vector2 screenPosition = main.WorldToScreenPoint(worldPosition);

				// Then screen space to world space
				Vector2 guiWorldPosition = gui.ScreenToWorldPoint(screenPosition);

				return guiWorldPosition;
			}

			return Vector2.zero;
		}

		public string Key { get; set; }
	}
}
