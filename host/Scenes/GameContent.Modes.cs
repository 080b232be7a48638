// The game scene's game modes, and the segments they lay with their entities (see GameContent.cs; the entities'
// prefabs are in GameContent.Entities.cs).
using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using UnityEngine;

namespace BBDrift.Scenes
{
    public static partial class GameContent
    {
        #region Road layout

        /// <summary>The four lanes' centres, from left to right. The segments keep the right lane free of what hurts.</summary>
        public static readonly float[] LANES = { -3.75f, -1.25f, 1.25f, 3.75f };

        /// <summary>Where the rows of a two-unit segment lie.</summary>
        private static readonly float[] ROWS = { 8f, 20f, 32f, 44f };

        private const string SEGMENTS = "Segments/";

        #endregion

        /// <summary>The game modes under the game-mode context, but the bosses'.</summary>
        public static void Modes(GameObject context)
        {
            RunScene.State<GameModeStartingState>(context, eGameModeStateId.STARTING_STATE);
            RunScene.State<GameModeDodgingState>(context, eGameModeStateId.DODGING_STATE);
            RunScene.State<GameModeChaseState>(context, eGameModeStateId.CHASE_STATE);
            PlayerScene.SetField(RunScene.State<GameModeRobotState>(context, eGameModeStateId.ROBOT_STATE), "m_BonusSegments",
                new List<Segment> { Resources.Load<Segment>(SEGMENTS + "Robot_Bonus") });
            // The onboarding's steps (FTUX.json's), each with its special segment.
            PlayerScene.SetField(RunScene.State<GameModeFTUXState>(context, eGameModeStateId.FTUX_STATE), "m_OnboardingSegments", new List<GameModeFTUXState.sOnboardingSegments>
            {
                Onboarding(TelraTia.BBDrift.FTUX.eFTUXOnboardingStateId.MORTAR, eBiomeId.DIRT),
                Onboarding(TelraTia.BBDrift.FTUX.eFTUXOnboardingStateId.ROBOT_NAVIGATE, eBiomeId.BASE),
            });
        }

        private static GameModeFTUXState.sOnboardingSegments Onboarding(TelraTia.BBDrift.FTUX.eFTUXOnboardingStateId step, eBiomeId biome)
        {
            return new GameModeFTUXState.sOnboardingSegments
            {
                State = step.Value,
                Biome = biome,
                m_SpecialSegments = new List<Segment> { Resources.Load<Segment>(SEGMENTS + "FTUX_" + step.Value) },
            };
        }

