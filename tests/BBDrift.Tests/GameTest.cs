using System;
using System.IO;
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
        }

        public virtual void Dispose()
        {
            Assert.Empty(StandIn.Exceptions);
            StandIn.Reset();
            if (Directory.Exists(m_DataPath)) Directory.Delete(m_DataPath, true);
        }
    }
}
