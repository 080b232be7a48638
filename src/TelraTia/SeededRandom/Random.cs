using System.Collections.Generic;
using TelraTia.Extensions;
using UnityEngine;

namespace TelraTia.SeededRandom
{
    /// <summary>
    /// A module to wrap a random. Creates a set of deterministic random instances
    /// that take a seed and initializes based on user. Instances will be created for each class that uses it.
    /// <para>Ex ToyContainer will get it's own instance determined by the seed.</para><para>Create new instance with <see cref="Random(int)"/>. Use this random instance to gain reference to instances of random specific to classes.</para>
    /// Uses:<para>Initialize a new instance of random and use <see cref="Random.GetRandomInstance(ISeed)"/> to get instances.</para>
    /// </summary>
    public class Random
    {
        /// <summary>
        /// The seed for this insatnce of random.
        /// </summary>
        private int m_Seed;

        /// <summary>
        /// The root Random's seed is added into every instance it derives, so changing it shifts
        /// all derived seeds.
        /// </summary>
        public int Seed { get { return m_Seed; } }

        /// <summary>
        /// Whether or not the random instance has been initialized.
        /// </summary>
        private bool m_IsInitialized;
        
        public bool IsInitialized { get { return m_IsInitialized; } }

        /// <summary>
        /// System random that powers this random.
        /// </summary>
        private System.Random m_Random;

        /// <summary>
        /// Keep track of how many times a specifc class has been seeded, so it creates a different instance each time.
        /// </summary>
        private Dictionary<int, int> m_InstanceKeys;

        /// <summary>
        /// Initializes a new instance of the <see cref="Random"/> class.
        /// </summary>
        public Random()
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Random"/> class.
        /// </summary>
        /// <param name="seed">Seed.</param>
        public Random( int seed )
        {
            InitState( seed );
        }

        /// <summary>
        /// Initializes the state.
        /// </summary>
        /// <param name="seed">Seed.</param>
        public void InitState( int seed )
        {
            // Re-initializing also clears the per-type counts, so derived seeds repeat from the
            // first instance again.
            m_Random = new System.Random( seed );

            m_Seed = seed;

            m_InstanceKeys = new Dictionary<int, int>();

            m_IsInitialized = true;
        }

        /// <summary>
        /// Range between min and max.
        /// </summary>
        /// <returns>float between min and max.</returns>
        /// <param name="min">Minimum inclusive value.</param>
        /// <param name="max">Maximum value.</param>                  
        public float Range(float min, float max)
        {
            float randomFloat = (float)m_Random.NextDouble();

            // NextDouble is in [0, 1), so the result is in [min, max). Example: min 2, max 5 and
            // draw 0.5 give 3.5.
            return min + ( randomFloat * ( max - min ) );
        }

        /// <summary>
        /// Returns a value between 0f and 1f.
        /// </summary>
        /// <value>The value.</value>
        public float value
        {
            get
            {
                return Range( 0f, 1f );
            }
        }

        /// <summary>
        /// Returns a random value between a min and max. Min inclusive and max exclusive.
        /// </summary>
        /// <returns>int between min and max.</returns>
        /// <param name="min">Minimum possible value.</param>
        /// <param name="max">Maximum possible value.</param>
        public int Range(int min, int max)
        {
            // Max is exclusive, and min equal to max returns min. System.Random throws
            // ArgumentOutOfRangeException when min exceeds max.
            return m_Random.Next( min, max );
        }

        /// <summary>
        /// Gets a random Vector2 representing a random point inside
        /// or on the edge of unit circle, for example a random vector somewhere
        /// between (-1,-1) and (1,1).
        /// </summary>
        /// <value>The inside unit circle.</value>
        public Vector2 insideUnitCircle
        {
            get
            {
                // A zero vector normalizes to zero. The result's length is always below 1 because
                // dist is below 1.
                Vector2 dir = new Vector2( Range( -1f, 1f ), Range( -1f, 1f ) ).normalized;

                float dist = Range( 0f, 1f );

                return dir * dist;
            }
        }

        /// <summary>
        /// Gets the random instance of an object.
        /// </summary>
        /// <returns>The random instance.</returns>
        public Random GetRandomInstance( ISeed seedable )
        {
            // The key uses the type name's stable hash, not GetHashCode, so it stays the same
            // across runs. All instances of one type share a count.
            int key = seedable.GetType().Name.GetStableHashCode();
            int offset = seedable.GetSeedOffset();

            if (m_InstanceKeys.ContainsKey( key ) )
            {
                ++ m_InstanceKeys[ key ];
            }
            else
            {
                m_InstanceKeys.Add( key, 1 );
            }

            // Example: root seed 10, offset 5, first request for key K gives seed 10 + K + 5 +
            // 1986967; the second request adds 1986967 twice. Sums wrap in C#'s default unchecked
            // context.
            offset += ( m_InstanceKeys[ key ] * 1986967 );

            return new Random( MergeSeeds( key + offset ) );
        }

        /// <summary>
        /// Merges the seeds.
        /// </summary>
        /// <returns>The seeds.</returns>
        /// <param name="seed">Seed.</param>
        private int MergeSeeds( int seed )
        {
            return m_Seed + seed;
        }
    }
}
