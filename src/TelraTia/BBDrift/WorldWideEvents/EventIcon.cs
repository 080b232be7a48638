/*
 * Shows the current or previous event's icon on a quad. One path renders the background and
 * foreground sprites through a capture camera. The other, used when an InGameRenderTexture is
 * assigned, points the quad's material at the event region of that texture. Both paths enable the
 * quad and set the two clip vectors on its material.
 */
using UnityEngine;
using TelraTia.BBDrift.GameScene;

namespace TelraTia.BBDrift.WorldWideEvents
{
	public class EventIcon : MonoBehaviour
	{
		[SerializeField] private AlriLix m_Background;
		[SerializeField] private AlriLix m_Foreground;
		[SerializeField] private MeshRenderer m_Quad;
		[SerializeField] private Camera m_CaptureCamera;
		[SerializeField] private Vector4 m_ClipUSettings;
		[SerializeField] private Vector4 m_ClipVSettings;
		[SerializeField] private InGameRenderTexture m_IconCapture;

		#region Shader Props
		private const string CLIP_U_MINMAX_LENGTHS_SHADER_KEY = "_ClipUMinMaxLengths";
		private const string CLIP_V_MINMAX_LENGTHS_SHADER_KEY = "_ClipVMinMaxLengths";
		#endregion

		private void Awake()
		{
			// Clones the material so the texture and clip changes below affect only this quad, not
			// other renderers that share the original asset.
			m_Quad.sharedMaterial = new Material(m_Quad.sharedMaterial);
		}

		public void SetPreviousEvent()
		{
			// When there is no previous event, the icon is left as it is.
			if (!Singleton<EventManager>.Instance.HasPreviousEvent)
			{
				return;
			}

			SetIcons(Singleton<EventManager>.Instance.PreviousIconBackground, Singleton<EventManager>.Instance.PreviousIconForeground);
		}


		public void SetCurrentEvent()
		{
			if (!Singleton<EventManager>.Instance.HasCurrentEvent)
			{
				return;
			}

			if (m_IconCapture == null)
			{
				SetIcons(Singleton<EventManager>.Instance.CurrentIconBackground, Singleton<EventManager>.Instance.CurrentIconForeground);
			}
			else
			{
				GetIconCapture();
			}
		}

		private void SetIcons(string background, string foreground)
		{
			m_Background.CurrentSprite = background;
			m_Foreground.CurrentSprite = foreground;

			// The sprite renderers are enabled only around the Render call, so they are drawn in
			// that one capture and hidden again afterwards.
			m_Background.MeshRenderer.enabled = true;
			m_Foreground.MeshRenderer.enabled = true;
			// Orthographic size is half the view height, so the camera frames exactly the quad's
			// world size; for example, a 4 by 2 quad gives size 1 and aspect 2.
			m_CaptureCamera.orthographicSize = m_Quad.transform.lossyScale.y / 2.0f;
			m_CaptureCamera.aspect = m_Quad.transform.lossyScale.x / m_Quad.transform.lossyScale.y;
			m_CaptureCamera.Render();
			m_Background.MeshRenderer.enabled = false;
			m_Foreground.MeshRenderer.enabled = false;

			m_Quad.enabled = true;
			m_Quad.sharedMaterial.SetVector(CLIP_U_MINMAX_LENGTHS_SHADER_KEY, m_ClipUSettings);
			m_Quad.sharedMaterial.SetVector(CLIP_V_MINMAX_LENGTHS_SHADER_KEY, m_ClipVSettings);
		}

		private void GetIconCapture()
		{
			Vector2 uvBottomLeft = Vector2.zero;
			Vector2 uvTopRight = Vector2.zero;

			m_IconCapture.GetIconUV(InGameRenderTexture.eIconType.EVENT, ref uvBottomLeft, ref uvTopRight);

			m_Quad.enabled = true;
			// Maps the quad onto the event's sub-rectangle. For example, corners (0.5, 0) and
			// (0.75, 0.25) give scale (0.25, 0.25) and offset (0.5, 0).
			m_Quad.sharedMaterial.mainTextureScale = uvTopRight - uvBottomLeft;
			m_Quad.sharedMaterial.mainTextureOffset = uvBottomLeft;
			m_Quad.sharedMaterial.SetVector(CLIP_U_MINMAX_LENGTHS_SHADER_KEY, m_ClipUSettings);
			m_Quad.sharedMaterial.SetVector(CLIP_V_MINMAX_LENGTHS_SHADER_KEY, m_ClipVSettings);
		}
	}
}
