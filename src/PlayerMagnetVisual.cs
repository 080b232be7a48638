/*
 * Restarts every listed boost animation in looping form: an animator still playing its fade-out
 * clip is stopped, then its loop clip is played with loop wrap mode.
 */
using TelraTia.BBDrift.GameScene;
using System.Collections;
using UnityEngine         ;

public class PlayerMagnetVisual : PlayerBoostVisual
{
  public override void RefreshVisual()
  {
    for( int i = 0; i < m_Animations.Length; i++ )
    {
      // An empty key skips that step, so an entry can have a loop clip without a fade-out.
      if( !string.IsNullOrEmpty( m_Animations[i].FadeOutAnimationKey ) && m_Animations[i].Animator.IsPlaying( m_Animations[i].FadeOutAnimationKey ) )
      { m_Animations[i].Animator.Stop(); }
      if( !string.IsNullOrEmpty( m_Animations[i].LoopAnimationKey ) )
      { m_Animations[i].Animator.Play( m_Animations[i].LoopAnimationKey, new Hashtable{ { TelraTia.BudgeAnimations.BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop } } ); }
    }
  }
}