        /// <summary>
        /// The segments of the loading list (but the enemies' and the bosses'), registered with the entity prefabs they
        /// hold: each mode's in each of its biomes, and the biome transitions, where the car and the robot change.
        /// </summary>
        public static IEnumerable<string> Segments()
        {
            EntityPrefabs();
            var segments = new List<Segment>();
            foreach (eBiomeId biome in new[] { eBiomeId.CITY, eBiomeId.DIRT })
            {
                int shift = biome == eBiomeId.CITY ? 0 : 1;
                segments.Add(RunScene.Segment("Start_" + biome + "_Walls", eGameModeStateId.STARTING_STATE, biome, 2, WallRows(shift)));
                segments.Add(RunScene.Segment("Start_" + biome + "_Turrets", eGameModeStateId.STARTING_STATE, biome, 2, Safe(
                    Entity(AIMING_TURRET, LANES[0], 25f, "Turret"), Entity(TURRET, LANES[1], 35f, "Turret"), Entity(ROTATING_TURRET, LANES[1], 45f, "Turret"))));
                segments.Add(RunScene.Segment("Dodge_" + biome + "_Walls", eGameModeStateId.DODGING_STATE, biome, 2, WallRows(shift + 2)));
                segments.Add(RunScene.Segment("Dodge_" + biome + "_Barrels", eGameModeStateId.DODGING_STATE, biome, 2, Safe(
                    Entity(BARREL, LANES[1], 10f, "Barrel"), Entity(STEEL_WALL, LANES[0], 12f, "BreakableWall"), Entity(STEEL_WALL, LANES[2], 12f, "BreakableWall"),
                    Entity(WALL, LANES[1], 36f, "BreakableWall"), Entity(CRYSTAL, LANES[3], 46f))));
                segments.Add(RunScene.Segment("Dodge_" + biome + "_Expandable", eGameModeStateId.DODGING_STATE, biome, 2, Safe(
                    Entity(LONG_WALL, -5f, 12f, "BreakableWall", ("EXPANDABLE_WIDTH_KEY", 2)), Entity(WARNED_WALL, LANES[2], 30f, "BreakableWall"),
                    Entity(JUMP, LANES[3], 24f, null, ("LANDING_POSITION_KEY", new Vector3(0f, 10f, 0f)), ("JUMP_HEIGHT_KEY", 3f)),
                    Entity(COIN_CLUSTER, LANES[3], 40f))));
                segments.Add(RunScene.Segment("Dodge_" + biome + "_Slow", eGameModeStateId.DODGING_STATE, biome, 2, Safe(
                    Entity(SLOW_ZONE, 0f, 2f, null, ("SPEED_MULTIPLIER_DATA_KEY", 0.8f), ("SPEED_LERP_TIME_DATA_KEY", 0.5f)),
                    Entity(RAIL_BLOCK, LANES[0], 20f, "BreakableWall", ("RAIL_MOVEMENT0", Vector3.zero), ("RAIL_MOVEMENT1", new Vector3(5f, 0f, 0f))), Entity(SEASONAL, LANES[3], 28f), Entity(EVENT_TARGET, LANES[2], 28f),
                    Entity(SLOW_ZONE, 0f, 48f, null, ("SPEED_MULTIPLIER_DATA_KEY", 1f), ("SPEED_LERP_TIME_DATA_KEY", 0.5f)))));
            }
            segments.Add(RunScene.Segment("Dodge_CITY_Turrets", eGameModeStateId.DODGING_STATE, eBiomeId.CITY, 2, Safe(
                Entity(DOUBLE_TURRET, LANES[0], 30f, "Turret", ("Enable_FiringComponent_At_Index_0", true), ("Enable_FiringComponent_At_Index_1", true)),
                Entity(SPRINKLER, LANES[0], 45f, "Turret"), Entity(DYNAMIC_CRYSTAL, LANES[3], 46f))
                .Concat(Linked(8, EVENT_ZONE, 0f, 4f, BILLBOARD, -6f, 14f)).Concat(Boosts(CarUtilities.ePickup.MAGNET_PICKUP, CarUtilities.ePickup.SHIELD_PICKUP, CarUtilities.ePickup.SCORE_PICKUP, CarUtilities.ePickup.MAGNET_PICKUP)).ToArray()));
            segments.Add(RunScene.Segment("Dodge_DIRT_Windmill", eGameModeStateId.DODGING_STATE, eBiomeId.DIRT, 2, Safe(
                Entity(WINDMILL, LANES[0], 25f, "Turret", (LaserWindmillTurret.WINDMILL_ROTATION_SPEED, 60f), (LaserWindmillTurret.WINDMILL_CLOCKWISE, true),
                    (LaserWindmillTurret.LASER_LENGTH, 1.5f), (LaserWindmillTurret.LASER_ACTIVE_COUNT, 4)),
                Entity(REPAIR, LANES[3], 46f)).Concat(Boosts(CarUtilities.ePickup.HOMING_PICKUP, CarUtilities.ePickup.TRI_SHOT_PICKUP,
                CarUtilities.ePickup.LASER_PICKUP, CarUtilities.ePickup.DAMAGE_PICKUP)).ToArray()));

            segments.Add(Transition(eBiomeId.CITY, eGameModeStateId.DODGING_STATE, Entity(TO_CAR, 0f, 5f), Entity(DODGE_ON, 0f, 10f), Entity(ASPHALT_ZONE, 0f, 15f)));
            segments.Add(Transition(eBiomeId.DIRT, eGameModeStateId.DODGING_STATE, Entity(TO_CAR, 0f, 5f), Entity(DODGE_OFF, 0f, 10f), Entity(DIRT_ZONE, 0f, 15f)));
            segments.Add(Transition(eBiomeId.BASE, eGameModeStateId.ROBOT_STATE, Linked(1, TO_ROBOT, 0f, 5f, BILLBOARD, 6f, 15f).Concat(new[] { Entity(DODGE_OFF, 0f, 10f) }).ToArray()));

            segments.Add(RunScene.Segment("Chase_DIRT", eGameModeStateId.CHASE_STATE, eBiomeId.DIRT, 2, WallRows(2)));

            segments.Add(Robot("Robot_Entry", GameModeState.eTransitionState.ENTRY, Linked(2, PLATE, LANES[3], 10f, BARRIER, -4.75f, 25f,
                ("TIMER_HOLD_SECONDS", 1.5f), ("PROGRESS_DECAY_ACTIVE", true), ("PROGRESS_DECAY_RATE", 1f)).Concat(new[] { Entity(COIN, LANES[3], 40f) }).ToArray()));
            segments.Add(Robot("Robot_Coils", GameModeState.eTransitionState.MAIN, Safe(Entity(COIL, LANES[0], 20f, "TeslaCoil", (TeslaCoilDestructible.LINKED_COIL_KEYS[0], 4)),
                Hashed(4, Entity(COIL, LANES[2], 20f, "TeslaCoil")), Entity(ROBOT_WALL, LANES[1], 35f, "RobotWall"), Entity(HEX, LANES[0], 42f, "DecepticonHex"))));
            segments.Add(Robot("Robot_Walls", GameModeState.eTransitionState.MAIN, Safe(Entity(ROBOT_WALL, LANES[0], 15f, "RobotWall"), Entity(ROBOT_WALL, LANES[1], 15f, "RobotWall"),
                Entity(ROBOT_WALL, LANES[2], 15f, "RobotWall"), Entity(REPAIR, LANES[3], 46f))));
            segments.Add(Robot("Robot_Exit", GameModeState.eTransitionState.EXIT, ROWS.Select(y => Entity(COIN, LANES[3], y)).ToArray()));
            segments.Add(Robot("Robot_Bonus", GameModeState.eTransitionState.BONUS, ROWS.SelectMany(y => new[] { Entity(COIN, LANES[2], y), Entity(COIN, LANES[3], y) })
                .Concat(new[] { Entity(COIN_CLUSTER, LANES[1], 26f) }).ToArray()));
            // The onboarding's special segments: the mortar's in the dirt, the robot's navigation between the base's walls.
            segments.Add(RunScene.Segment("FTUX_MORTAR", eGameModeStateId.FTUX_STATE, eBiomeId.DIRT, 2, WallRows(1)));
            segments.Add(RunScene.Segment("FTUX_ROBOT_NAVIGATE", eGameModeStateId.FTUX_STATE, eBiomeId.BASE, 2, Safe(Entity(ROBOT_WALL, LANES[0], 15f, "RobotWall"),
                Entity(ROBOT_WALL, LANES[1], 15f, "RobotWall"), Entity(ROBOT_WALL, LANES[2], 15f, "RobotWall"), Entity(REPAIR, LANES[3], 40f))));
            return segments.Select(segment => SEGMENTS + segment.name);
        }

