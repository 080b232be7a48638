using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.GameEvents;
using TelraTia.Patterns.Pooling;
using TelraTia.Patterns.Pooling.Generic;
using TelraTia.VirtualCurrencies;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>The game data the jobs rest on: pools, the wallet, the event bus, interception and baked Bezier paths.</summary>
    public class DataTests : GameTest
    {
        [Fact]
        public void PoolHandsOutReleasedObjectsAgainAndRunsItsCallbacks()
        {
            int created = 0, taken = 0, released = 0;
            var pool = new Pool<object>(() => new object(), _ => created++, _ => taken++, _ => released++);

            pool.Fill(2);
            object first = pool.Get();
            object second = pool.Get();
            object third = pool.Get();
            pool.Release(new List<object> { first, second });
            pool.Release(third);

            Assert.Equal(3, pool.CountAll);
            Assert.Equal(3, created);
            Assert.Same(third, pool.Get());
            Assert.Equal(3, pool.CountAll);
            Assert.Equal(4, taken);
            Assert.Equal(3, released);

            pool.Clear();
            Assert.Equal(0, pool.CountAll);
        }

        [Fact]
        public void GameObjectPoolActivatesTakenInstancesAndTheirTagSendsThemBack()
        {
            var prefab = new GameObject("Projectile");
            prefab.SetActive(false);
            var pool = new GameObject("ProjectilePoolHolder").AddComponent<GameObjectPool>();
            pool.Prefab = prefab;
            pool.Fill(1);

            GameObject shot = pool.Get();
            Assert.True(shot.activeSelf);
            shot.GetComponent<GameObjectPoolTag>().Release();
            Assert.False(shot.activeSelf);
            Assert.Same(shot, pool.Get());
            Assert.NotSame(shot, pool.Get());
            Assert.Equal(2, pool.CountAll);

            pool.Clear();
            StandIn.Step();
            Assert.True(shot == null);
            Assert.Equal(0, pool.CountAll);
        }

        [Fact]
        public void WalletGivesSpendsRefusesWhenShortNotifiesAndKeepsItsAmountsAcrossARestart()
        {
            var seen = new List<int>();
            System.Action<IFunds> listener = funds => seen.Add(funds.GetAmount());
            PlayerFunds.AddValueChanged<HardCurrency>(listener);
            try
            {
                PlayerFunds.GiveCurrency<HardCurrency>(PlayerFundUtility.DEBUG_LOCATION, 50);
                PlayerFunds.SpendCurrency<HardCurrency>(PlayerFundUtility.STORE_LOCATION, 15, 2);
                PlayerFunds.SpendCurrency(typeof(HardCurrency), PlayerFundUtility.STORE_LOCATION, 21, 1);
                PlayerFunds.GiveCurrency<SoftCurrency>(PlayerFundUtility.DEBUG_LOCATION, 7);
            }
            finally
            {
                PlayerFunds.RemoveValueChanged<HardCurrency>(listener);
            }
            PlayerFunds.GiveCurrency<HardCurrency>(PlayerFundUtility.DEBUG_LOCATION, 1);

            Assert.Equal(new[] { 50, 20 }, seen);
            RestartSingletons();
            Assert.Equal(21, PlayerFunds.GetAmount<HardCurrency>());
            Assert.Equal(7, PlayerFunds.GetAmount(typeof(SoftCurrency)));
            Assert.Equal(0, PlayerFunds.GetAmount<Fuel>());
        }

        [Fact]
        public void EventsReachTheHandlersOfTheirRuntimeTypeUntilRemoved()
        {
            var keys = new List<string>();
            System.Action<BaseGameEvent> onBase = e => keys.Add(e.Key);
            System.Action<MissionEvent> onMission = e => keys.Add("mission " + e.Values["OBJECT_ID_KEY"]);
            GameEventDispatcher.AddEventHandler(onBase);
            GameEventDispatcher.AddEventHandler(onMission);
            try
            {
                IGameEvent starterPack = new BaseGameEvent { Key = "STARTER_PACK_PURCHASE_EVENT_KEY" };
                GameEventDispatcher.DispatchEvent(starterPack);
                GameEventDispatcher.DispatchEvent(new MissionEvent(new Dictionary<string, object> { { "OBJECT_ID_KEY", "MISSION_COLLECTED" } }));
                GameEventDispatcher.RemoveEventHandler(onBase);
                GameEventDispatcher.DispatchEvent(new BaseGameEvent { Key = "AFTER_REMOVAL" });
            }
            finally
            {
                GameEventDispatcher.RemoveEventHandler(onBase);
                GameEventDispatcher.RemoveEventHandler(onMission);
            }

            Assert.Equal(new[] { "STARTER_PACK_PURCHASE_EVENT_KEY", "mission MISSION_COLLECTED" }, keys);
        }

        [Fact]
        public void InterceptionMeetsAMovingTargetAndStatPatternsInterpolate()
        {
            Vector2 shooter = new Vector2(1f, 2f), target = new Vector2(11f, -3f), velocity = new Vector2(-2f, 6f);
            const float speed = 9f;

            Vector2 hit = CarUtilities.CalculateInterception(shooter, speed, target, velocity);

            float time = (hit - shooter).magnitude / speed;
            AssertNear(target + velocity * time, hit);
            Assert.Equal(target, CarUtilities.CalculateInterception(shooter, 1f, target, new Vector2(5f, 0f)));

            var pattern = new List<KeyValuePair<int, float>> { new KeyValuePair<int, float>(1, 10f), new KeyValuePair<int, float>(5, 50f), new KeyValuePair<int, float>(10, 60f) };
            Assert.Equal(10f, CarUtilities.GetStatValueInPattern(pattern, 0));
            Assert.Equal(30f, CarUtilities.GetStatValueInPattern(pattern, 3), 3);
            Assert.Equal(56f, CarUtilities.GetStatValueInPattern(pattern, 8), 3);
            Assert.Equal(60f, CarUtilities.GetStatValueInPattern(pattern, 12));
        }

        [Fact]
        public void BezierPathIsSampledWithItsLengthAndSideOffsets()
        {
            Vector2[] straight = { new Vector2(0f, 0f), new Vector2(0f, 10f), new Vector2(0f, 20f), new Vector2(0f, 30f) };
            PathPoints path = OptimizedBezierPath.GetPath(straight, 30);
            var piece = new GameObject("RoadPiece");
            piece.transform.position = new Vector3(5f, 100f, 0f);
            path.Parent = piece.transform;

            Assert.Equal(31, path.LocalPoints.Count);
            Assert.Equal(30f, path.Length, 3);
            AssertNear(new Vector3(5f, 130f, 0f), path.WorldPoints[30]);

            PathPoints right = path.GetLocalOffsetPath(2f);
            AssertNear(new Vector2(2f, 15f), right.LocalPoints[15]);
            Assert.Equal(30f, right.Length, 3);
            AssertNear(new Vector3(7f, 100f, 0f), right.WorldPoints[0]);
            AssertNear(new Vector2(3f, 100f), path.GetOffsetPath(-2f).LocalPoints[0]);

            Vector2[] curve = { new Vector2(0f, 0f), new Vector2(0f, 10f), new Vector2(8f, 10f), new Vector2(8f, 20f) };
            PathPoints curved = OptimizedBezierPath.GetPath(curve, 2);
            AssertNear((curve[0] + 3f * curve[1] + 3f * curve[2] + curve[3]) / 8f, curved.LocalPoints[1]);
            AssertNear(Vector3.up, curved.GetDirectionOnPath(0f));
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, string.Format("expected {0}, got {1}", expected, actual));
        }
    }
}
