/*
 * Gameplay tests that start from the lobby. Each test starts a mode by clicking its card, then
 * acts through tile clicks, item buttons and the pause or result screens. Each checks both the
 * printed screen and the live flow state reached through Bootstrap.Flow. Tiles to click come from
 * ClickPair and UnlinkedPair, so no test depends on a fixed board layout. Text and TileNames pick
 * single values out of a screen dump.
 */
using System.Linq;
using DevilLink2.Core;
using DevilLink2.Gameplay;
using Xunit;

namespace DevilLink2.Tests
{
    public sealed class PlayTests : HostSession
    {
        /// <summary>
        /// Returns the quoted part of the matching line with its quotes, e.g. a line ending in
        /// Timer "∞" gives "∞"; null when no line matches.
        /// </summary>
        static string Text(string screen, string pathEnd) { var line = Line(screen, pathEnd); return line?.Substring(line.IndexOf('"')); }
        /// <summary>
        /// Keeps the Label lines of board tiles and takes the second-to-last path segment, so
        /// ".../BoardRoot/Tile_3_0_1/Label" yields "Tile_3_0_1"; the order follows the screen dump,
        /// which the shuffle test compares.
        /// </summary>
        string[] TileNames() => Screen().Split('\n').Where(l => l.Contains("/BoardRoot/Tile_") && l.Contains("/Label ")).Select(l => l.Split(' ')[0].Split('/').Reverse().Skip(1).First()).ToArray();

        [Fact]
        public void ModesShowTheirBoardTimerAndItems()
        {
            ToLobby();
            Do("click ZenCard");
            string zen = Screen();
            Assert.Contains("\"ZEN MODE\\nLEVEL 1 / 20\"", zen);
            Assert.Equal("\"∞\"", Text(zen, "GameplayScreen/Timer"));
            Assert.Equal(48, TileNames().Length);
            Assert.Contains("HintButton/Label \"HINT\\n1\"", zen);
            Do("click DevilLink2GameplayScreen/Lobby");
            Do("click TimeAttackCard");
            string timed = Screen();
            Assert.Contains("\"TIME ATTACK\\nLEVEL 1 / 20\"", timed);
            // Time Attack's clock is expected between 01:00 and 02:59 at the start.
            Assert.Matches("^\"0[12]:[0-5][0-9]\"$", Text(timed, "GameplayScreen/Timer"));
            Assert.Contains("GameplayScreen/Pairs \"PAIRS LEFT  24\"", timed);
        }

        [Fact]
        public void MatchesScoreAndComboWhileAnUnlinkedPairCostsTime()
        {
            ToLobby();
            Do("click TimeAttackCard");
            // Two matches in a row take the pairs from 24 to 22 and the combo to ×2.
            Assert.True(ClickPair()); Assert.True(ClickPair());
            string after = Screen();
            Assert.Contains("PAIRS LEFT  22", after);
            Assert.Contains("COMBO  ×2", after);
            Assert.DoesNotContain("SCORE  0\"", after);
            var pair = UnlinkedPair();
            // Reads the clock from the runtime, since the printed timer shows only whole seconds.
            double before = Bootstrap.Flow.Runtime.Timer.RemainingTime;
            Do("click " + TileName(pair.a)); Do("click " + TileName(pair.b));
            // The miss must cut more than 3 seconds while the pair count stays at 22.
            Assert.True(Bootstrap.Flow.Runtime.Timer.RemainingTime < before - 3);
            Assert.Contains("PAIRS LEFT  22", Screen());
        }

        [Fact]
        public void HintShuffleAndTimeItemsEachUseOne()
        {
            // Seeds 5000 coins, one hint and one shuffle; the time item is bought in the shop, so
            // each of the three buttons has one use.
            PrepareSave("{\"SchemaVersion\":4,\"Coins\":5000,\"HintCount\":1,\"ShuffleCount\":1}");
            ToLobby();
            Do("click ShopEntry"); Do("click Items/ItemTime/Buy"); Do("click Close");
            Do("click TimeAttackCard");
            Do("click HintButton");
            string hinted = Screen();
            Assert.Contains("CONNECT THE HIGHLIGHTED PAIR", hinted);
            Assert.Contains("HintButton/Label \"HINT\\n0\"", hinted);
            var names = TileNames();
            Do("click ShuffleButton");
            Assert.Contains("BOARD SHUFFLED", Screen());
            // Shuffling must change the order of tile names in the dump.
            Assert.NotEqual(names, TileNames());
            double before = Bootstrap.Flow.Runtime.Timer.RemainingTime;
            Do("click TimeButton");
            string timed = Screen();
            Assert.Contains("TimeButton/Label \"+30 SECONDS\\n0\"", timed);
            // More than 25 seconds are expected to be gained, the label then reads "+30 SECONDS"
            // with 0 left, and the button takes no input.
            Assert.True(Bootstrap.Flow.Runtime.Timer.RemainingTime > before + 25);
            Assert.Contains("TimeButton [button] no input", timed);
        }

