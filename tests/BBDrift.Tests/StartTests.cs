using System;
using System.IO;
using TelraTia.BBDrift.Currencies;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Issue 14: the start plays the game's whole loop.</summary>
    public class StartTests : GameTest
    {
        private static string Start(params string[] args)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Program.Main(args));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ARunFromTheStartEndsInTheGameOverPopupAndTheNextStartKeepsItsCoins()
        {
            string run = Start("--action", "GO_TO_GAME_SCENE", "--steer", "0.3", "--seconds", "60", "--save", m_DataPath);

            Assert.Contains("Host: screen CHARACTER_SELECT", run);
            Assert.Contains("Host: screen GAME_SCENE", run);
            Assert.Contains("Host: screen GAME_OVER_CONTINUE", run);
            int coins = PlayerFunds.GetAmount<SoftCurrency>();
            Assert.True(coins > 0);

            // A second start on the same device: a new process, the save kept.
            RestartSingletons();
            string again = Start("--save", m_DataPath);
            Assert.DoesNotContain("GAME_SCENE", again);
            Assert.Equal(coins, PlayerFunds.GetAmount<SoftCurrency>());
        }
    }
}
