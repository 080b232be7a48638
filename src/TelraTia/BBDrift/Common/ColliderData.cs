using System;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// A serialised 2D collider shape, put on a pooled collider of the same kind.
    /// </summary>
    [Serializable]
    public class ColliderData
    {
        public eColliderType type;
        public int layer;
        public bool isTrigger;
        public Vector2 offset;

        /// <summary>
        /// Box size.
        /// </summary>
        public Vector2 size;

        /// <summary>
        /// Circle radius.
        /// </summary>
        public float radius;

        /// <summary>
        /// Rounding of a box or an edge.
        /// </summary>
        public float edgeRadius;

        /// <summary>
        /// Edge or polygon points.
        /// </summary>
        public Vector2[] points;

        /// <summary>
        /// Gives the collider this shape; the collider is of the kind <see cref="type"/> names.
        /// </summary>
        public void UnboxData(Collider2D collider)
        {
            collider.gameObject.layer = layer;
            collider.isTrigger = isTrigger;
            collider.offset = offset;

            switch (type)
            {
                case eColliderType.BoxCollider2D:
                    BoxCollider2D box = (BoxCollider2D)collider;
                    box.size = size;
                    box.edgeRadius = edgeRadius;
                    break;
                case eColliderType.CircleCollider2D:
                    ((CircleCollider2D)collider).radius = radius;
                    break;
                case eColliderType.EdgeCollider2D:
                    EdgeCollider2D edge = (EdgeCollider2D)collider;
                    edge.points = points;
                    edge.edgeRadius = edgeRadius;
                    break;
                case eColliderType.PolygonCollider2D:
                    ((PolygonCollider2D)collider).points = points;
                    break;
            }
        }
    }
}
