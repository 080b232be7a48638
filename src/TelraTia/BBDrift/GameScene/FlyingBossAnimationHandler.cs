/*
 * Drives a flying boss's animations for two forms: a helicopter form and a plane/robot form that
 * also tracks which side it is on. Callers request idle, movement, tell, second-phase and
 * transformation clips; when a BudgeAnimator notifies that a clip ended, OnNotify hands the clip
 * name to OnAnimationDone, which chains a follow-up clip and fires any one-shot callback stored
 * earlier. The flags m_IsRight, m_InSecondPhase and m_PlaneBankDirection are set by the play
 * methods or by finished transition clips and decide which clips play next. Init must run before
 * Animate, since Animate reads clip lengths from the table Init fills.
 */
namespace TelraTia.BBDrift.GameScene
{
    using System;
    using System.Collections;
    using UnityEngine;
    using TelraTia.BBDrift.Common;
    using TelraTia.BudgeAnimations;
    using System.Collections.Generic;

    public class FlyingBossAnimationHandler : Observer
    {
        private const string DAMAGED_ANIMATION_KEY = "Damaged";

        private const string IDLE01_ANIMATION_KEY = "Idle01";
        private const string IDLE02_ANIMATION_KEY = "Idle02";
        private const string LEFT_IDLE01_ANIMATION_KEY = "LeftIdle01";
        private const string LEFT_IDLE02_ANIMATION_KEY = "LeftIdle02";
        private const string SECOND_PHASE_ANIMATION_KEY = "PowerUpSecondPhase";
        private const string RIGHT_IDLE01_ANIMATION_KEY = "RightIdle01";
        private const string RIGHT_IDLE02_ANIMATION_KEY = "RightIdle02";
        private const string STRAFE_LEFT01_ANIMATION_KEY = "StrafeLeft01";
        private const string STRAFE_LEFT02_ANIMATION_KEY = "StrafeLeft02";
        private const string STRAFE_RIGHT01_ANIMATION_KEY = "StrafeRight01";
        private const string STRAFE_RIGHT02_ANIMATION_KEY = "StrafeRight02";

        private const string DAMAGED_ANIMATION_PLANE_KEY = "DamageLeft";
        private const string LEFT_IDLE_ANIMATION_PLANE_KEY = "StrafeLeft";
        private const string SECOND_PHASE_ANIMATION_PLANE_KEY = "EnrageMode";
        private const string RIGHT_IDLE_ANIMATION_PLANE_KEY = "StrafeRight";

        private const string LEFT_TO_RIGHT_ROBOT = "SwitchLeftToRight";
        private const string RIGHT_TO_LEFT_ROBOT = "SwitchRightToLeft";
        private const string LEFT_TO_SECOND_PHASE_PLANE = "SwitchLeftToEnrage";
        private const string RIGHT_TO_SECOND_PHASE_PLANE = "SwitchRightToEnrage";
        private const string PLANE_IDLE = "IdlePlane";

        public const string PLANE_TO_ROBOT = "Transform_PlaneToRobot";
        public const string ROBOT_TO_PLANE = "Transformation_RobotToPlane";

        private const string PLANE_TO_LEFT = "Plane_SwitchIdleToLeft";
        private const string PLANE_TO_RIGHT = "Plane_SwitchIdleToRight";
        private const string PLANE_STRAFE_LEFT = "Plane_StrafeLeft";
        private const string PLANE_STRAFE_RIGHT = "Plane_SrafeRight";

        private const string TELL_ANIMATION_KEY = "Tell";
        private const string ENRAGE_TO_TELL_ANIMATION_KEY = "EnrageToTell";
        private const string LEFT_TO_TELL_ANIMATION_KEY = "LeftToTell";
        private const string RIGHT_TO_TELL_ANIMATION_KEY = "RightToTell";

        [SerializeField]
        protected BudgeAnimator m_Animator;

        [SerializeField]
        protected BudgeAnimator m_TellHelicopterAnimator;

