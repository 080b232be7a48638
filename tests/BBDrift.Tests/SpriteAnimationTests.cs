using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Sprites from atlases and their frame animations (the AlriLix kit).</summary>
    public class SpriteAnimationTests : GameTest
    {
        private const string MATERIAL_PATH = "Atlases/Hero_Material";
        private static readonly string[] SPRITES = { "hero_0", "hero_1", "hero_2" };

        private BudgeAnimatedSprite m_Sprite;
        private readonly List<int> m_Completed = new List<int>();

        public SpriteAnimationTests()
        {
            StandIn.RegisterResource(MATERIAL_PATH, new Material(Shader.Find("AlriLix/Default")));

            var atlas = new GameObject("HeroAtlas").AddComponent<AlriLixAtlasData>();
            var resolution = new AtlasDataResolution(1f);
            for (int i = 0; i < SPRITES.Length; i++)
            {
                atlas.Sprites.Add(SPRITES[i]);
                resolution.SpriteDataList.Add(SPRITES[i], new SpriteData
                {
                    name = SPRITES[i],
                    vertices = new[] { new Vector3(0, 0), new Vector3(1, 1), new Vector3(1, 0), new Vector3(0, 1) },
                    uvs = new[] { new Vector2(i / 3f, 0), new Vector2((i + 1) / 3f, 1), new Vector2((i + 1) / 3f, 0), new Vector2(i / 3f, 1) },
                    material = MATERIAL_PATH
                });
            }
            atlas.Resolutions.Add(resolution);

            var data = new GameObject("HeroAnimations").AddComponent<AlriLixAnimationData>();
            foreach (AlriLixAnimationClip.eWrapMode mode in System.Enum.GetValues(typeof(AlriLixAnimationClip.eWrapMode)))
            {
                var clip = new AlriLixAnimationClip { ClipName = mode.ToString(), FPS = 10f, WrapMode = mode };
                for (int i = 0; i < SPRITES.Length; i++) clip.ClipFrames.Add(new AlriLixAnimationFrame(atlas, i));
                data.AnimationClips.Add(clip);
            }

            m_Sprite = new GameObject("Hero").AddComponent<BudgeAnimatedSprite>();
            m_Sprite.AnimationData = data;
            m_Sprite.m_AnimationCompleteDelegate = (sprite, clipId) => m_Completed.Add(clipId);
        }

        /// <summary>Plays a clip and returns the sprite shown after each of the frames (0.07 s each, 0.7 animation frames).</summary>
        private List<string> PlayFrames(AlriLixAnimationClip.eWrapMode mode, int frames)
        {
            m_Sprite.Play(mode.ToString());
            var shown = new List<string> { m_Sprite.CurrentSprite };
            for (int i = 0; i < frames; i++)
            {
                StandIn.Step(1, 0.07f);
                shown.Add(m_Sprite.CurrentSprite);
            }
            return shown;
        }

        [Fact]
        public void LoopingClipAdvancesWithTheFramesAndWrapsToTheStart()
        {
            List<string> shown = PlayFrames(AlriLixAnimationClip.eWrapMode.LOOP, 6);

            Assert.Equal(new[] { "hero_0", "hero_0", "hero_1", "hero_2", "hero_2", "hero_0", "hero_1" }, shown);
            Assert.True(m_Sprite.IsPlaying);
            // The quad mesh and the atlas material follow the sprite.
            Mesh mesh = m_Sprite.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(1f / 3f, mesh.uv[0].x, 3);
            Assert.Same(Resources.Load<Material>(MATERIAL_PATH), m_Sprite.GetComponent<MeshRenderer>().sharedMaterial);
        }

        [Fact]
        public void PingPongClipTurnsBackAtTheLastFrame()
        {
            List<string> shown = PlayFrames(AlriLixAnimationClip.eWrapMode.PING_PONG, 8);

            Assert.Equal(new[] { "hero_0", "hero_0", "hero_1", "hero_2", "hero_2", "hero_1", "hero_0", "hero_0", "hero_1" }, shown);
            Assert.Empty(m_Completed);
        }

        [Fact]
        public void OnceClipStopsOnItsLastFrameAndReportsCompletion()
        {
            List<string> shown = PlayFrames(AlriLixAnimationClip.eWrapMode.ONCE, 7);

            Assert.Equal("hero_2", shown.Last());
            Assert.False(m_Sprite.IsPlaying);
            Assert.Equal(new[] { (int)AlriLixAnimationClip.eWrapMode.ONCE }, m_Completed);
        }

        [Fact]
        public void SingleFrameClipCompletesAtOnce()
        {
            List<string> shown = PlayFrames(AlriLixAnimationClip.eWrapMode.SINGLE, 3);

            Assert.All(shown, s => Assert.Equal("hero_0", s));
            Assert.Equal(new[] { (int)AlriLixAnimationClip.eWrapMode.SINGLE }, m_Completed);
        }
    }
}
