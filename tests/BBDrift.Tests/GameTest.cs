using System;
using System.Collections;
using System.IO;
using System.Reflection;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.GameEvents;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world per process, as Unity does: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BBDrift.Tests
{
    /// <summary>
    /// Base of the tests: each test starts from an empty world, fresh clocks and its own PlayerPrefs folder.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string m_DataPath;

        protected GameTest()
        {
            m_DataPath = Path.Combine(Path.GetTempPath(), "bbdrift-tests", Guid.NewGuid().ToString("N"));
            StandIn.Reset(m_DataPath);
            RestartSingletons();
            // Listeners that a previous test's objects left on the game's static event hubs.
            ClearStatic(typeof(GameEventDispatcher), "m_Handlers");
            ClearStatic(typeof(PlayerFunds), "m_ValueChanged");
            // The ad service's listeners and readied ad, and the flags a previous test's run or popup left set.
            foreach (FieldInfo field in typeof(Budge.Advertisements.AdvertisementHelper).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            TelraTia.BBDrift.ExecutionOrder.ExecutionOrderParent.IsGameSceneRunning = false;
            TelraTia.BBDrift.CharacterSelectView.ShouldShowErrorOnAdFail = false;
        }

        private static void ClearStatic(Type type, string name)
        {
            ((IDictionary)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        }

        /// <summary>
        /// Forgets every Singleton and SingletonComponent instance, as a restart of the game would.
        /// </summary>
        protected static void RestartSingletons()
        {
            foreach (Type type in typeof(UpdateRunner).Assembly.GetTypes())
            {
                Type baseType = type.BaseType;
                if (baseType == null || !baseType.IsGenericType || baseType.ContainsGenericParameters) continue;
                Type definition = baseType.GetGenericTypeDefinition();
                if (definition != typeof(Singleton<>) && definition != typeof(SingletonComponent<>)) continue;
                baseType.GetField("m_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
        }

        /// <summary>
        /// Sets a serialized field, as the scene or prefab that holds the object would.
        /// </summary>
        protected static void SetField(object target, string name, object value)
        {
            BBDrift.Scenes.PlayerScene.SetField(target, name, value);
        }

        public virtual void Dispose()
        {
            Assert.Empty(StandIn.Exceptions);
            StandIn.Reset();
            if (Directory.Exists(m_DataPath)) Directory.Delete(m_DataPath, true);
        }
    }
}
