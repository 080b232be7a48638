using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.VFX;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>
    /// Procedural lightning, the glitch and steered particles; then the freeze-frame capture.
    /// </summary>
    public class VfxTests : GameTest
    {
        #region Helpers

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        /// <summary>An arc with one bolt: a vertex every unit, jittered by half a unit and bowed by 2 units at its middle.</summary>
        private static Electricity Arc(out LineRenderer line)
        {
            var arcObject = new GameObject("Arc");
            arcObject.SetActive(false);
            line = Child<LineRenderer>(arcObject, "Bolt");
            var bolt = line.gameObject.AddComponent<ElectricityBolt>();
            SetField(bolt, "m_PointDistance", 1f);
            SetField(bolt, "m_ArcRange", new MinMaxFloat(4f, 4f));
            SetField(bolt, "m_WidthRange", new MinMaxFloat(0.5f, 0.5f));
            var arc = arcObject.AddComponent<Electricity>();
            SetField(arc, "m_Bolts", new[] { bolt });
            SetField(arc, "m_Origin", new GameObject("Origin").transform);
            SetField(arc, "m_Destination", new GameObject("Destination").transform);
            SetField(arc, "m_RefreshRate", new MinMaxFloat(0.1f, 0.1f));
            arcObject.SetActive(true);
            return arc;
        }

        private static List<Vector3> Points(LineRenderer line)
        {
            var points = new List<Vector3>();
            for (int i = 0; i < line.positionCount; i++)
            {
                points.Add(line.GetPosition(i));
            }
            return points;
        }

        #endregion

        #region Visual effects

        [Fact]
        public void LightningBuildsJitteredBowedBoltPointsBetweenItsEnds()
        {
            LineRenderer line;
            Electricity arc = Arc(out line);
            Assert.False(line.enabled);

            arc.SetEnabled(true);
            arc.SetPositions(new Vector3(0f, 0f, 0f), new Vector3(10f, 0f, 0f));

            Assert.True(line.enabled);
            Assert.Equal(10, line.positionCount);
            Assert.Equal(Vector3.zero, line.GetPosition(0));
            Assert.Equal(new Vector3(10f, 0f, 0f), line.GetPosition(9));
            for (int i = 1; i < 9; i++)
            {
                // Bowed (to the right of the bolt's way) by 4 x 2t(1 - t), jittered by half a unit each way.
                float t = i / 9f;
                float bow = -4f * 2f * t * (1f - t);
                Vector3 point = line.GetPosition(i);
                Assert.InRange(point.x, i - 0.5f, i + 0.5f);
                Assert.InRange(point.y, bow - 0.5f, bow + 0.5f);
            }
            Assert.Equal(0.5f, line.widthMultiplier);
        }

        [Fact]
        public void GlitchFollowsTheIntensityItIsGivenAlongItsCurveThenStops()
        {
            var glitchObject = new GameObject("Glitch");
            glitchObject.SetActive(false);
            var glitch = glitchObject.AddComponent<GlitchController>();
            var material = new Material(Shader.Find("Custom/Glitch"));
            SetField(glitch, "m_Material", material);
            SetField(glitch, "m_IntensityCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)));
            glitchObject.SetActive(true);

            glitch.StartGlitch(0.8f, 1f);
            Assert.True(material.IsKeywordEnabled("ENABLE_GLITCH"));
            StandIn.Step(1, 0.02f);
            Assert.Equal(0.8f, material.GetFloat("_GlitchIntensity"), 1);
            StandIn.Step(24, 0.02f);
            Assert.Equal(0.4f, material.GetFloat("_GlitchIntensity"), 2);

            StandIn.Step(30, 0.02f);
            Assert.False(material.IsKeywordEnabled("ENABLE_GLITCH"));
        }

        [Fact]
        public void SteeredParticlesMoveToTheirTargetAndTellWhenTheyReachItAndAreAbsorbed()
        {
            var sparksObject = new GameObject("Sparks");
            sparksObject.SetActive(false);
            var particles = sparksObject.AddComponent<ParticleSystem>();
            SetField(particles, "m_PlayOnAwake", false);
            SetField(particles, "m_StartSpeed", new ParticleSystem.MinMaxCurve(0f));
            SetField(particles, "m_StartLifetime", new ParticleSystem.MinMaxCurve(1f));
            SetField(particles, "m_MaxParticles", 10);
            var steered = sparksObject.AddComponent<SteeredParticles>();
            SetField(steered, "m_ParticleSystem", particles);
            sparksObject.SetActive(true);

            var target = new Vector3(10f, 5f, 0f);
            bool reached = false;
            bool absorbed = false;
            particles.Emit(5);
            steered.Initialize(target, true, (sender, args) => reached = true, (sender, args) => absorbed = (int)args[0] == 7, 7);
            Assert.True(steered.IsPlayingEffect);

            StandIn.Step(10, 0.02f);
            var current = new ParticleSystem.Particle[10];
            int count = particles.GetParticles(current);
            Assert.Equal(5, count);
            float distance = Vector3.Distance(current[0].position, target);
            Assert.InRange(distance, 0.1f, target.magnitude - 1f);
            Assert.False(reached);

            StandIn.Step(30, 0.02f);
            particles.GetParticles(current);
            Assert.True(Vector3.Distance(current[0].position, target) < distance / 2f);
            Assert.True(reached);

            StandIn.Step(15, 0.02f);
            Assert.True(absorbed);
            Assert.False(steered.IsPlayingEffect);
            Assert.False(sparksObject.activeSelf);
        }

        #endregion

        #region Rules

        [Fact]
        public void FreezeFrameIsCapturedAtHalfSizeOnTheQuadWhileTheCameraRestsUntilReleased()
        {
            var guiCamera = new GameObject("GUICamera").AddComponent<Camera>();
            guiCamera.orthographic = true;
            guiCamera.orthographicSize = 960f;
            SetField(CameraManager.Instance, "m_GUICamera", guiCamera);

            var cameraObject = new GameObject("MainCamera");
            cameraObject.SetActive(false);
            var camera = cameraObject.AddComponent<Camera>();
            var quad = Child<MeshRenderer>(cameraObject, "CaptureQuad");
            quad.sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            var effect = cameraObject.AddComponent<PostProcessEffect>();
            SetField(effect, "m_Material", new Material(Shader.Find("Custom/Capture")));
            SetField(effect, "m_Camera", camera);
            SetField(effect, "m_CaptureQuad", quad);
            effect.m_PostProcessEnabled = true;
            cameraObject.SetActive(true);
            StandIn.Step();
            Assert.Same(guiCamera.transform, quad.transform.parent);
            Assert.False(quad.enabled);

            // Every device counts as low tier here: the capture is half the screen's size, without the effect's blit.
            effect.TakeCapture();
            Assert.Equal(Screen.width / 2, quad.sharedMaterial.mainTexture.width);
            Assert.True(quad.enabled);
            Assert.False(camera.enabled);
            Assert.Null(camera.targetTexture);

            effect.ReleaseCapture();
            Assert.False(quad.enabled);
            Assert.True(camera.enabled);
        }

        #endregion
    }
}
