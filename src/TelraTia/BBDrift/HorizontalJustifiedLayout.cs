/*
 * Stacks active, enabled colliders right to left from the right edge of m_AvailableSpace, in array
 * order without gaps, every frame and in edit mode.
 */
using System.Linq;
using UnityEngine;

namespace TelraTia.BBDrift {
  [ExecuteInEditMode]
  public class HorizontalJustifiedLayout : MonoBehaviour {
    [SerializeField]
    protected BoxCollider2D[] m_ElementsToPlace;
    [SerializeField]
    eAlignment m_Alignment = eAlignment.RIGHT;
    [SerializeField]
    BoxCollider2D m_AvailableSpace;



    protected virtual void Awake() {
      LayoutElements();
    }

    protected virtual void Update() {
      LayoutElements();
    }

    void LayoutElements() {
      float availableWidth = m_AvailableSpace.size.x;
      float currentWidth = 0;

      var elementsToLayout = m_ElementsToPlace.Where(x => 
          x.gameObject.activeSelf && x.enabled).ToList();

      for(int i = 0; i != elementsToLayout.Count; ++i) {
        // Reading into a Vector2 drops z, so writing back sets local z to 0.
        Vector2 localPosition = elementsToLayout[i].transform.localPosition;

        if(m_Alignment == eAlignment.RIGHT) {
          float elementWidth = elementsToLayout[i].size.x;
          currentWidth += elementWidth;
          // Space offset 0, width 10, widths 2 then 3: first centre 5 + 1 − 2 = 4, second 5 + 1.5
          // − 5 = 1.5.
          localPosition.x = m_AvailableSpace.offset.x + availableWidth / 2f + elementWidth / 2f - currentWidth;
        }
        elementsToLayout[i].transform.localPosition = localPosition;
      }
    }

    enum eAlignment {
      RIGHT
    }
  }
}
