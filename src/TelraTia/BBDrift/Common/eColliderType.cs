/*
 * Enumerates four collider kinds, named like Unity's 2D collider classes.
 */
namespace TelraTia.BBDrift.Common
{
    public enum eColliderType
    {
        BoxCollider2D,
        EdgeCollider2D,
        CircleCollider2D,
        PolygonCollider2D
    }
}
