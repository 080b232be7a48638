using UnityEngine;

namespace TelraTia.BudgeAnimations
{
    /// <summary>
    /// Starts a named animation on its BudgeAnimator each time it is enabled.
    /// </summary>
    [RequireComponent(typeof(BudgeAnimator))]
    public class BudgeAnimatorStarter : MonoBehaviour
    {
        [SerializeField]
        private string m_AnimationToStart;

        public string AnimationToStart
        {
            get { return m_AnimationToStart; }
            set { m_AnimationToStart = value; }
        }

        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(m_AnimationToStart))
            {
                GetComponent<BudgeAnimator>().Play(m_AnimationToStart);
            }
        }
    }
}