        #region Segment layouts

        /// <summary>Rows across the road: a wall in one of the three left lanes (another at each row), a coin beside it.</summary>
        private static GameEntityData[] WallRows(int shift)
        {
            return Safe(ROWS.SelectMany((y, row) => new[] { Entity(WALL, LANES[(row + shift) % 3], y, "BreakableWall"), Entity(COIN, LANES[(row + shift + 1) % 3], y) }).ToArray());
        }

        /// <summary>The segment's entities, with the right lane's cones, lines of coins and crate between its rows.</summary>
        private static GameEntityData[] Safe(params GameEntityData[] entities)
        {
            return entities.Concat(new[] { Entity(CONE, LANES[3], 4f, "Cone"), Entity(CONE, LANES[3], 16f, "Cone"), Entity(CONE, LANES[3], 26f, "Cone"),
                Entity(CRATE, LANES[3], 32f, "Crate"), Entity(CONE, LANES[3], 36f, "Cone"), Entity(CONE, LANES[3], 48f, "Cone") })
                .Concat(new[] { 8f, 10f, 12f, 20f, 22f, 40f, 42f, 44f }.Select(y => Entity(COIN, LANES[3], y))).ToArray();
        }

        /// <summary>The boosts' pickups in the right lane, where the player drives over them.</summary>
        private static IEnumerable<GameEntityData> Boosts(params CarUtilities.ePickup[] boosts)
        {
            return boosts.Select((boost, i) => Entity(CarUtilities.GetPickupPath(boost), LANES[3], 12f + 8f * i));
        }

