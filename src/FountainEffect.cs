/*
 * Animates an object flying out from its spawn point: a sequence scales it up past its size and
 * back to unit scale over one third and then two thirds of the duration, while a move tween
 * carries it along a direction for the full duration. Initialize builds all tweens from the
 * transform's state at the moment it is called; disabling the object resets its scale and removes
 * the component.
 */
using TelraTia.BBDrift.GameScene;
using DG.Tweening;
using UnityEngine;

public class FountainEffect : MonoBehaviour
{
    private const float SCALE_UP_DURATION = 1/3f;
    private const float SCALE_DOWN_DURATION = 2/3f;
    private const float SCALE_UP_START_PERCENTAGE = 0.5f;

    private float m_Duration;

    private Tween m_ScaleUpTween;
    private Tween m_ScaleDownTween;
    private Tween m_MovementTween;
    private Sequence m_ScaleSequence;

    private void OnDisable()
    {
        transform.localScale = Vector3.one;
        Destroy(this);
    }

    private void OnDestroy()
    {
    }

    public void Initialize( float duration, float scaleUpAmount, float distanceFromSpawnLocation, Vector2 direction )
    {
        m_Duration = duration;

        // Scaling starts halfway between the current size and the target. With a current scale of
        // 1 and a target of 1.2, the gap of 0.2 is halved to 0.1, so the start scale is 1.1.
        var scaleUpStart = scaleUpAmount - transform.localScale.x;
        scaleUpStart *= SCALE_UP_START_PERCENTAGE;
        scaleUpStart = scaleUpAmount - scaleUpStart;
        transform.localScale = new Vector3( scaleUpStart, scaleUpStart, 1 );

        m_ScaleUpTween = transform.DOScale( new Vector3( scaleUpAmount, scaleUpAmount, 1 ), duration * SCALE_UP_DURATION );
        m_ScaleUpTween.SetEase( Ease.OutQuad );

        m_ScaleDownTween = transform.DOScale( Vector3.one, m_Duration * SCALE_DOWN_DURATION );
        m_ScaleDownTween.SetEase( Ease.InQuad );

        m_ScaleSequence = DOTween.Sequence();
        m_ScaleSequence.Append( m_ScaleUpTween );
        m_ScaleSequence.Append( m_ScaleDownTween );

        var endPos = transform.position;
        endPos.x += (direction * distanceFromSpawnLocation).x;
        endPos.y += (direction * distanceFromSpawnLocation).y;
        m_MovementTween = transform.DOMove( endPos, duration );
    }

    private void ClearAnimations()
    {
        m_MovementTween.Pause();
        m_ScaleSequence.Pause();
    }
}
