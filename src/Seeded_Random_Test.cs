/*
 * Sets up a fixed-seed root generator on Awake; then, from a context menu, draws this component's
 * own generator from the root and seeds ten SeededRandomSubTest objects from it, logging seeds and
 * sample values. The R key logs further draws from the component's generator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using TelraTia.SeededRandom;
using Random = TelraTia.SeededRandom.Random;

public class SeededRandomTest : MonoBehaviour, TelraTia.SeededRandom.ISeed
{
    public int seed = 0;
    public float minFloat = 0f;
    public float maxFloat = 1f;
    public int minInt = 0;
    public int maxInt = 10;

    Random m_Random; // random object for seed!

    RandomInitializer m_Initializer;

    List<SeededRandomSubTest> m_TestSubs = new List<SeededRandomSubTest>();

    int SeededRandomOffset
    {
        get
        {
            return this.transform.position.GetHashCode();
        }
    }

    void Awake()
    {
        if( m_Initializer == null )
        {
            m_Initializer = new RandomInitializer();
        }

        m_Initializer.Initialize( seed: seed, useSeed: true ); // create random to use!
    }

    void Update()
    {
        // Update expects m_Random to have been assigned by RandomTest or SeedRandom first, since
        // Awake only seeds the root.
        if( Input.GetKeyDown( KeyCode.R ) )
        {
            Debug.Log( m_Random.Range( minFloat, maxFloat ) );

            Debug.Log( m_Random.Range( minInt, maxInt ) );
        }
    }

    [ContextMenu( "Random Test" )]
    public void RandomTest()
    {
        // Each call bumps the root's counter for this type name, so repeated runs get a different
        // local seed.
        m_Random = Root.GetRandomInstance( this );

        for( int i = 0; i < 10; i++ )
        {
            SeededRandomSubTest test = new SeededRandomSubTest();
            // All subs share one type name and offset 5, so only the per-key counter separates
            // them: sub n gets m_Random.Seed + hash + 5 + n * 1986967.
            test.SeedRandom( m_Random );

            m_TestSubs.Add( test );
        }

        Debug.Log( "Root seed:" + Root.Seed );

        Debug.Log( "Local Seed: " + m_Random.Seed );

        Debug.Log( m_Random.Range( minFloat, maxFloat ) );
        Debug.Log( m_Random.Range( minFloat, maxFloat ) );

        Debug.Log( m_Random.Range( minInt, maxInt ) );
        Debug.Log( m_Random.Range( minInt, maxInt ) );


        // m_TestSubs is never cleared, so each run adds ten more and logs all of them.
        for( int t = 0; t < m_TestSubs.Count; t++)
        {
            m_TestSubs[ t ].Test();
        }
    }
    
    public void SeedRandom(Random random)
    {
        m_Random = random.GetRandomInstance( this );
    }

    public int GetSeedOffset()
    {
        return this.transform.position.GetHashCode();
    }
}

public class SeededRandomSubTest : ISeed
{
    Random m_Random;

    public void SeedRandom( Random random )
    {
        m_Random = random.GetRandomInstance( this );
    }

    public int GetSeedOffset()
    {
        return 5;
    }
    
    public void Test()
    {
        Debug.Log( "Seed: " + m_Random.Seed );

        Debug.Log( "Sub: " + m_Random.Range( 0f, 1f ) );
        Debug.Log( "Sub: " + m_Random.Range( 0, 10 ) );
    }
}
