/*
 * Static screen checks that recognise particular phones, either by aspect ratio or by exact pixel
 * size. A DPI lookup uses these checks to pick a per-model constant whenever Unity reports
 * Screen.dpi as 0, which it does when the value is unknown.
 */
using UnityEngine;

public class HardwareUtilities : MonoBehaviour
{
    public const float IPHONEX_PORTRAIT_ASPECT_RATIO = 375.0f / 812.0f;
    public const float IPHONEX_LANDSCAPE_ASPECT_RATIO = 812.0f / 375.0f;
    public const float IPHONE8_PORTRAIT_ASPECT_RATIO = 375.0f / 667.0f;
    public const float IPHONE8_PLUS_PORTRAIT_ASPECT_RATIO = 1080.0f / 1920.0f;

    const int IPHONE_8_SCREEN_HEIGHT = 1334;
    const int IPHONE_8_SCREEN_WIDTH = 750;
    const int IPHONE_8_PLUS_SCREEN_HEIGHT = 1920;
    const int IPHONE_8_PLUS_SCREEN_WIDTH = 1080;

    const float IPHONE_8_PLUS_DPI = 401;
    const float IPHONE_8_DPI = 326;
    const float IPHONE_5_6_DPI = 326;

    const float IPHONEX_DPI = 458f;

    /// <summary>
    /// Matches when width/height is within 0.01 of 375/812 (about 0.462) or of its inverse (about
    /// 2.165), so either orientation passes. For example, 1125×2436 gives 0.4618 and matches.
    /// </summary>
    public static bool IsIphoneX
    {
        get
        {
            float aspect = (float)Screen.width / (float)Screen.height;
            return Mathf.Abs(IPHONEX_PORTRAIT_ASPECT_RATIO - aspect) < 0.01 || Mathf.Abs(IPHONEX_LANDSCAPE_ASPECT_RATIO - aspect) < 0.01;
        }
    }

    /// <summary>
    /// This needs an exact pixel match in portrait only. A landscape 1334×750 screen does not
    /// match.
    /// </summary>
    public static bool IsIphone8
    {
        get
        {
            return (Screen.height == IPHONE_8_SCREEN_HEIGHT && Screen.width == IPHONE_8_SCREEN_WIDTH);
        }
    }

    public static bool IsIphone8Plus
    {
        get
        {
            return (Screen.height == IPHONE_8_PLUS_SCREEN_HEIGHT && Screen.width == IPHONE_8_PLUS_SCREEN_WIDTH);
        }
    }

    /// <summary>
    /// Unity reports 0 when the density is unknown. The model checks then run in order: X, then 8
    /// Plus, then 8. Any other screen falls back to 326.
    /// </summary>
    public static float ScreenDPI()
    {
        float dpi = Screen.dpi;
        if (dpi == 0)
        {
            if (IsIphoneX)
            {
                return IPHONEX_DPI;
            }
            else if (IsIphone8Plus)
            {
                return IPHONE_8_PLUS_DPI;
            }
            else if (IsIphone8)
            {
                return IPHONE_8_DPI;
            }
            else
            {
                return IPHONE_5_6_DPI;
            }
        }
        else
        {
            return dpi;
        }
    }
}
