// Stand-in for DOTween's tween manager (DOTween): advances the playing tweens each frame of the stand-in's loop, per UpdateType.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenManager
    {
        private static readonly List<Tween> s_Tweens = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.UpdateHooks += () => Update(UpdateType.Normal, Time.deltaTime, Time.unscaledDeltaTime);
            EngineLoop.LateUpdateHooks += () => Update(UpdateType.Late, Time.deltaTime, Time.unscaledDeltaTime);
            EngineLoop.ResetHooks += KillAll;
        }

        internal static void Add(Tween t)
        {
            s_Tweens.Add(t);
        }

        internal static void Remove(Tween t) => s_Tweens.Remove(t);

        /// <summary>Advances the tweens of one UpdateType: scaled time, or unscaled time for SetUpdate(true) tweens.</summary>
        internal static void Update(UpdateType updateType, float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (t.m_UpdateType != updateType || t.m_SequenceParent != null) continue;
                t.Advance(t.m_IsIndependentUpdate ? unscaledDeltaTime : deltaTime);
            }
        }

        internal static int Kill(object target, bool complete)
        {
            int killed = 0;
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (!t.m_Active || !ReferenceEquals(t.m_Target, target)) continue;
                if (complete) t.DoComplete();
                t.DoKill();
                killed++;
            }
            return killed;
        }

        /// <summary>The stand-in's world was reset: the old world's tweens are dropped.</summary>
        private static void KillAll()
        {
            foreach (Tween t in s_Tweens.ToArray()) t.DoKill();
            s_Tweens.Clear();
        }
    }
}