        /// <summary>
        /// Only SetToSecondPhase sets this, to true; it switches Animate to second-phase clips and
        /// changes what follows PLANE_TO_ROBOT and the tell entry clip.
        /// </summary>
        private bool m_InSecondPhase = false;
        /// <summary>
        /// Only the sign matters: +1 right, -1 left, 0 none. Set by BankPlane, cleared by PlayIdle,
        /// and read only when ROBOT_TO_PLANE ends to pick the follow-up.
        /// </summary>
        private float m_PlaneBankDirection = 0f;

        /// <summary>
        /// Stored by TransformToRobot and TransformToPlane, then invoked once and cleared when the
        /// matching transform clip ends; passing null keeps any callback stored earlier.
        /// </summary>
        private Action<string> m_OnToRobotDone;
        private Action<string> m_OnToPlaneDone;

        /// <summary>
        /// Overwritten on every PlayTell, with null when no callback is given; invoked and cleared
        /// when the Tell clip ends.
        /// </summary>
        private Action m_OnTellDone;

        /// <summary>
        /// Side of the plane/robot form; it changes only when a side-switch or plane-to-robot clip
        /// finishes, not when that clip starts.
        /// </summary>
        private bool m_IsRight = true;
        private bool m_IsHelicopter = true;

        /// <summary>
        /// Clip name to length in seconds from m_Animator. Animate indexes it directly, so every
        /// clip Animate looks up must exist on m_Animator or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, float> ANIMATION_DURATIONS = new Dictionary<string, float>();

        public void Init(bool isHelicopter)
        {
            m_IsHelicopter = isHelicopter;
            ANIMATION_DURATIONS.Clear();

            var clips = m_Animator.GetAnimationClips();
            foreach (var clip in clips)
            {
                // The first clip with a given name wins; later duplicates are skipped so Add
                // doesn't throw.
                if (!ANIMATION_DURATIONS.ContainsKey(clip.name))
                {
                    ANIMATION_DURATIONS.Add(clip.name, clip.length);
                }
            }
        }

        /// <summary>
        /// Plays the looping tell; with playOverDuration the playback speed is scaled so the clip,
        /// or the entry clip plus the tell, spans duration seconds.
        /// </summary>
        public void PlayTell(Action callback = null, bool playOverDuration = false, float duration = 1f)
        {
            Hashtable arg = new Hashtable();
            arg.Add(BudgeAnimator.eAnimationParameters.CROSSFADE, false);
            arg.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);

            float speed = 1f;

            m_OnTellDone = callback;

            if (m_IsHelicopter)
            {
                if (m_TellHelicopterAnimator != null)
                {
                    m_TellHelicopterAnimator.gameObject.SetActive(true);

                    // Speed is clip length over duration: a 2 s tell with duration 0.5 plays at
                    // 4x, so one loop lasts 0.5 s.
                    if (playOverDuration)
                    {
                        // The length is read from the separate tell animator, because that is the
                        // one playing the clip.
                        speed = m_TellHelicopterAnimator.GetAnimationClipLength(TELL_ANIMATION_KEY) / duration;
                    }
                    arg.Add(BudgeAnimator.eAnimationParameters.SPEED, speed);
                    m_TellHelicopterAnimator.Play(TELL_ANIMATION_KEY, arg);
                }
                else
                {
                    if (playOverDuration)
                    {
                        speed = m_Animator.GetAnimationClipLength(TELL_ANIMATION_KEY) / duration;
                    }
                    arg.Add(BudgeAnimator.eAnimationParameters.SPEED, speed);
                    m_Animator.Play(TELL_ANIMATION_KEY, arg);
                }
            }
            else
            {
                // The plane/robot form reaches the tell through an entry clip, chosen by phase
                // first and then by side; OnAnimationDone chains Tell after it.
                string key;
                if (m_InSecondPhase)
                {
                    key = ENRAGE_TO_TELL_ANIMATION_KEY;
                }
                else
                {
                    if (m_IsRight)
                    {
                        key = RIGHT_TO_TELL_ANIMATION_KEY;
                    }
                    else
                    {
                        key = LEFT_TO_TELL_ANIMATION_KEY;
                    }
                }

                if (playOverDuration)
                {
                    // Speed covers entry plus tell: lengths 0.5 s and 1.5 s with duration 1 give
                    // speed 2. OnAnimationDone keeps that speed for the Tell follow-up.
                    float newTimeToTell = m_Animator.GetAnimationClipLength(key) + m_Animator.GetAnimationClipLength(TELL_ANIMATION_KEY);
                    speed = newTimeToTell / duration;
                }

                arg.Add(BudgeAnimator.eAnimationParameters.SPEED, speed);
                m_Animator.Play(key, arg);
            }
        }

