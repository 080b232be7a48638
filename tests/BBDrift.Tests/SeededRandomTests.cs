using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift.Common;
using TelraTia.SeededRandom;
using Xunit;
using Random = TelraTia.SeededRandom.Random;

namespace BBDrift.Tests
{
    /// <summary>Seeded random streams.</summary>
    public class SeededRandomTests : GameTest
    {
        private class Spawner : ISeed
        {
            public Random Random;
            public int Offset;
            public void SeedRandom(Random random) { Random = random.GetRandomInstance(this); }
            public int GetSeedOffset() => Offset;
        }

        private class Turret : Spawner { }

        private static List<float> Draw(Random random) => Enumerable.Range(0, 5).Select(_ => random.Range(0f, 100f)).ToList();

        [Fact]
        public void OneRootSeedGivesEveryObjectTheSameStreamOnEveryRun()
        {
            Root.Initialize(1234);
            var first = new[] { Root.GetRandomInstance(new Spawner()), Root.GetRandomInstance(new Spawner()), Root.GetRandomInstance(new Turret()) };
            Root.Initialize(1234);
            var second = new[] { Root.GetRandomInstance(new Spawner()), Root.GetRandomInstance(new Spawner()), Root.GetRandomInstance(new Turret()) };

            Assert.Equal(1234, Root.Seed);
            for (int i = 0; i < 3; i++) Assert.Equal(Draw(first[i]), Draw(second[i]));
            // Each object gets its own child stream, and the child seeds do not depend on the process.
            Assert.NotEqual(first[0].Seed, first[1].Seed);
            Assert.NotEqual(first[0].Seed, first[2].Seed);
            Assert.Equal(133739128, first[0].Seed);
        }

        [Fact]
        public void ChildStreamsFollowTheSeedOffsetAndParent()
        {
            var parent = new Random(77);
            var near = new Spawner { Offset = 1 };
            var far = new Spawner { Offset = 2 };
            near.SeedRandom(parent);
            far.SeedRandom(new Random(77));

            Assert.Equal(1, far.Random.Seed - near.Random.Seed);
            Assert.NotEqual(new Random(78).GetRandomInstance(new Spawner()).Seed, new Random(77).GetRandomInstance(new Spawner()).Seed);
        }

        [Fact]
        public void WeightedSelectionFollowsTheWeights()
        {
            var random = new Random(5);
            var weights = new Dictionary<string, float> { { "coin", 3f }, { "crystal", 1f }, { "never", 0f } };
            var picks = Enumerable.Range(0, 4000).Select(_ => WeightedSelection.Select(random, weights)).ToList();

            Assert.DoesNotContain("never", picks);
            float coinShare = picks.Count(p => p == "coin") / (float)picks.Count;
            Assert.InRange(coinShare, 0.70f, 0.80f);
            Assert.Null(WeightedSelection.Select(random, new Dictionary<string, float>()));
        }
    }
}
