/*
 * Dialogue pose with no animation of its own and the legs visible.
 */
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class DialogueState : TransitionState
    {
        protected override string AnimationName
        {
            get
            {
                return null;
            }
        }

        protected override bool ShowLegs
        {
            get
            {
                return true;
            }
        }
    }
}
