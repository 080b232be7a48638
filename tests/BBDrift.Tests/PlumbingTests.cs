using System;
using System.Collections;
using System.Collections.Generic;
using TelraTia;
using TelraTia.Extensions;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Shared plumbing (logging, type-safe enums, easing, fixed-size queue, extensions).</summary>
    public class PlumbingTests : GameTest
    {
        private class eLane : TypeSafeEnum
        {
            public static readonly eLane LEFT = new eLane();
            public static readonly eLane RIGHT = new eLane();
        }

        private enum eSparse { NONE = 0, LOW = 10, HIGH = 20 }

        [Fact]
        public void LogLinesReachTheEngineLogWithTheirCaller()
        {
            var lines = new List<string>();
            Application.LogCallback onLog = (text, stack, type) => lines.Add(text);
            Application.logMessageReceived += onLog;
            try
            {
                Debudge.Log("SEEDED_RANDOM", "root ready");
                BudgeLogger.Enable(true);
                BudgeLogger.Log("first on a release device");
                StandIn.SetPlatform(RuntimePlatform.LinuxPlayer);
                BudgeLogger.Enable(true);
                BudgeLogger.Log("on a desktop");
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }

            Assert.Equal("root ready", lines[0]);
            // A release build on a phone logs nothing through BudgeLogger.
            Assert.DoesNotContain(lines, l => l.Contains("release device"));
            Assert.Contains(lines, l => l.Contains("BudgeLogger is enabled"));
            Assert.Contains(lines, l => l.StartsWith("--- I/ " + typeof(PlumbingTests).FullName) && l.EndsWith("|| on a desktop"));
        }

        [Fact]
        public void TypeSafeEnumValuesAreTheirFieldNames()
        {
            Assert.Equal("RIGHT", eLane.RIGHT.Value);
            string asText = eLane.LEFT;
            Assert.Equal("LEFT", asText);
            Assert.Same(eLane.LEFT, TypeSafeEnum.CastedImplicitOperator<eLane>("LEFT"));
            Assert.Equal(2, eLane.LEFT.Values.Count);
            Assert.Throws<InvalidCastException>(() => TypeSafeEnum.CastedImplicitOperator<eLane>("MIDDLE"));
        }

        [Fact]
        public void InterpolationEasesOverTheFramesAndStopsAtTheTarget()
        {
            var quad = new InterpolateValue();
            quad.StartDurationInterpolation(0f, 10f, 1f, InterpolateValue.EaseType.QuadIn);
            var plateau = new InterpolateValue();
            plateau.StartPlateauDurationInterpolation(0f, 8f, 1f, InterpolateValue.EaseType.QuadPlateau);

            var quadValues = new List<float>();
            var plateauValues = new List<float>();
            for (int i = 0; i < 4; i++)
            {
                StandIn.Step(1, 0.25f);
                quadValues.Add(quad.GetValue());
                plateauValues.Add(plateau.GetValue());
            }

            Assert.Equal(0.625f, quadValues[0], 3);
            Assert.Equal(2.5f, quadValues[1], 3);
            Assert.Equal(10f, quadValues[3], 3);
            Assert.False(quad.IsInterpolating);
            // A plateau rises to its apex half way, then comes back to the start.
            Assert.Equal(8f, plateauValues[1], 3);
            Assert.True(plateauValues[0] < plateauValues[1] && plateauValues[2] < plateauValues[1]);
            Assert.Equal(0f, plateauValues[3], 3);
        }

        [Fact]
        public void FixedSizedQueueDropsTheOldest()
        {
            var queue = new FixedSizedQueue<int>(3);
            for (int i = 1; i <= 5; i++) queue.Enqueue(i);
            Assert.Equal(new[] { 3, 4, 5 }, queue.ToArray());
            queue.Limit = 2;
            Assert.Equal(new[] { 4, 5 }, queue.ToArray());
        }

        [Fact]
        public void EnumsAreReadFromTheirNamesOrNumericValues()
        {
            var table = new Hashtable { { "byName", "HIGH" }, { "byValue", 10L }, { "missing", null } };
            IDictionary dictionary = table;
            eSparse fromDictionary = eSparse.NONE;

            Assert.Equal(eSparse.HIGH, table.GetValue<eSparse>("byName"));
            Assert.Equal(eSparse.LOW, table.GetValue<eSparse>("byValue"));
            Assert.Equal(eSparse.HIGH, table.GetValue("absent", eSparse.HIGH));
            Assert.True(dictionary.TryGetValue("byValue", ref fromDictionary));
            Assert.Equal(eSparse.LOW, fromDictionary);
        }
    }
}
