// The game scene as it holds a run (the scene and its assets are not in this repository): the player's scene and the
// run's services (RunScene), the character's projectiles and effects in the resources bundle, and the scene's content,
// each part in a file of its own: the road (GameContent.Road.cs), the game modes with their segments and entities
// (GameContent.Modes.cs), the enemies and the bosses with their modes and segments (GameContent.Enemies.cs), and the
// toasts' panel. The start loads it, and the tests take it from here.
using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.WorldWideEvents;
using UnityEngine;

namespace BBDrift.Scenes
{
    public static partial class GameContent
    {
        /// <summary>The game scene's run, inactive until its root wakes (GameScene's boot then loads and starts it).</summary>
        public static RunScene Build()
        {
            var prefabs = new List<string> { PlayerScene.BULLET, PlayerScene.MISSILE, PlayerScene.LASER, PlayerScene.EXPLOSION };
            prefabs.AddRange(ModePrefabs());
            prefabs.AddRange(EnemyPrefabs());
            return RunScene.Boot(run =>
            {
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "Bullet", PlayerScene.ProjectilePrefab<ProjectileComponent>(run.PrefabRoot, PlayerScene.BULLET));
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "Missile", PlayerScene.ProjectilePrefab<MissileComponent>(run.PrefabRoot, PlayerScene.MISSILE));
                // The laser boost's beam hits four times a second (each hit a quarter of the character's laser damage a
                // second); it starts ahead of the gun, clear of the car.
                GameObject laser = EnemyBuilders.LaserPrefab<LaserComponent>(run.PrefabRoot, PlayerScene.LASER);
                PlayerScene.SetField(laser.GetComponent<LaserComponent>(), "m_HitsPerSecond", 4);
                foreach (string beam in new[] { "m_BeamVisual", "m_SecondaryBeamVisual" })
                {
                    laser.transform.Find(beam + "/m_StartAnchor").localPosition = new Vector3(0f, 1.5f, 0f);
                }
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "Laser", laser);
                GameObject explosion = RunScene.ParticlePrefab(run.PrefabRoot, "Explosion");
                ParticleSystem.MainModule burst = explosion.GetComponent<ParticleSystem>().main;
                burst.loop = false;
                burst.duration = 0.5f;
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "Explosion", explosion);
                var effect = run.MainCamera.gameObject.AddComponent<PostProcessEffect>();
                PlayerScene.SetField(effect, "m_Camera", run.MainCamera);
                Prefabs.Fill(effect);
                // The characters' data: the car blows up once when it dies.
                foreach (TelraTia.BBDrift.Character.CharacterData character in run.Car.GetComponentInChildren<PlayerResourcesManager>(true).CharacterResource)
                {
                    character.m_ExplosionPositionsTimes = new[] { new Vector4(0f, 0f, 0f, 0.1f) };
                }
                Road(run);
                ModeObjects(run);
                Enemies(run);
                Toasts(run);
            }, prefabs.ToArray(), context =>
            {
                Modes(context);
                BossModes(context);
            }, WithEdges(Segments().Concat(EnemySegments())), WithEdges(BossSegments()));
        }

        /// <summary>
        /// The toasts of a mission completed and of the event's tier filled, their icons from the scene's icon capture,
        /// from which the pause menu's event panel draws the event's icon too.
        /// </summary>
        private static void Toasts(PlayerScene scene)
        {
            NotificationPanel toasts = PlayerScene.Add<NotificationPanel>(scene.Root, "NotificationPanel");
            EventIcon eventIcon = PlayerScene.Add<EventIcon>(toasts.gameObject, "EventIcon");
            MeshRenderer quad = PlayerScene.Add<MeshRenderer>(eventIcon.gameObject, "Quad");
            quad.sharedMaterial = new Material(Shader.Find("EventIcon"));
            PlayerScene.SetField(eventIcon, "m_Quad", quad);
            PlayerScene.SetField(eventIcon, "m_IconCapture", scene.IconCapture);
            PlayerScene.SetField(toasts, "m_EventIcon", eventIcon);
            PlayerScene.SetField(toasts, "m_IconRender", scene.IconCapture);
            PlayerScene.SetField(toasts, "m_PanelWidth", 300f);
            PlayerScene.SetField(scene.Root.GetComponentInChildren<GameScene>(true), "m_NotificationPanel", Prefabs.Fill(toasts));
            PlayerScene.SetField(scene.Root.GetComponentInChildren<PauseMenu>(true).GetComponentInChildren<EventIcon>(true), "m_IconCapture", scene.IconCapture);
        }
    }
}
