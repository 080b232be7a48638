using System;
using System.Collections;
using System.Collections.Generic;
using TelraTia.BBDrift.Hints;
using TelraTia.BBDrift.Utilities.ScrollerUtilities;
using TelraTia.BudgeAnimations;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>
    /// Scroller fades and hints; the rules of the scroller, the BudgeAnimator and the TouchManager.
    /// </summary>
    public class UiScrollTests : GameTest
    {
        /// <summary>Screen centre: the GUI camera shows one world unit per pixel around (0, 0).</summary>
        private static readonly Vector2 SCREEN_CENTRE = new Vector2(540f, 960f);

        /// <summary>Records what a subject tells (touch phases as their TouchState).</summary>
        private class NotificationLog : IObserver
        {
            public readonly List<object> m_Args = new List<object>();

            public void OnNotify(ISubject aSubject, object aArgs)
            {
                ScrollTouchController touch = aArgs as ScrollTouchController;
                m_Args.Add(touch != null ? touch.TouchState : aArgs);
            }
        }

        #region Helpers

        private static void SetGUICamera()
        {
            Camera camera = new GameObject("GUICamera").AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 960f;
            camera.transform.position = new Vector3(0f, 0f, -10f);
            SetField(CameraManager.Instance, "m_GUICamera", camera);
            SetField(CameraManager.Instance, "m_MainCamera", camera);
        }

        private static void Touch(TouchPhase phase, Vector2 position, Vector2 delta = default(Vector2))
        {
            StandIn.SetTouches(new Touch { fingerId = 0, position = position, deltaPosition = delta, phase = phase });
            StandIn.Step();
            StandIn.SetTouches();
        }

        private static GameObject BoxAt(string name, Vector3 position, Vector3 size)
        {
            GameObject box = new GameObject(name);
            box.transform.position = position;
            box.AddComponent<BoxCollider>().size = size;
            return box;
        }

        private static AnimationClip Clip(float length)
        {
            AnimationClip clip = new AnimationClip();
            clip.SetCurve("", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(length, 1f)));
            return clip;
        }

        /// <summary>A horizontal scroller at the origin over items 100 apart; each item shows a visual that scales and fades.</summary>
        private ScrollItemController Scroller(int count, out List<Transform> visuals, out List<LineRenderer> lines)
        {
            ScrollItemController scroller = new GameObject("Scroller").AddComponent<ScrollItemController>();
            ScrollData data = new GameObject("ScrollData").AddComponent<ScrollData>();
            visuals = new List<Transform>();
            lines = new List<LineRenderer>();

            for (int i = 0; i < count; i++)
            {
                ScrollDataItem item = new GameObject("Item" + i).AddComponent<ScrollDataItem>();
                item.ItemId = "ITEM_" + i;
                item.transform.parent = data.transform;

                GameObject visual = new GameObject("Visual");
                visual.transform.parent = item.transform;
                ScrollItemTransform itemTransform = visual.AddComponent<ScrollItemTransform>();
                SetField(itemTransform, "m_FocusDistance", 200f);
                SetField(itemTransform, "m_UnfocusedScale", new Vector3(0.5f, 0.5f, 1f));

                LineRenderer line = visual.AddComponent<LineRenderer>();
                RendererFade fade = visual.AddComponent<RendererFade>();
                SetField(fade, "m_FocusDistance", 200f);
                SetField(fade, "m_EndColor", new Color(1f, 1f, 1f, 0f));
                SetField(fade, "m_LineRenderers", new[] { line });

                visuals.Add(visual.transform);
                lines.Add(line);
            }

            SetField(scroller, "m_ScrollData", data);
            scroller.FixedPadding = 100f;
            return scroller;
        }

        #endregion

        #region Scroller fades

        [Fact]
        public void ScrollerItemsScaleAndFadeByTheirDistanceFromFocusAsItMoves()
        {
            List<Transform> visuals;
            List<LineRenderer> lines;
            ScrollItemController scroller = Scroller(3, out visuals, out lines);
            NotificationLog log = new NotificationLog();
            scroller.RegisterObserver(log);
            StandIn.Step(2);

            // Item 0 in focus, item 1 halfway to the focus distance, item 2 at it.
            Assert.Equal(1f, visuals[0].localScale.x, 3);
            Assert.Equal(0.75f, visuals[1].localScale.x, 3);
            Assert.Equal(0.5f, visuals[2].localScale.x, 3);
            Assert.Equal(0.5f, lines[1].startColor.a, 3);
            Assert.Equal(-75f, visuals[2].localPosition.y, 3);

            scroller.ScrollTo(1000f, 2);
            StandIn.Step(3, 0.02f);
            Assert.True(scroller.IsScrolling);
            Assert.Equal(-60f, visuals[0].position.x, 3);
            Assert.Equal(0.85f, visuals[0].localScale.x, 3);
            Assert.Equal(0.9f, visuals[1].localScale.x, 3);

            Assert.True(StandIn.StepUntil(() => !scroller.IsScrolling, 60));
            StandIn.Step();
            Assert.Equal(2, scroller.CurrentDataItemIndex);
            Assert.Equal(1f, visuals[2].localScale.x, 3);
            Assert.Equal(1f, lines[2].startColor.a, 3);
            Assert.Equal(0.5f, visuals[0].localScale.x, 3);
            Assert.Equal(0f, lines[0].startColor.a, 3);
            Assert.Equal(new object[] { BaseItemController.eNotifyState.SCROLL_STARTED, BaseItemController.eNotifyState.ITEM_SNAPPED, BaseItemController.eNotifyState.SCROLL_FINISHED }, log.m_Args);
        }

        #endregion

        #region Hints

        [Fact]
        public void HandHintPlaysSwipeAndPoint()
        {
            GameObject hand = new GameObject("HandHint");
            hand.SetActive(false);
            HandHint hint = hand.AddComponent<HandHint>();
            GameObject animated = new GameObject("Hand");
            animated.transform.parent = hand.transform;
            HandHintAnimator handAnimator = animated.AddComponent<HandHintAnimator>();
            Animation animation = animated.GetComponent<Animation>();
            foreach (string clip in new[] { "IdleUp", "IdleDown", "Pointing", "SwipeUp", "SwipeDown" })
            {
                animation.AddClip(Clip(0.25f), clip);
            }
            SetField(hint, "m_HandAnimator", handAnimator);
            hand.SetActive(true);
            BudgeAnimator animator = animated.GetComponent<BudgeAnimator>();
            Assert.Equal("IdleUp", animator.CurrentAnimation);

            bool swiped = false;
            hint.PlaySwipe(Vector3.zero, new Vector3(100f, 0f, 0f), 0.5f, () => swiped = true);
            StandIn.Step(6);
            Assert.Equal("SwipeDown", animator.CurrentAnimation);

            StandIn.Step(24);
            Assert.Equal("IdleDown", animator.CurrentAnimation);
            Assert.InRange(hand.transform.position.x, 1f, 99f);

            Assert.True(StandIn.StepUntil(() => swiped, 120));
            Assert.Equal(new Vector3(100f, 0f, 0f), hand.transform.position);
            Assert.Equal("IdleUp", animator.CurrentAnimation);

            hint.PlaySinglePoint(new Vector3(0f, 50f, 0f));
            StandIn.Step(12);
            Assert.Equal("Pointing", animator.CurrentAnimation);
            StandIn.Step(30);
            Assert.Equal("IdleUp", animator.CurrentAnimation);
            Assert.Equal(new Vector3(0f, 50f, 0f), hand.transform.position);

            // A swipe started as the last one ends starts from its own origin.
            bool chained = false;
            hint.PlaySwipe(Vector3.zero, new Vector3(100f, 0f, 0f), 0.5f, () =>
            {
                chained = true;
                hint.PlaySwipe(new Vector3(0f, 200f, 0f), new Vector3(100f, 200f, 0f), 0.5f);
            });
            Assert.True(StandIn.StepUntil(() => chained, 120));
            Assert.Equal(new Vector3(0f, 200f, 0f), hand.transform.position);
            StandIn.Step(6);
            Assert.Equal("SwipeDown", animator.CurrentAnimation);
        }

        [Fact]
        public void PulseHintTurnsOnAndOff()
        {
            PulseHint pulse = new GameObject("Pulse").AddComponent<PulseHint>();

            pulse.TurnOn();
            List<float> scales = new List<float>();
            for (int i = 0; i < 12; i++)
            {
                StandIn.Step();
                scales.Add(pulse.transform.localScale.x);
            }
            Assert.Contains(scales, s => s > 1.01f);

            pulse.TurnOff();
            StandIn.Step(30);
            Assert.Equal(Vector3.one, pulse.transform.localScale);
        }

        [Fact]
        public void InactivityHintPulsesAfterIdleTimeAndStopsWhileTouched()
        {
            GameObject owner = new GameObject("Inactivity");
            owner.SetActive(false);
            PulseHint pulse = owner.AddComponent<PulseHint>();
            InactivityPulseHint inactivity = owner.AddComponent<InactivityPulseHint>();
            SetField(inactivity, "m_Hint", pulse);
            SetField(inactivity, "m_TimeBeforePulse", 2f);
            owner.SetActive(true);

            inactivity.StartHint();
            StandIn.Step(110);
            Assert.False(pulse.IsPlaying);
            StandIn.Step(20);
            Assert.True(pulse.IsPlaying);

            // A finger held down stops the idle timer: the pulse runs out and none follows.
            Touch(TouchPhase.Began, SCREEN_CENTRE);
            for (int i = 0; i < 360; i++)
            {
                Touch(TouchPhase.Stationary, SCREEN_CENTRE);
            }
            Assert.False(pulse.IsPlaying);

            // Released, the idle time counts again.
            Touch(TouchPhase.Ended, SCREEN_CENTRE);
            StandIn.Step(110);
            Assert.False(pulse.IsPlaying);
            StandIn.Step(20);
            Assert.True(pulse.IsPlaying);
        }

        #endregion

        #region Rules

        [Fact]
        public void DraggedScrollerGlidesAndSnapsToTheNearestItem()
        {
            SetGUICamera();
            List<Transform> visuals;
            List<LineRenderer> lines;
            ScrollItemController scroller = Scroller(3, out visuals, out lines);
            new GameObject("TouchManager").AddComponent<TouchManager>();
            ScrollTouchController touchArea = BoxAt("TouchArea", Vector3.zero, new Vector3(600f, 200f, 1f)).AddComponent<ScrollTouchController>();
            SetField(touchArea, "m_ScrollItemController", scroller);
            NotificationLog log = new NotificationLog();
            scroller.RegisterObserver(log);
            StandIn.Step();

            Touch(TouchPhase.Began, SCREEN_CENTRE);
            for (int i = 1; i <= 3; i++)
            {
                Touch(TouchPhase.Moved, SCREEN_CENTRE - new Vector2(60f * i, 0f), new Vector2(-60f, 0f));
            }
            Assert.Equal(-180f, visuals[0].position.x, 3);
            Touch(TouchPhase.Ended, SCREEN_CENTRE - new Vector2(180f, 0f));
            Assert.True(scroller.IsScrolling);

            Assert.True(StandIn.StepUntil(() => !scroller.IsScrolling, 120));
            Assert.Equal(2, scroller.CurrentDataItemIndex);
            Assert.Equal(0f, scroller.ItemContainers[2].transform.position.x, 3);
            Assert.Equal(new object[]
            {
                ScrollTouchController.TouchStates.TouchStart,
                BaseItemController.eNotifyState.SCROLL_STARTED,
                ScrollTouchController.TouchStates.TouchMove,
                ScrollTouchController.TouchStates.TouchMove,
                ScrollTouchController.TouchStates.TouchMove,
                ScrollTouchController.TouchStates.TouchEnd,
                BaseItemController.eNotifyState.ITEM_SNAPPED
            }, log.m_Args);
        }

        [Fact]
        public void BudgeAnimatorNotifiesClipEndsThenPlaysTheQueueThenTheIdle()
        {
            GameObject animated = new GameObject("Animated");
            BudgeAnimator animator = animated.AddComponent<BudgeAnimator>();
            Animation animation = animated.GetComponent<Animation>();
            animation.AddClip(Clip(0.5f), "A");
            animation.AddClip(Clip(0.5f), "B");
            animation.AddClip(Clip(1f), "Idle");
            animator.SetIdleAnimations(new[] { "Idle" });

            List<string> ended = new List<string>();
            NotificationLog log = new NotificationLog();
            animator.RegisterObserver(log);

            animator.Play("A", new Hashtable
            {
                { BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Once },
                { BudgeAnimator.eAnimationParameters.CLIP_ENDED_CALLBACK, new Action<string>(ended.Add) }
            });
            animator.Play("B", new Hashtable { { BudgeAnimator.eAnimationParameters.QUEUE, true } });

            StandIn.Step(20);
            Assert.Equal("A", animator.CurrentAnimation);
            Assert.Empty(log.m_Args);

            StandIn.Step(15);
            Assert.Equal(new[] { "A" }, ended);
            Assert.Equal("B", animator.CurrentAnimation);
            sNotification notification = (sNotification)log.m_Args[0];
            Assert.Equal(BudgeAnimator.ON_ANIMATION_ENDED, notification.Key);
            Assert.Same(animator, notification.args[0]);
            Assert.Equal("A", notification.args[1]);

            // B stops at its end and the idle loops, telling the end of each loop.
            StandIn.Step(35);
            Assert.Equal("Idle", animator.CurrentAnimation);
            Assert.True(animator.IsPlaying("Idle"));
            StandIn.Step(65);
            Assert.Equal(new[] { "A", "B", "Idle" }, log.m_Args.ConvertAll(n => (string)((sNotification)n).args[1]));
            Assert.Equal(new[] { "A" }, ended);
        }

        [Fact]
        public void TouchManagerDeliversToTheNearestTouchedObjectOnlyAndNothingWhenOff()
        {
            SetGUICamera();
            UIButton front = BoxAt("Front", Vector3.zero, new Vector3(100f, 100f, 1f)).AddComponent<UIButton>();
            UIButton behind = BoxAt("Behind", new Vector3(0f, 0f, 10f), new Vector3(100f, 100f, 1f)).AddComponent<UIButton>();
            UIButton aside = BoxAt("Aside", new Vector3(300f, 0f, 0f), new Vector3(100f, 100f, 1f)).AddComponent<UIButton>();
            List<string> fired = new List<string>();
            front.ButtonFiredResponse += () => fired.Add("front");
            behind.ButtonFiredResponse += () => fired.Add("behind");
            aside.ButtonFiredResponse += () => fired.Add("aside");
            int began = 0, ended = 0;
            TouchManager.Instance.OnTouchBegan += evt => began++;
            TouchManager.Instance.OnTouchEnded += evt => ended++;

            Touch(TouchPhase.Began, SCREEN_CENTRE + new Vector2(20f, 20f));
            Touch(TouchPhase.Ended, SCREEN_CENTRE + new Vector2(20f, 20f));
            Assert.Equal(new[] { "front" }, fired);
            Assert.Equal(1, began);
            Assert.Equal(1, ended);

            TouchManager.Instance.IsHandlingTouches = false;
            Touch(TouchPhase.Began, SCREEN_CENTRE + new Vector2(300f, 0f));
            Touch(TouchPhase.Ended, SCREEN_CENTRE + new Vector2(300f, 0f));
            Assert.Equal(new[] { "front" }, fired);
            Assert.Equal(1, began);
            Assert.Equal(1, ended);
        }

        #endregion
    }
}
