/*
 * Spreads hard currency pickups across the road. Segments are counted in groups of a configured
 * length, and each time a group fills, a weighted random draw adds to a pool of pickups still
 * owed. Within a group, a random spawn point is chosen inside the average spacing of the remaining
 * pickups. Pickups ask ShouldSpawnHardCurrency and report back through HardCurrencySpawned, which
 * picks the next point.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameEvents;
using TelraTia.SeededRandom;
using System.Collections.Generic;
using UnityEngine;
using Random = TelraTia.SeededRandom.Random;

namespace TelraTia.BBDrift.GameScene
{
    public class HardCurrencySpawnController : MonoBehaviour, ISeed
    {
        private const string DEBUDGE_TAG = "Hard Currency Spawner";

        private DynamicHardCurrencyConfig m_Config;

        /// <summary>
        /// This counts pickups still owed. It carries over between groups, because each group adds
        /// to it rather than replacing it.
        /// </summary>
        private int m_HardCurrencyToSpawn;
        /// <summary>
        /// This is the segment count within the current group at which the next pickup may spawn.
        /// It is int.MaxValue when the pool is empty, so the check never passes.
        /// </summary>
        private int m_NextSpawnDistance;
        private int m_CurrentGroupSegments;
        private int m_TotalGroupSegments;

        private Dictionary<int, float> m_ActiveWeights;

        private Random m_Random;

        private void Awake()
        {
            GameEventDispatcher.AddEventHandler<SegmentSpawnEvent>( OnSegmentSpawned );

            m_Config = Singleton<ConfigLoader>.Instance.HardCurrencyConfig;
            m_TotalGroupSegments = m_Config.SegmentGroupCount;

            m_Random = Root.GetRandomInstance( this );

            UpdateHardCurrencySpawnCount();
            UpdateNextSpawnSegmentCount();
        }

        private void OnDestroy()
        {
            GameEventDispatcher.RemoveEventHandler<SegmentSpawnEvent>( OnSegmentSpawned );
        }

        public bool ShouldSpawnHardCurrency()
        {
            return m_HardCurrencyToSpawn > 0 && m_CurrentGroupSegments >= m_NextSpawnDistance;
        }

        public void HardCurrencySpawned()
        {
            m_HardCurrencyToSpawn = Mathf.Max(m_HardCurrencyToSpawn - 1, 0);
            UpdateNextSpawnSegmentCount();

            Debudge.Log( DEBUDGE_TAG, "<color=green>HC Spawned!</color> Current Spawn Pool = " + m_HardCurrencyToSpawn );
        }

        public void CalledForBackup()
        {
            // With a configured chance, this adds a fixed extra amount to the pool. The spawn
            // point is not redrawn here, so a pool that was empty keeps waiting until the next
            // redraw.
            bool alwaysAdd = m_Random.value < m_Config.BackupExtraHardCurrencyChance;

            if( alwaysAdd )
            {
                m_HardCurrencyToSpawn += m_Config.BackupExtraHardCurrencyAmount;

                Debudge.Log( DEBUDGE_TAG, "<color=green>Called for backup!</color> Current Spawn Pool = " + m_HardCurrencyToSpawn );
            }
        }

        private void OnSegmentSpawned( SegmentSpawnEvent spawnEvent )
        {
            m_CurrentGroupSegments += spawnEvent.Length;

            // When the group length is reached, the pool is topped up and the counter is reset
            // before the next point is picked, so the spacing uses the full group length.
            if( m_CurrentGroupSegments >= m_TotalGroupSegments )
            {
                UpdateHardCurrencySpawnCount();
                m_CurrentGroupSegments = 0;
                UpdateNextSpawnSegmentCount();
            }
        }

        private void UpdateNextSpawnSegmentCount()
        {
            if( m_HardCurrencyToSpawn > 0 )
            {
                // Example: with a group of 20, at segment 4 with 3 pickups left, the remaining 16
                // divided by 3 gives 5 by integer division. The next point then lies between 4 and
                // 9, depending on the random value.
                var remaining = m_TotalGroupSegments - m_CurrentGroupSegments;
                var averageTimeUntilNextSpawn = Mathf.FloorToInt((remaining / m_HardCurrencyToSpawn));

                m_NextSpawnDistance = Mathf.FloorToInt(Mathf.Lerp(m_CurrentGroupSegments, m_CurrentGroupSegments + averageTimeUntilNextSpawn, m_Random.value));
            }
            else
            {
                m_NextSpawnDistance = int.MaxValue;
            }
        }

        private void UpdateHardCurrencySpawnCount()
        {
            // The weight table is chosen only on the first call and kept afterwards, so later
            // changes in statistics don't switch tables.
            if( m_ActiveWeights == null )
            {
                m_ActiveWeights = GetCurrentWeights();
            }

            m_HardCurrencyToSpawn += WeightedSelection.Select<int>( m_Random, m_ActiveWeights );

            Debudge.Log( DEBUDGE_TAG, "<color=green>Update HC!</color> Current Spawn Pool = " + m_HardCurrencyToSpawn );
        }

        /// <summary>
        /// The checks run in priority order and the first match wins: a recent purchase, then a
        /// stat upgrade this loop after enough upgrades without a hard currency spawn, then enough
        /// loops without ads, and otherwise the basic table.
        /// </summary>
        private Dictionary<int, float> GetCurrentWeights()
        {
            // if player recently has bought hc, make set weights low for a few loops
            if( 0 <= GameStatistics.Instance.LoopsSinceHardCurrencyPurchase && GameStatistics.Instance.LoopsSinceHardCurrencyPurchase <= m_Config.HardCurrencyPurchaseLoopCount )
            {
                Debudge.Log( DEBUDGE_TAG, "<color=yellow>HC Purchase Weights</color>" );
                return m_Config.MadePurchaseCurrencyWeights;
            }

            // if the player has stat upgraded on this loop,
            // and has gone a certain amount of times since last hc spawn has increased hc weights
            var recentlyStatUpgraded = GameStatistics.Instance.LoopsSinceStatUpgrade == 0;
            var goneSpawnPeriod = GameStatistics.Instance.StatUpgradesSinceLastHardCurrencySpawn >= m_Config.StatUpgradeCount;
            if( recentlyStatUpgraded && goneSpawnPeriod )
            {
                Debudge.Log( DEBUDGE_TAG, "<color=yellow>Stat Upgrade Weights</color>" );
                return m_Config.MadeStatUpgradeCurrencyWeights;
            }

            // if we havent watched any adverts in a certain amount of loops,
            // increase the weights slightly
            if( GameStatistics.Instance.LoopsSinceAds >= m_Config.AdWatchLoopCount )
            {
                Debudge.Log( DEBUDGE_TAG, "<color=yellow>Ad Watch Weights</color>" );
                return m_Config.AdWatchCurrencyWeights;
            }

            Debudge.Log( DEBUDGE_TAG, "<color=yellow>Basic Weights</color>" );
            return m_Config.BasicHardCurrencyWeights;
        }

        public void SeedRandom( Random random )
        {
            // This replaces the instance taken from the root in Awake with one from the given seed
            // source.
            m_Random = random.GetRandomInstance( this );
        }

        public int GetSeedOffset()
        {
            return 0;
        }
    }
}
