using System.Linq;
using System.Collections.Generic;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;
using UnityEngine;

namespace TelraTia.BBDrift {
    /// <summary>
    /// This is useful for laying out a list of things which are aware of their own size (BoxCollider2D)
    /// </summary>
    [ExecuteInEditMode]
    public class VerticalJustifiedLayout : MonoBehaviour {
        private enum eAlignment {
            TOP,
            CENTER
        }

        [SerializeField]
        eAlignment m_Alignment = eAlignment.CENTER;

        [SerializeField]
        bool m_TopToBottom = true;

        [SerializeField]
        protected BoxCollider2D[] m_ElementsToPlace;

        [SerializeField]
        BoxCollider2D m_AvailableSpace;

        /// <summary>
        /// Runs every frame, in the editor too, so any manual Y edit to a placed element is
        /// overwritten.
        /// </summary>
        protected virtual void Update() {
            LayoutElements();
        }

        /// <summary>
        /// Layout the elements using a box collider 2d for placements, using a simple division on y axis (all stuff centered arround y = 0)
        /// </summary>
        private void LayoutElements() {
            float areaHeight = m_AvailableSpace.size.y;
            // Disabled colliders and objects inactive themselves take no slot. activeSelf ignores
            // the parents' state.
            List<BoxCollider2D> colliders = m_ElementsToPlace.Where(x => x.enabled && x.gameObject.activeSelf).ToList();

            for (int i = 0; i != colliders.Count; ++i) {
                // The position is read as a Vector2, so writing it back sets local Z to 0.
                Vector2 pos = colliders[i].transform.localPosition;
                if (m_Alignment == eAlignment.TOP) {
                    float elementHeight = colliders[i].size.y;
                    // TOP stacks using the current element's height times its index and ignores
                    // m_TopToBottom. Example: area height 10, offset 0 and height-2 elements give
                    // y = 4, 2, 0.
                    pos.y = m_AvailableSpace.offset.y + areaHeight / 2.0f - elementHeight / 2.0f - elementHeight * i;
                } else if (m_Alignment == eAlignment.CENTER) {
                    // CENTER splits the area into equal slots regardless of element sizes.
                    // Example: area height 9 with 3 elements gives slot height 3 and top-to-bottom
                    // y = 3, 0, -3.
                    float tempHeight = areaHeight / colliders.Count;
                    float halfElementPos = tempHeight / 2.0f;
                    if (m_TopToBottom) {
                        pos.y = m_AvailableSpace.offset.y - halfElementPos - (tempHeight * i) + areaHeight / 2.0f;
                    } else {
                        pos.y = m_AvailableSpace.offset.y + halfElementPos + (tempHeight * i) - areaHeight / 2.0f;
                    }
                }

                // Use the local position
                colliders[i].transform.localPosition = pos;
            }
        }
    }
}