        [Fact]
        public void PauseResumesRestartsAndLeaves()
        {
            ToLobby();
            Do("click ClassicCard");
            // One pair is matched so that the later restart visibly resets the board to 16 pairs.
            ClickPair();
            Do("click PauseButton");
            Assert.Equal(GameFlowState.Paused, Bootstrap.Flow.State);
            Do("click PauseScreen/Card/Face/Resume");
            Assert.Equal(GameFlowState.Running, Bootstrap.Flow.State);
            Do("click PauseButton"); Do("click PauseScreen/Card/Face/Restart");
            Assert.Contains("PAIRS LEFT  16", Screen());
            Do("click PauseButton"); Do("click PauseScreen/Card/Face/Lobby");
            Assert.Contains("LobbyScreen/ClassicCard [button] takes input", Screen());
        }

        [Fact]
        public void ClearingClassicLevelOneRewardsAndIsSaved()
        {
            ToLobby();
            Do("click ClassicCard");
            // Matches pairs until the move finder sees none; the test expects that to clear the
            // level.
            while (ClickPair()) { }
            string result = Screen();
            Assert.Contains("Heading \"LEVEL CLEARED\\nCLASSIC / 1\"", result);
            Assert.Contains("Rewards \"+1,000 COINS  /  +1 SPIN TICKET\"", result);
            // While the result is shown, the gameplay Lobby button is disabled.
            Assert.Contains("GameplayScreen/Lobby [button] no input", result);
            Do("click ResultScreen/Card/Face/Next");
            Assert.Contains("\"CLASSIC\\nLEVEL 2 / 20\"", Screen());
            Do("click DevilLink2GameplayScreen/Lobby");
            // Restarting the host shows the reward reached player.json: 2,000 starting coins plus
            // 1,000 gives 3,000, along with one ticket and level 2.
            Quit(); ToLobby();
            string lobby = Screen();
            Assert.Contains("CoinsValue \"3,000\"", lobby);
            Assert.Contains("TicketsValue \"1\"", lobby);
            Assert.Contains("ClassicCard/Progress \"LEVEL 2 / 20\\nCLEARED 1/20\"", lobby);
        }

        [Fact]
        public void TimeAttackIsLostWhenTimeRunsOut()
        {
            ToLobby();
            Do("click TimeAttackCard");
            var pair = UnlinkedPair();
            // Each click on the other tile of an unlinked equal pair costs 3 seconds.
            for (int i = 0; i < 60 && Bootstrap.Flow.State == GameFlowState.Running; i++) Do("click " + TileName(i % 2 == 0 ? pair.a : pair.b));
            string result = Screen();
            Assert.Equal(GameFlowState.Defeat, Bootstrap.Flow.State);
            Assert.Contains("ResultScreen/Card/Face/Heading", result);
            // A defeat offers Retry but no Next button at all.
            Assert.Null(Line(result, "ResultScreen/Card/Face/Next"));
            Assert.Contains("ResultScreen/Card/Face/Retry [button] takes input", result);
        }

        [Fact]
        public void ShopOpensWhileAGameRuns()
        {
            ToLobby();
            Do("click ClassicCard");
            // The gameplay screen has its own shop entry path, separate from the lobby's.
            Do("click DevilLink2GameplayScreen/ShopEntry");
            Assert.Contains("Items/ItemHint/Buy [button] takes input", Screen());
        }

        [Fact]
        public void BoardDemoInAnotherSceneStartsClassicByItself()
        {
            // Launched straight into the demo scene without the lobby, the bootstrap starts
            // Classic on its own.
            Launch("Assets/Demo/BoardDemo.unity");
            Assert.Equal(GameMode.Classic, Bootstrap.Flow.Runtime.Session.Mode);
            Assert.True(ClickPair());
            // One match leaves 30 tiles, i.e. 15 pairs, so the demo board starts with 16 pairs.
            Assert.Equal(15, Bootstrap.Session.Board.RemainingTileCount / 2);
        }
    }
}
