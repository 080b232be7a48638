using UnityEngine;

namespace TelraTia.SeededRandom
{
    /// <summary>
    /// Initializable static singleton providing access to <see cref="GetRandomInstance"/> that will create
    /// master root of instance to get instance of random.
    /// </summary>+
    public static class Root
    {
        /// <summary>
        /// The debug seeded random tag for Debudge logging.
        /// </summary>
        public const string DEBUG_SEEDED_RANDOM_TAG = "SEEDED_RANDOM";

        /// <summary>
        /// A list of prime numbers to be used when merging seeds.
        /// </summary>
        public const int PRIME_1 = 379963;
        /// <summary>
        /// PRIME_2 equals the multiplier in Random.GetRandomInstance.
        /// </summary>
        public const int PRIME_2 = 1986967;
        public const int PRIME_3 = 13407403;
        public const int PRIME_4 = 15485651;

        /// <summary>
        /// The master random that will be used to all random instances that will share a common seed.
        /// </summary>
        private static Random m_RootRandom;

        /// <summary>
        /// Whether the master random instance has been initialized.
        /// </summary>
        public static bool IsInitialized { get { return m_RootRandom != null && m_RootRandom.IsInitialized; } }

        /// <summary>
        /// The seed of the master random instance.
        /// </summary>
        public static int Seed
        {
            // Returns 0 with an error before Initialize, which cannot be told apart from a real
            // seed of 0.
            get
            {
                if( m_RootRandom == null )
                {
                    Debug.LogError( "Root Random not initialized." ); 
                    
                    return 0;
                }

                return m_RootRandom.Seed;
            }
        }

        /// <summary>
        /// Initialize the root with a given seed. Just the time if nothing passed.
        /// </summary>
        /// <param name="seed">Seed.</param>
        public static void Initialize(int seed)
        {
            // Each call replaces the root, resetting per-type counts and changing all later
            // derived seeds.
            Debudge.Log( DEBUG_SEEDED_RANDOM_TAG, string.Format( "Seeded Random Root Initialized with {0} seed.", seed ) );

            m_RootRandom = new Random( seed );
        }

        /// <summary>
        /// Gets the random instance from the master random.
        /// </summary>
        /// <returns>The random instance.</returns>
        /// <param name="seedable">Seedable.</param>
        public static Random GetRandomInstance( ISeed seedable )
        {
            // Returns null before Initialize, so callers must check the result or initialize
            // first.
            if( m_RootRandom == null )
            {
                return null;
            }

            return m_RootRandom.GetRandomInstance( seedable );
        }
    }
}