        /// <summary>The biome transition into <paramref name="biome"/>: zones across the road.</summary>
        private static Segment Transition(eBiomeId biome, eGameModeStateId mode, params GameEntityData[] zones)
        {
            Segment segment = RunScene.Segment("Transition_" + biome, mode, biome, 1, zones);
            segment.m_TransitionType = GameModeState.eTransitionState.BIOME_TRANSITON;
            return segment;
        }

        private static Segment Robot(string name, GameModeState.eTransitionState transition, params GameEntityData[] entities)
        {
            Segment segment = RunScene.Segment(name, eGameModeStateId.ROBOT_STATE, eBiomeId.BASE, 2, entities);
            segment.m_TransitionType = transition;
            return segment;
        }

        /// <summary>
        /// An entity that sets off another of its segment (linked by the other's identity, <paramref name="link"/>): a
        /// zone and its triggerable, a pressure plate and its barrier.
        /// </summary>
        private static GameEntityData[] Linked(int link, string trigger, float x, float y, string linked, float linkedX, float linkedY, params (string Key, object Value)[] data)
        {
            string key = trigger == PLATE ? "LINKED_ACTIVATE0" : GameEntityTrigger.LINKED_TRIGGERABLE_KEYS[0];
            string linkedAttribute = linked == BARRIER ? "RobotWall" : null;
            (string, object)[] linkedData = linked == BARRIER
                ? new (string, object)[] { ("EXPANDABLE_WIDTH_KEY", 3), ("LINE_POSITION0", new Vector3(0f, 0.5f, 0f)), ("LINE_POSITION1", new Vector3(6.5f, 0.5f, 0f)) }
                : new (string, object)[0];
            return new[]
            {
                Entity(trigger, x, y, null, data.Concat(new[] { (key, (object)link) }).ToArray()),
                Hashed(link, Entity(linked, linkedX, linkedY, linkedAttribute, linkedData)),
            };
        }

        private static GameEntityData Hashed(int hash, GameEntityData entity)
        {
            entity.m_HashCode = hash;
            return entity;
        }

        /// <summary>An entity of a segment as the segment editor saves it: its prefab, attributes, place and data.</summary>
        private static GameEntityData Entity(string id, float x, float y, string attributeId = null, params (string Key, object Value)[] data)
        {
            var entity = new GameEntityData
            {
                m_ID = id,
                m_AttributeID = attributeId,
                transform = new TransformData { localPosition = new Vector3(x, y, 0f), localScale = Vector3.one },
            };
            foreach ((string key, object value) in data)
            {
                entity.Add(key, value);
            }
            return entity;
        }

        #endregion
    }
}
