using System;
using System.IO;
using TelraTia.BBDrift.Currencies;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Issues 14 and 18: the start plays the game's whole loop, with a player's taps.</summary>
    public class StartTests : GameTest
    {
        private static string Start(int exitCode, params string[] args)
        {
            TextWriter console = Console.Out;
            TextWriter errors = Console.Error;
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            try
            {
                Assert.Equal(exitCode, Program.Main(args));
            }
            finally
            {
                Console.SetOut(console);
                Console.SetError(errors);
            }
            return output.ToString();
        }

        [Fact]
        public void ARunPlayedFromTheCharacterSelectEndsInTheGameOverAndTheNextStartKeepsItsCoins()
        {
            // A device past the onboarding (in its first loop, a death replays the run).
            TelraTia.BBDrift.FTUX.FTUXManager.Instance.SkipFTUX();
            RestartSingletons();
            string run = Start(0, "--tap", "m_BuyButton", "--tap", "m_ActionButton", "--steer", "0.3", "--seconds", "60", "--save", m_DataPath,
                "--tap", "m_SkipTimerButton", "--tap", "m_HomeButton");

            Assert.Contains("1 Fuel spent at Run.", run);
            Assert.Contains("Host: screen GAME_OVER_CONTINUE", run);
            int coins = PlayerFunds.GetAmount<SoftCurrency>();
            Assert.True(coins > 0);
            // No thanks: the game over shows the run's coins, and its home button goes back to the character select.
            Assert.Matches("Host: screen GAME_OVER shows:(\r?\nHost:   .*)*\r?\nHost:   m_SoftCurrencyText: " + coins, run);
            Assert.EndsWith("CHARACTER_SELECT", run.Substring(0, run.LastIndexOf(" shows:", StringComparison.Ordinal)));

            // A second start on the same device: a new process, the save kept.
            RestartSingletons();
            string again = Start(0, "--save", m_DataPath);
            Assert.DoesNotContain("GAME_SCENE", again);
            Assert.Contains("Host: coins " + coins + ", crystals 10, fuel 4", again);
        }

        [Fact]
        public void ANewPlayersStoreRefusesACoinPackShortOfCrystalsAndItsUpsellIsAnsweredOnLeaving()
        {
            string walk = Start(0, "--tap", "m_Store", "--tap", "COIN_PACK_1/m_BuyButton", "--tap", "m_CharacterSelect", "--tap", "m_CloseButton");

            Assert.Contains("Host: screen STORE shows:", walk);
            Assert.Contains("Host:   m_Title: 1000 COINS", walk);
            Assert.Contains("Host: screen STARTER_PACK_UPSELL_POPUP", walk);
            Assert.EndsWith("Host: screen CHARACTER_SELECT", walk.Substring(0, walk.LastIndexOf(" shows:", StringComparison.Ordinal)));
            Assert.DoesNotContain("spent", walk);
            Assert.Equal(10, PlayerFunds.GetAmount<HardCurrency>());

            RestartSingletons();
            Assert.Contains("Host: no button m_Nowhere on CHARACTER_SELECT", Start(2, "--tap", "m_Nowhere"));
        }

        [Fact]
        public void LiftingTheSteeringFingerPausesTheRunAndHoldingItAgainResumesIt()
        {
            string run = Start(0, "--tap", "m_BuyButton", "--tap", "m_ActionButton", "--steer", "0.5,-@5,0.5@8", "--seconds", "12");

            int paused = run.IndexOf("Host: the run is paused", StringComparison.Ordinal);
            Assert.True(paused > 0);
            Assert.Contains("Host:   m_HoldPlayTexts0: PAUSE_HOLDPLAY", run.Substring(paused));
            Assert.True(run.IndexOf("Host: the run goes on", StringComparison.Ordinal) > paused);
        }
    }
}
