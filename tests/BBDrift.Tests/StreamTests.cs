using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>
    /// The rules the streamed world rests on. The tests of the road, segments and loading are in
    /// StreamJobTests.cs.
    /// </summary>
    public class StreamTests : GameTest
    {
        [Fact]
        public void WorldShifterMovesTheWorldBackAndTellsItsListeners()
        {
            var world = new GameObject("World");
            var player = new GameObject("Player");
            player.transform.SetParent(world.transform);
            var segment = new GameObject("Segment");
            segment.transform.SetParent(world.transform);
            segment.transform.position = new Vector3(2f, 480f, 0f);

            var shifterObject = new GameObject("WorldShifter");
            shifterObject.SetActive(false);
            var shifter = shifterObject.AddComponent<WorldShifter>();
            SetField(shifter, "m_ShiftedTransform", world.transform);
            SetField(shifter, "m_Target", player.transform);
            var services = shifterObject.AddComponent<InGameServiceLocator>();
            SetField(services, "m_Services", new MonoBehaviour[] { shifter });
            shifterObject.SetActive(true);

            // A speed line trailing behind the player listens for shifts.
            var lineObject = new GameObject("SpeedLine");
            lineObject.SetActive(false);
            var line = new GameObject("Line").AddComponent<LineRenderer>();
            line.transform.SetParent(player.transform);
            SpeedLine speedLine = lineObject.AddComponent<SpeedLine>();
            SetField(speedLine, "m_LineRenderers", new List<LineRenderer> { line });
            SetField(speedLine, "m_MaxNumberOfPositionsPerLines", 4);
            lineObject.SetActive(true);
            speedLine.Init();
            speedLine.Show();

            var shifts = new List<Vector3>();
            shifter.OnWorldShifted += shifts.Add;
            player.transform.position = new Vector3(1f, 499f, 0f);
            StandIn.Step(6);
            Assert.Empty(shifts);
            Assert.Equal(499f, line.GetPosition(0).y, 3);

            player.transform.position = new Vector3(1f, 510f, 0f);
            StandIn.Step();

            Assert.Equal(new[] { new Vector3(0f, -510f, 0f) }, shifts);
            Assert.Equal(new Vector3(1f, 0f, 0f), player.transform.position);
            Assert.Equal(new Vector3(2f, -30f, 0f), segment.transform.position);
            Assert.All(Enumerable.Range(0, 4), i => Assert.True(line.GetPosition(i).y < 1f));
        }
    }
}
