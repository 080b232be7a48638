using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// The editor's Bezier path component on tiling-UV prefabs (GameEntityTilingUVCreator); it does nothing at run time.
    /// </summary>
    public class BezierPath : MonoBehaviour
    {
    }
}
