/*
 * Contract for a strategy initialized with a target transform and speed, advanced by time, that
 * yields 2D positions.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Enemy.Aiming
{
    public interface IAimingStrategy
    {
        Vector2 CurrentPosition { get; }
        void Initialize(Transform target, float speed);
        void UpdateTime(float time);
        Vector2 GetUpdatedPosition(Vector2 currentPosition, float timeOffset = 0);

    }
}
