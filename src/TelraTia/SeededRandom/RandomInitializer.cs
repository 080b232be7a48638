using TelraTia.Configurations;
using TelraTia.JsonUtilities;
using System;
using System.Collections;
using UnityEngine;

namespace TelraTia.SeededRandom
{
    /// <summary>
    /// Random initializer inherits from <see cref="SwrveDynamicConfiguration"/>.
    /// <para>This class will load settings from a cloude server and automatically 
    /// initialize base level <see cref="Root"/> and <see cref="Random"/> instances on load.</para>
    /// This adds the ability to adjust seeded random ranges for classes seeded before settings load.
    /// <para><see cref="RandomInitializer"/> can still be used if it has not yet loaded from server and it will initialize with default values.</para>
    /// </summary>
    public class RandomInitializer : SwrveDynamicConfiguration
    {
        /// <summary>
        /// Key to be used to access the file that will be served from teh data server.
        /// </summary>
        private const string DATA_SERVER_SEEDED_RANDOM_FILENAME = "SeededRandom";

        /// <summary>
        /// Key to be used to access the seed. Will be stored inside of the same file as the <see cref="DATA_SERVER_SEEDED_RANDOM_FILENAME"/>.
        /// </summary>
        private const string DATA_SERVER_SEEDED_RANDOM_SEED_KEY = "Seed";

        /// <summary>
        /// Key to be used to access the file.
        /// </summary>
        protected override string Key { get { return DATA_SERVER_SEEDED_RANDOM_FILENAME; } }

        /// <summary>
        /// Whether the random root singleton has been initialized or not.
        /// </summary>
        public bool IsInitialized { get { return Root.IsInitialized; } }

        /// <summary>
        /// Initialize the root with a given seed. Just the time if nothing passed.
        /// </summary>
        /// <param name="seed">Seed.</param>
        public virtual void Initialize( int seed = 0, bool useSeed = false )
        {
            if( !useSeed )
            {
                // Ticks cast to int keeps only the low 32 bits, giving a seed that changes with
                // the clock.
                seed = (int)DateTime.Now.Ticks;
            }

            // Root is replaced, so Random instances handed out earlier keep their old seeds.
            Root.Initialize( seed );
        }

        /// <summary>
        /// Loads from a <see cref="JSONFile"/>.
        /// </summary>
        /// <param name="jsonFile">Json file.</param>
        protected override void LoadFromJsonFile( JSONFile jsonFile )
        {
            // If json file was successfully loaded from the data server, we can parse correctly.
            if( jsonFile != null )
            {
                // A shallow copy of the loaded values, read only for the seed key.
                Hashtable values = new Hashtable( jsonFile.Values );

                if( values.Contains( DATA_SERVER_SEEDED_RANDOM_SEED_KEY ) )
                {
                    // JSON numbers arrive as double. Any other boxed type makes this cast throw
                    // InvalidCastException. Fractions are truncated toward zero.
                    int seed = (int)( (double)values[ DATA_SERVER_SEEDED_RANDOM_SEED_KEY ] ); 
                    Debudge.Log( Root.DEBUG_SEEDED_RANDOM_TAG, string.Format( "Swrve Initializing Seeded Random with {0} seed.", seed ) );
                    // Calls the virtual Initialize, so an override sees server seeds too.
                    Initialize( seed, true );
                }
                else
                {
                    // A missing seed key or a failed load falls back to a time-based seed, so
                    // results do not repeat across runs.
                    Initialize(0, false );
                }
            }
            else
            {
                Initialize(0, false);
            }
        }
    }
}
