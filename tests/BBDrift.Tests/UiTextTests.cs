using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Timeline;
using TelraTia.BBDrift.Utilities.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Layout and bounded text, timeline effects, idle animations, ramps by difficulty; buttons.</summary>
    public class UiTextTests : GameTest
    {
        private static T AddChild<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        private static MeshRenderer AddSprite(GameObject parent, string name)
        {
            MeshRenderer renderer = AddChild<MeshRenderer>(parent, name);
            renderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            return renderer;
        }

        [Fact]
        public void JustifiedLayoutSpacesItsElementsAndBoundedTextFitsItsBox()
        {
            // A popup's text column: three lines spread evenly over a 9-unit area.
            var column = new GameObject("Column");
            column.SetActive(false);
            BoxCollider2D area = column.AddComponent<BoxCollider2D>();
            area.size = new Vector2(4f, 9f);
            var lines = new BoxCollider2D[] { AddChild<BoxCollider2D>(column, "A"), AddChild<BoxCollider2D>(column, "B"), AddChild<BoxCollider2D>(column, "C") };
            VerticalJustifiedLayout layout = column.AddComponent<VerticalJustifiedLayout>();
            SetField(layout, "m_ElementsToPlace", lines);
            SetField(layout, "m_AvailableSpace", area);

            // The title in it: at 10 points each character is 0.55 units wide; the box is 2.2 units.
            TextMeshPro titleText = AddChild<TextMeshPro>(column, "Title");
            titleText.fontSize = 10f;
            TextMeshProBoundedText title = titleText.gameObject.AddComponent<TextMeshProBoundedText>();
            SetField(title, "m_TextMeshPro", titleText);
            SetField(title, "m_MaxWidth", 2.2f);
            column.SetActive(true);

            title.UpdateText("BOSS");
            StandIn.Step();
            Assert.Equal(new[] { 3f, 0f, -3f }, new[] { lines[0].transform.localPosition.y, lines[1].transform.localPosition.y, lines[2].transform.localPosition.y });
            Assert.Equal(1f, titleText.transform.localScale.x, 4);

            lines[1].gameObject.SetActive(false);
            title.UpdateText("MEGATRON");
            StandIn.Step();
            Assert.Equal(2.25f, lines[0].transform.localPosition.y, 4);
            Assert.Equal(-2.25f, lines[2].transform.localPosition.y, 4);
            Assert.Equal("MEGATRON", title.CurrentText);
            Assert.Equal(0.5f, titleText.transform.localScale.x, 4);
            Assert.Equal(0.5f, titleText.transform.localScale.y, 4);
        }

        [Fact]
        public void TimelineEffectsFollowTheDirectorsTimeAndIdleAnimationsMove()
        {
            // A reward banner: a 2 s timeline fades its title (and the title's glow) out, lerps its subtitle's colour
            // and counts its reward up.
            var banner = new GameObject("Banner");
            TextMeshPro title = AddChild<TextMeshPro>(banner, "Title");
            title.text = "CRATE";
            MeshRenderer glowQuad = AddSprite(banner, "Glow");
            TextOutline glow = glowQuad.gameObject.AddComponent<TextOutline>();
            SetField(glow, "m_Text", title);
            SetField(glow, "m_OutlineRenderer", glowQuad);
            TextMesh subtitle = AddChild<TextMesh>(banner, "Subtitle");

            TimelineFade fade = banner.AddComponent<TimelineFade>();
            SetField(fade, "m_AlriLixs", new List<AlriLix>());
            SetField(fade, "m_additionnalRenderers", new List<Renderer>());
            SetField(fade, "m_TextMeshes", new List<TextMesh>());
            SetField(fade, "m_TextMeshesPro", new List<TextMeshPro> { title });
            SetField(fade, "m_TextGlows", new List<TextOutline> { glow });
            TimelineColorLerp colorLerp = banner.AddComponent<TimelineColorLerp>();
            SetField(colorLerp, "m_AlriLixs", new List<AlriLix>());
            SetField(colorLerp, "m_additionnalRenderers", new List<Renderer>());
            SetField(colorLerp, "m_TextMeshes", new List<TextMesh> { subtitle });
            SetField(colorLerp, "m_TextMeshesPro", new List<TextMeshPro>());
            SetField(colorLerp, "m_TextGlows", new List<TextOutline>());
            colorLerp.StartColor = Color.black;
            colorLerp.EndColor = Color.white;
            var counterObject = new GameObject("Reward");
            counterObject.SetActive(false);
            counterObject.transform.SetParent(banner.transform);
            TextMeshPro reward = AddChild<TextMeshPro>(counterObject, "Amount");
            TimelineTextCounterUp counter = counterObject.AddComponent<TimelineTextCounterUp>();
            SetField(counter, "m_AlriLixs", new List<AlriLix>());
            SetField(counter, "m_additionnalRenderers", new List<Renderer>());
            SetField(counter, "m_TextMeshes", new List<TextMesh>());
            SetField(counter, "m_TextMeshesPro", new List<TextMeshPro> { reward });
            SetField(counter, "m_TextGlows", new List<TextOutline>());
            SetField(counter, "m_DebugTargetValue", 1500);
            counterObject.SetActive(true);

            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.durationMode = TimelineAsset.DurationMode.FixedLength;
            timeline.fixedDuration = 2.0;
            PlayableDirector director = banner.AddComponent<PlayableDirector>();
            director.playableAsset = timeline;
            director.Play();

            // Idle animations beside it: a hovering badge and a pulsing light.
            var badge = new GameObject("Badge");
            Hover hover = badge.AddComponent<Hover>();
            hover.IsHovering = true;
            Vector3 badgeStart = badge.transform.localPosition;
            MeshRenderer light = AddSprite(new GameObject("Light"), "Bulb");
            PulseAlpha pulse = light.transform.parent.gameObject.AddComponent<PulseAlpha>();
            pulse.IsEnabled = true;
            StandIn.Step(2);
            float lightAlpha = light.material.color.a;

            StandIn.Step(58);
            Assert.Equal("0", reward.text);
            // The timeline's animation track writes its curves (a straight 1 → 0 fade, 0 → 1 lerps) at the director's time.
            float progress = (float)(director.time / director.duration);
            fade.Alpha = 1f - progress;
            colorLerp.Ratio = progress;
            SetField(counter, "m_Ratio", progress);
            StandIn.Step();

            Assert.InRange(progress, 0.45f, 0.55f);
            Assert.Equal(1f - progress, title.color.a, 4);
            Assert.Equal(1f - progress, glowQuad.sharedMaterial.color.a, 4);
            Assert.Equal(progress, subtitle.color.r, 4);
            Assert.Equal(1f, subtitle.color.a, 4);
            Assert.Equal(Mathf.CeilToInt(1500 * progress).ToString(), reward.text);

            Vector3 badgeOffset = badge.transform.localPosition - badgeStart;
            Assert.NotEqual(Vector3.zero, badgeOffset);
            Assert.InRange(Mathf.Abs(badgeOffset.x), 0f, 0.05f);
            Assert.InRange(Mathf.Abs(badgeOffset.y), 0f, 0.05f);
            Assert.NotEqual(lightAlpha, light.material.color.a);
        }

        [Fact]
        public void ProgressionColorRampPicksTheProfileOfTheDifficulty()
        {
            var rampData = ScriptableObject.CreateInstance<MultiColorRampData>();
            JsonUtility.FromJsonOverwrite("{\"m_Ramps\":[" +
                "{\"Name\":\"Turret_Green\",\"Colors\":[{\"r\":0,\"g\":1,\"b\":0,\"a\":1}]}," +
                "{\"Name\":\"Turret_Red\",\"Colors\":[{\"r\":1,\"g\":0,\"b\":0,\"a\":1}]}]}", rampData);
            var profiles = ScriptableObject.CreateInstance<ProgressionColorRampProfiles>();
            JsonUtility.FromJsonOverwrite("{\"m_DifficultyProfiles\":[" +
                "{\"Difficulty\":4,\"ColorRampProfile\":\"Turret_Red\"}," +
                "{\"Difficulty\":0,\"ColorRampProfile\":\"Turret_Green\"}]}", profiles);
            StandIn.RegisterResource("DynamicConfigs/ProgressionColorRampProflie", profiles);

            var turret = new GameObject("Turret");
            MeshRenderer body = AddSprite(turret, "Body");
            MultiColorRampInitilizer initializer = turret.AddComponent<MultiColorRampInitilizer>();
            SetField(initializer, "m_RampData", rampData);
            ProgressionColorRamp progression = turret.AddComponent<ProgressionColorRamp>();
            SetField(progression, "m_MultiColorRampInitializer", initializer);

            progression.UpdateProgressionVisuals(2);
            Assert.Equal(Color.green, body.sharedMaterial.GetColor("_RampColor0"));
            Assert.False(body.sharedMaterial.IsKeywordEnabled("DISABLE_COLOUR_RAMP"));

            progression.UpdateProgressionVisuals(6);
            Assert.Equal(Color.red, body.sharedMaterial.GetColor("_RampColor0"));

            progression.ResetProgressionRamp();
            Assert.True(body.sharedMaterial.IsKeywordEnabled("DISABLE_COLOUR_RAMP"));
        }

        [Fact]
        public void ButtonFiresOnReleaseUnlessDisabledCancelledOrInactive()
        {
            UIButton button = new GameObject("Play").AddComponent<UIButton>();
            BoxCollider buttonCollider = button.gameObject.AddComponent<BoxCollider>();
            int fired = 0;
            int released = 0;
            button.ButtonFiredResponse += () => fired++;
            button.ButtonUpResponse += () => released++;
            ITouchable touchable = button;
            var touch = new TouchEvent();

            Assert.True(touchable.OnTouchBegan(touch));
            touchable.OnTouchEnded(touch);
            Assert.Equal(1, fired);

            button.SetEnabled(false);
            Assert.False(touchable.OnTouchBegan(touch));
            touchable.OnTouchEnded(touch);

            button.SetEnabled(true);
            touchable.OnTouchBegan(touch);
            button.SetEnabled(false);
            touchable.OnTouchEnded(touch);

            button.SetEnabled(true);
            touchable.OnTouchBegan(touch);
            button.CancelButton();
            touchable.OnTouchEnded(touch);

            button.SetActive(false);
            Assert.False(touchable.OnTouchBegan(touch));
            Assert.False(buttonCollider.enabled);

            Assert.Equal(1, fired);
            Assert.Equal(3, released);
        }
    }
}
