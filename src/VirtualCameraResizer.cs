/*
 * Sets a virtual camera's orthographic size on Awake from the screen aspect ratio. The size is at
 * least m_MinimumHeight, and size × aspect is at least m_MinimumWidth. Optionally it also picks
 * the framing transposer's screen Y from aspect-ratio bands. Both run once, using an aspect read
 * on first access and then cached.
 */
using Cinemachine;
using UnityEngine;

public class VirtualCameraResizer : MonoBehaviour
{
    private const float RATIO_18_39 = 0.4615f;
    private const float RATIO_9_16  = 0.56f;
    private const float RATIO_2_3   = 0.6666f;
    private const float RATIO_3_4   = 0.75f;

    private const float SCREEN_Y_18_39 = 0.65f;
    private const float SCREEN_Y_9_16  = 0.65f;
    private const float SCREEN_Y_2_3   = 0.65f;
    private const float SCREEN_Y_3_4   = 0.70f;

    [SerializeField]
    private bool m_ResizeScreenYForDeviceSize;

    CinemachineVirtualCamera m_Camera;

    [SerializeField]
    private float m_MinimumWidth  = 10;
    [SerializeField]
    private float m_MinimumHeight = 20;

    /// <summary>
    /// NaN marks the aspect as not yet read. The value is cached, so later resolution changes are
    /// not picked up.
    /// </summary>
    private float m_Aspect = float.NaN;
    private float Aspect
    {
        get {
            if (float.IsNaN(m_Aspect))
            {
                m_Aspect = (float) Screen.width / (float) Screen.height;
            }

            return m_Aspect;
        }
    }

    void Awake()
    {
        m_Camera = GetComponent<CinemachineVirtualCamera>();

        CalculateOrthoSize();

        if (m_ResizeScreenYForDeviceSize)
        {
            ResizeTransposerScreenY();
        }
    }

    void CalculateOrthoSize()
    {
        // Starts from the minimum height and widens to the minimum width when needed. At aspect
        // 0.5, 20 × 0.5 = 10 is not below 10, so the size stays 20. At aspect 0.4 the width is 8,
        // so the size becomes 10 / 0.4 = 25.
        Vector2 ss = new Vector2(m_MinimumHeight * Aspect, m_MinimumHeight);
        if (ss.x < m_MinimumWidth)
        {
            ss.x = m_MinimumWidth;
            ss.y = m_MinimumWidth / Aspect;
        }

        m_Camera.m_Lens.OrthographicSize = ss.y;
    }

    /// <summary>
    /// Sets the screen Y of the transposer according to the device aspect ratio
    /// </summary>
    private void ResizeTransposerScreenY()
    {
        CinemachineFramingTransposer transpose = m_Camera.GetCinemachineComponent<CinemachineFramingTransposer>();

        // Bands are checked from widest to narrowest. A 1080×1920 screen has aspect 0.5625, which
        // passes the 0.56 check and gets 0.65. Aspects narrower than 0.4615 fall back to the 3:4
        // value.
        if ( Aspect >= RATIO_3_4)
        {
            transpose.m_ScreenY = SCREEN_Y_3_4;
        }
        else if (Aspect >= RATIO_2_3)
        {
            transpose.m_ScreenY = SCREEN_Y_2_3;
        }
        else if (Aspect >= RATIO_9_16)
        {
            transpose.m_ScreenY = SCREEN_Y_9_16;
        }
        else if (Aspect >= RATIO_18_39)
        {
            transpose.m_ScreenY = SCREEN_Y_18_39;
        }
        else
        {
            transpose.m_ScreenY = SCREEN_Y_3_4;
        }
    }
}