        /// <summary>
        /// Returns the played clip's length in seconds, and hands callback to the animator as its
        /// clip-ended callback; m_InSecondPhase is set first, so any later Animate call already
        /// uses second-phase clips.
        /// </summary>
        public float SetToSecondPhase(Action<string> callback)
        {
            m_InSecondPhase = true;

            Hashtable arg = new Hashtable();
            arg.Add(BudgeAnimator.eAnimationParameters.CROSSFADE, false);
            arg.Add(BudgeAnimator.eAnimationParameters.CLIP_ENDED_CALLBACK, callback);
            arg.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);

            if (m_IsHelicopter)
            {
                m_Animator.Play(SECOND_PHASE_ANIMATION_KEY, arg);
                return m_Animator.GetAnimationClipLength(SECOND_PHASE_ANIMATION_KEY);
            }
            else
            {
                if (m_IsRight)
                {
                    m_Animator.Play(RIGHT_TO_SECOND_PHASE_PLANE, arg);
                    return m_Animator.GetAnimationClipLength(RIGHT_TO_SECOND_PHASE_PLANE);
                }
                else
                {
                    m_Animator.Play(LEFT_TO_SECOND_PHASE_PLANE, arg);
                    return m_Animator.GetAnimationClipLength(LEFT_TO_SECOND_PHASE_PLANE);
                }
            }
        }

        /// <summary>
        /// Only records the direction; it takes effect when the next ROBOT_TO_PLANE clip finishes.
        /// </summary>
        public void BankPlane(bool bankRight)
        {
            if (bankRight)
            {
                m_PlaneBankDirection = +1f;
            }
            else
            {
                m_PlaneBankDirection = -1f;
            }
        }

        public override void OnNotify(ISubject aSubject, object aArgs)
        {
            if (aSubject is BudgeAnimator)
            {
                // The ended clip's name is taken from args[1]; a non-string there becomes null and
                // falls to the default case of OnAnimationDone.
                sNotification options = (sNotification)aArgs;

                if (options.Key == BudgeAnimator.ON_ANIMATION_ENDED)
                {
                    OnAnimationDone(options.args[1] as string);
                }
            }
        }

        /// <summary>
        /// Clearing the bank direction means a ROBOT_TO_PLANE that ends afterwards settles into
        /// PLANE_IDLE instead of a banking clip.
        /// </summary>
        public void PlayIdle()
        {
            m_PlaneBankDirection = 0;

            Hashtable args = new Hashtable();
            args.Add(BudgeAnimator.eAnimationParameters.SPEED, 1f);
            args.Add(BudgeAnimator.eAnimationParameters.CROSSFADE, false);
            args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);

            if (m_IsHelicopter)
            {
                m_Animator.Play(IDLE01_ANIMATION_KEY, args);
            }
            else
            {
                m_Animator.Play(PLANE_IDLE, args);
            }
        }

        /// <summary>
        /// Returns the transform clip's length in seconds so callers can time around it;
        /// m_OnToPlaneDone fires when the clip ends.
        /// </summary>
        public float TransformToPlane(Action<string> onAnimDone = null)
        {
            Hashtable args = new Hashtable();
            args.Add(BudgeAnimator.eAnimationParameters.CROSSFADE, false);
            args.Add(BudgeAnimator.eAnimationParameters.QUEUE, false);

            if (onAnimDone != null)
            {
                m_OnToPlaneDone = onAnimDone;
            }

            m_Animator.Play(ROBOT_TO_PLANE, args);

            return m_Animator.GetAnimationClipLength(ROBOT_TO_PLANE);
        }

        public void TransformToRobot(Action<string> onAnimDone = null)
        {
            Hashtable args = new Hashtable();
            args.Add(BudgeAnimator.eAnimationParameters.CROSSFADE, false);
            args.Add(BudgeAnimator.eAnimationParameters.QUEUE, false);

            if (onAnimDone != null)
            {
                m_OnToRobotDone = onAnimDone;
            }

            m_Animator.Play(PLANE_TO_ROBOT, args);
        }

        /// <summary>
        /// xDirection is compared exactly with -1 and 1; any other value, such as 0 or 0.5, takes
        /// the idle branch. Crossfades here last 0.3 s.
        /// </summary>
        public void Animate(float xDirection, float duration)
        {
            Hashtable args = new Hashtable();
            args.Add(BudgeAnimator.eAnimationParameters.CROSSFADE, true);
            args.Add(BudgeAnimator.eAnimationParameters.CROSSFADE_DURATION, 0.3f);

            if (!m_InSecondPhase)
            {
                // Auto maneuver
                if (xDirection == -1)
                {
                    args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);
                    if (m_IsHelicopter)
                    {
                        // Shorter moves speed the clip up, longer ones never slow it: a 1.2 s
                        // strafe with duration 0.6 plays at 2x, while duration 2 resets the
                        // animator to 1x.
                        if (duration < ANIMATION_DURATIONS[STRAFE_RIGHT01_ANIMATION_KEY])
                        {
                            args.Add(BudgeAnimator.eAnimationParameters.SPEED, ANIMATION_DURATIONS[STRAFE_RIGHT01_ANIMATION_KEY] / duration);
                        }
                        else
                        {
                            m_Animator.Speed = 1f;
                        }
                        m_Animator.Play(STRAFE_RIGHT01_ANIMATION_KEY, args);
                    }
                    else
                    {
                        // The plane/robot form only plays a side switch when it is on the other
                        // side; a -1 while already left starts no clip.
                        if (m_IsRight)
                        {
                            if (duration < ANIMATION_DURATIONS[RIGHT_TO_LEFT_ROBOT])
                            {
                                args.Add(BudgeAnimator.eAnimationParameters.SPEED, ANIMATION_DURATIONS[RIGHT_TO_LEFT_ROBOT] / duration);
                            }
                            else
                            {
                                m_Animator.Speed = 1f;
                            }
                            m_Animator.Play(RIGHT_TO_LEFT_ROBOT, args);
                        }
                    }
                }
                else if (xDirection == 1)
                {
                    args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);
                    if (m_IsHelicopter)
                    {
                        if (duration < ANIMATION_DURATIONS[STRAFE_LEFT01_ANIMATION_KEY])
                        {
                            args.Add(BudgeAnimator.eAnimationParameters.SPEED, ANIMATION_DURATIONS[STRAFE_LEFT01_ANIMATION_KEY] / duration);
                        }
                        else
                        {
                            m_Animator.Speed = 1f;
                        }
                        m_Animator.Play(STRAFE_LEFT01_ANIMATION_KEY, args);
                    }
                    else
                    {
                        // Mirror of the -1 case: a 1 while already on the right starts no clip.
                        if (!m_IsRight)
                        {
                            if (duration < ANIMATION_DURATIONS[LEFT_TO_RIGHT_ROBOT])
                            {
                                args.Add(BudgeAnimator.eAnimationParameters.SPEED, ANIMATION_DURATIONS[LEFT_TO_RIGHT_ROBOT] / duration);
                            }
                            else
                            {
                                m_Animator.Speed = 1f;
                            }
                            m_Animator.Play(LEFT_TO_RIGHT_ROBOT, args);
                        }
                    }
                }
                else
                {
                    args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);

                    if (m_IsHelicopter)
                    {
                        m_Animator.Play(IDLE01_ANIMATION_KEY, args);
                    }
                    else
                    {
                        if (m_IsRight)
                        {
                            m_Animator.Play(RIGHT_IDLE_ANIMATION_PLANE_KEY, args);
                        }
                        else
                        {
                            m_Animator.Play(LEFT_IDLE_ANIMATION_PLANE_KEY, args);
                        }
                    }
                }
            }
            else
            {
                // Second phase drops the speed scaling; the helicopter prefers the 02 clips when
                // the animator has them, and the plane/robot form holds the enrage clip whatever
                // the direction.
                if (xDirection == -1)
                {
                    if (m_IsHelicopter)
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);
                        if (m_Animator.HasAnimation(STRAFE_RIGHT02_ANIMATION_KEY))
                        {
                            m_Animator.Play(STRAFE_RIGHT02_ANIMATION_KEY, args);
                        }
                        else
                        {
                            m_Animator.Play(STRAFE_RIGHT01_ANIMATION_KEY, args);
                        }
                    }
                    else
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        m_Animator.Play(SECOND_PHASE_ANIMATION_PLANE_KEY, args);
                    }
                }
                else if (xDirection == 1)
                {
                    if (m_IsHelicopter)
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);
                        if (m_Animator.HasAnimation(STRAFE_LEFT02_ANIMATION_KEY))
                        {
                            m_Animator.Play(STRAFE_LEFT02_ANIMATION_KEY, args);
                        }
                        else
                        {
                            m_Animator.Play(STRAFE_LEFT01_ANIMATION_KEY, args);
                        }
                    }
                    else
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        m_Animator.Play(SECOND_PHASE_ANIMATION_PLANE_KEY, args);
                    }
                }
                else
                {
                    args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);

                    if (m_IsHelicopter)
                    {
                        if (m_Animator.HasAnimation(IDLE02_ANIMATION_KEY))
                        {
                            m_Animator.Play(IDLE02_ANIMATION_KEY, args);
                        }
                        else
                        {
                            m_Animator.Play(IDLE01_ANIMATION_KEY, args);
                        }
                    }
                    else
                    {
                        m_Animator.Play(SECOND_PHASE_ANIMATION_PLANE_KEY, args);
                    }
                }
            }
        }

        /// <summary>
        /// Chains the clip that follows a finished one and fires stored callbacks. Follow-ups
        /// crossfade over 0.3 s and play at speed 1, except after a tell entry clip, where the
        /// current speed carries over.
        /// </summary>
        private void OnAnimationDone(string animationKey)
        {
            Hashtable args = new Hashtable();
            args.Add(BudgeAnimator.eAnimationParameters.CROSSFADE, true);
            args.Add(BudgeAnimator.eAnimationParameters.CROSSFADE_DURATION, 0.3f);

            float currSpeed = 1f;

            var followUp = string.Empty;

            switch (animationKey)
            {
                case STRAFE_LEFT01_ANIMATION_KEY:
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        followUp = LEFT_IDLE01_ANIMATION_KEY;
                    }
                    break;
                case STRAFE_LEFT02_ANIMATION_KEY:
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        followUp = LEFT_IDLE02_ANIMATION_KEY;
                    }
                    break;
                case STRAFE_RIGHT01_ANIMATION_KEY:
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        followUp = RIGHT_IDLE01_ANIMATION_KEY;
                    }
                    break;
                case STRAFE_RIGHT02_ANIMATION_KEY:
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        followUp = RIGHT_IDLE02_ANIMATION_KEY;
                    }
                    break;
                case RIGHT_TO_LEFT_ROBOT:
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        // The side flag flips here, when the switch clip ends, so Animate calls
                        // made during the switch still see the old side.
                        m_IsRight = false;
                        followUp = LEFT_IDLE_ANIMATION_PLANE_KEY;
                    }
                    break;
                case LEFT_TO_RIGHT_ROBOT:
                    {
                        m_IsRight = true;
                        followUp = RIGHT_IDLE_ANIMATION_PLANE_KEY;
                    }
                    break;
                case PLANE_TO_ROBOT:
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);

                        // First phase returns the robot to the right side; second phase holds the
                        // enrage clip instead.
                        if (m_InSecondPhase == false)
                        {
                            m_IsRight = true;
                            followUp = RIGHT_IDLE_ANIMATION_PLANE_KEY;
                        }
                        else
                        {
                            followUp = SECOND_PHASE_ANIMATION_PLANE_KEY;
                        }

                        // The side flag is set before the callback runs, so the callback sees the
                        // updated state; clearing it keeps it to one call.
                        if (m_OnToRobotDone != null)
                        {
                            m_OnToRobotDone(animationKey);
                            m_OnToRobotDone = null;
                        }
                    }
                    break;
                case ROBOT_TO_PLANE:
                    {
                        if (m_PlaneBankDirection == 0)
                        {
                            args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                            followUp = PLANE_IDLE;
                        }
                        else if (m_PlaneBankDirection > 0)
                        {
                            // Banking follow-ups start without a crossfade and loop; PLANE_TO_LEFT
                            // and PLANE_TO_RIGHT then chain into the strafe clips below.
                            args[BudgeAnimator.eAnimationParameters.CROSSFADE] = false;
                            args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);
                            followUp = PLANE_TO_RIGHT;
                        }
                        else if (m_PlaneBankDirection < 0)
                        {
                            args[BudgeAnimator.eAnimationParameters.CROSSFADE] = false;
                            args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);
                            followUp = PLANE_TO_LEFT;
                        }

                        if (m_OnToPlaneDone != null)
                        {
                            m_OnToPlaneDone(animationKey);
                            m_OnToPlaneDone = null;
                        }
                    }
                    break;
                case RIGHT_TO_SECOND_PHASE_PLANE:
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        followUp = SECOND_PHASE_ANIMATION_PLANE_KEY;
                    }
                    break;
                case LEFT_TO_SECOND_PHASE_PLANE:
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        followUp = SECOND_PHASE_ANIMATION_PLANE_KEY;
                    }
                    break;
                case PLANE_TO_LEFT:
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        followUp = PLANE_STRAFE_LEFT;
                    }
                    break;
                case PLANE_TO_RIGHT:
                    {
                        args.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.ClampForever);
                        followUp = PLANE_STRAFE_RIGHT;
                    }
                    break;
                case TELL_ANIMATION_KEY:
                    {
                        // Tell has no follow-up; the helicopter tell object is hidden again and
                        // the stored callback fires once.
                        if (m_TellHelicopterAnimator != null)
                        {
                            m_TellHelicopterAnimator.gameObject.SetActive(false);
                        }

                        if (m_OnTellDone != null)
                        {
                            m_OnTellDone();
                            m_OnTellDone = null;
                        }
                    }
                    break;
                case RIGHT_TO_TELL_ANIMATION_KEY:
                case LEFT_TO_TELL_ANIMATION_KEY:
                case ENRAGE_TO_TELL_ANIMATION_KEY:
                    {
                        // Keeps the speed PlayTell set, so the Tell clip after the entry clip runs
                        // at the same rate and the pair fits the requested duration.
                        currSpeed = m_Animator.Speed;

                        followUp = TELL_ANIMATION_KEY;
                    }
                    break;
                default:
                    // Any other clip, such as idles, strafe loops and enrage, resets speed to 1
                    // and starts nothing.
                    m_Animator.Speed = 1f;
                    break;
            }

            if (!string.IsNullOrEmpty(followUp))
            {
                // Speed is applied before Play so the follow-up starts at currSpeed: 1 in most
                // cases, or the carried-over tell speed.
                m_Animator.Speed = currSpeed;
                m_Animator.Play(followUp, args);
            }
        }
    }
}
