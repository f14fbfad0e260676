/*
 * Exercises the game rules and the save layer, with test clocks in place of real time.
 * GameLogicTests drive a GameFlowController through clicks and manual clock steps. They check
 * rewards, penalties, item use, the shop, daily and wheel rewards and nickname rules against a
 * fresh PlayerEconomy. PersistenceTests build a SavedPlayer over file storage in a unique temp
 * folder, win a Classic level through the shared PlayToEnd helper, and reopen the folder to check
 * what was written, migrated, recovered or refused.
 */
using System;
using System.IO;
using DevilLink2.Core;
using DevilLink2.Gameplay;
using DevilLink2.Interaction;
using DevilLink2.Persistence;
using Xunit;

namespace DevilLink2.Tests
{
    /// <summary>
    /// Monotonic time moves only when a test adds to Seconds, so timers advance by exactly the
    /// steps the tests choose.
    /// </summary>
    sealed class ManualClock : IMonotonicClock { public double Seconds { get; set; } }
    /// <summary>
    /// UTC time stays fixed until a test sets it, which lets the reward checks move the day forward
    /// or back at will.
    /// </summary>
    sealed class FixedUtcClock : IUtcClock { public DateTimeOffset UtcNow { get; set; } = new DateTimeOffset(2026, 12, 13, 9, 0, 0, TimeSpan.Zero); }

    public class GameLogicTests
    {
        readonly ManualClock clock = new ManualClock();

        /// <summary>
        /// Loops while the game is running and a legal pair exists. The first click must select and
        /// the second must match, then a quarter-second step and Update let the match resolve
        /// before the next search. The loop ends once the state leaves Running or no move is found.
        /// </summary>
        internal static void PlayToEnd(GameFlowController flow, ManualClock clock)
        {
            var finder = new BoardMoveFinder();
            while (flow.State == GameFlowState.Running && finder.TryFindMove(flow.Runtime.Session.Board, out var move))
            {
                Assert.Equal(TileClickResult.Selected, flow.Click(move.First.Row, move.First.Column));
                Assert.Equal(TileClickResult.Matched, flow.Click(move.Second.Row, move.Second.Column));
                clock.Seconds += 0.25; flow.Update();
            }
        }

        GameFlowController Start(GameMode mode, PlayerEconomy economy, ModeProgress progress = null)
        {
            // A missing progress gets a fresh ModeProgress, and the shared manual clock is passed
            // in so the test can step its time.
            var flow = new GameFlowController(mode, progress ?? new ModeProgress(), economy, clock);
            Assert.True(flow.Start());
            return flow;
        }

        [Fact]
        public void ClearingTheBoardWinsRewardAndProgress()
        {
            var economy = new PlayerEconomy(); var progress = new ModeProgress();
            var flow = Start(GameMode.Classic, economy, progress);
            GameResult settled = null; flow.Settled += r => settled = r;
            PlayToEnd(flow, clock);
            Assert.Equal(GameFlowState.Victory, flow.State);
            Assert.Equal(GameOutcome.Victory, settled.Outcome);
            Assert.True(settled.FinalScore > 0);
            // The defeat test shows starting coins of 2000, so a Classic win here pays 1000 coins
            // plus one spin ticket.
            Assert.Equal(3000, economy.Coins);
            Assert.Equal(1, economy.SpinTickets);
            Assert.Equal(1, progress.GetHighestCleared(GameMode.Classic));
            Assert.True(flow.NextLevel());
            // After a win, NextLevel moves the same controller on to level 2.
            Assert.Equal(2, flow.Runtime.Session.Definition.Level);
        }

        [Fact]
        public void EqualTilesWithoutALinkAreInvalidAndCostTime()
        {
            var flow = Start(GameMode.TimeAttack, new PlayerEconomy());
            var board = flow.Runtime.Session.Board; var paths = new LinkPathFinder();
            // Walks every unordered pair of cells by row-major index; for example, index 13 on an
            // 8-column board is row 1, column 5.
            for (int a = 0; a < board.Rows * board.Columns; a++) for (int b = a + 1; b < board.Rows * board.Columns; b++)
            {
                Tile first = board.GetTile(a / board.Columns, a % board.Columns), second = board.GetTile(b / board.Columns, b % board.Columns);
                // Keeps only pairs with the same symbol that the path finder cannot link, since
                // those are the pairs that must be rejected.
                if (first.Symbol != second.Symbol || paths.TryFindPath(board, first.Position, second.Position, out _)) continue;
                double before = flow.Runtime.Timer.RemainingTime;
                flow.Click(first.Row, first.Column);
                Assert.Equal(TileClickResult.InvalidLink, flow.Click(second.Row, second.Column));
                // A rejected link costs time but removes no tile.
                Assert.True(flow.Runtime.Timer.RemainingTime < before);
                Assert.Equal(board.Rows * board.Columns, board.RemainingTileCount);
                return;
            }
            // Reached only if the dealt board holds no equal pair without a link.
            Assert.Fail("no unlinkable equal pair on the board");
        }

        [Fact]
        public void ItemsAreSpentOnlyWhenTheyWork()
        {
            // One of each item, so each item works once and a second use runs out.
            var economy = new PlayerEconomy(inventory: new ItemInventory(1, 1, 1));
            var flow = Start(GameMode.TimeAttack, economy);
            HintInfo shown = null; flow.Items.HintRequested += h => shown = h;
            Assert.True(flow.Items.TryUseHint().Succeeded);
            Assert.NotNull(shown);
            // The first hint spent the only one, so a second hint reports an empty inventory.
            Assert.Equal(ItemUseStatus.InsufficientInventory, flow.Items.TryUseHint().Status);
            Assert.True(flow.Items.TryUseShuffle().Succeeded);
            Assert.Equal(0, economy.Inventory.GetCount(ItemType.Shuffle));
            double before = flow.Runtime.Timer.RemainingTime;
            Assert.True(flow.Items.TryUseTime().Succeeded);
            // A time item adds 30 seconds, compared to three decimal places.
            Assert.Equal(before + 30, flow.Runtime.Timer.RemainingTime, 3);
            Assert.Equal(0, economy.Inventory.GetCount(ItemType.Time));
            var zen = Start(GameMode.Zen, new PlayerEconomy(inventory: new ItemInventory(1, 1, 1)));
            // In Zen mode the time item is refused as unsupported.
            Assert.Equal(ItemUseStatus.UnsupportedMode, zen.Items.TryUseTime().Status);
        }

        [Fact]
        public void TimeAttackIsLostWhenTimeRunsOut()
        {
            var economy = new PlayerEconomy();
            var flow = Start(GameMode.TimeAttack, economy);
            GameResult settled = null; flow.Settled += r => settled = r;
            // Stepping 121 seconds before a single Update runs the TimeAttack timer out.
            clock.Seconds += 121; flow.Update();
            Assert.Equal(GameFlowState.Defeat, flow.State);
            Assert.Equal(GameOutcome.Defeat, settled.Outcome);
            Assert.Equal(0, settled.CoinReward);
            // A defeat pays nothing, so the 2000 starting coins are unchanged.
            Assert.Equal(2000, economy.Coins);
            Assert.False(flow.NextLevel());
        }

        [Fact]
        public void ShopSellsOnlyWhatCoinsCover()
        {
            // With 4000 coins, a hint costs 2000, and the 2000 left over do not cover a shuffle.
            var economy = new PlayerEconomy(4000); var shop = new ShopService(economy);
            Assert.Equal(PurchaseStatus.Success, shop.TryBuy(ItemType.Hint, Guid.NewGuid()));
            Assert.Equal(2000, economy.Coins);
            // The count goes from the single default hint to two.
            Assert.Equal(2, economy.Inventory.GetCount(ItemType.Hint));
            Assert.Equal(PurchaseStatus.InsufficientCoins, shop.TryBuy(ItemType.Shuffle, Guid.NewGuid()));
            Assert.Equal(1, economy.Inventory.GetCount(ItemType.Shuffle));
            // Only the successful purchase is booked as an expense.
            Assert.Equal(2000m, economy.Ledger.Expenses);
        }

        [Fact]
        public void DailyCheckInOncePerUtcDay()
        {
            var utc = new FixedUtcClock(); var economy = new PlayerEconomy(clock: utc); var checkIn = new DailyCheckInService(economy);
            Assert.True(checkIn.TryClaimDailyReward(Guid.NewGuid()).Succeeded);
            Assert.Equal(RewardStatus.AlreadyClaimed, checkIn.GetCheckInStatus().Status);
            Assert.Equal(RewardStatus.AlreadyClaimed, checkIn.TryClaimDailyReward(Guid.NewGuid()).Status);
            // Moving the clock two days back from the claim is reported as a rollback, not as a
            // reward that is due.
            utc.UtcNow = utc.UtcNow.AddDays(-2);
            Assert.Equal(RewardStatus.ClockRolledBack, checkIn.GetCheckInStatus().Status);
        }

        [Fact]
        public void WheelGivesOneFreeSpinThenNeedsTickets()
        {
            // A seeded Random keeps the spin result the same on every run.
            var economy = new PlayerEconomy(clock: new FixedUtcClock()); var wheel = new LuckyWheelService(economy, new Random(1));
            Assert.True(wheel.GetWheelStatus().HasFreeSpin);
            // The free spin is used up here, and with no tickets both the status and a second spin
            // report InsufficientTickets.
            Assert.True(wheel.TrySpin(Guid.NewGuid()).Succeeded);
            Assert.Equal(RewardStatus.InsufficientTickets, wheel.GetWheelStatus().Status);
            Assert.Equal(RewardStatus.InsufficientTickets, wheel.TrySpin(Guid.NewGuid()).Status);
        }

        [Fact]
        public void NicknameRules()
        {
            // Rejected names are too short, start with a digit, contain a space, or are Admin;
            // letters with digits, an underscore and a hyphen pass.
            Assert.NotNull(PlayerProfile.NicknameError("ab"));
            Assert.NotNull(PlayerProfile.NicknameError("9lives"));
            Assert.NotNull(PlayerProfile.NicknameError("bad name"));
            Assert.NotNull(PlayerProfile.NicknameError("Admin"));
            Assert.Null(PlayerProfile.NicknameError("Devil_Link-2"));
        }
    }

    public sealed class PersistenceTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance keeps each test's save files apart, and Dispose
        /// deletes it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "dl2-" + Guid.NewGuid().ToString("N"));
        string PrimaryPath => Path.Combine(dir, LocalSaveService.PrimaryName);
        string BackupPath => Path.Combine(dir, LocalSaveService.BackupName);
        /// <summary>
        /// Each call opens a new SavedPlayer over the same folder, so a second Open reads what the
        /// first one wrote.
        /// </summary>
        SavedPlayer Open() => new SavedPlayer(new LocalSaveService(new FileSaveStorage(dir, false)));
        public void Dispose() { if (Directory.Exists(dir)) Directory.Delete(dir, true); }

        void WinClassicLevel(SavedPlayer player)
        {
            var clock = new ManualClock(); var flow = player.CreateFlow(GameMode.Classic, clock);
            flow.Start(); GameLogicTests.PlayToEnd(flow, clock);
            Assert.Equal(GameFlowState.Victory, flow.State);
        }

        [Fact]
        public void VictoryIsSavedAndLoadedAgain()
        {
            // An empty folder loads from defaults; the second Open must then find the win in the
            // primary file.
            using (var player = Open()) { Assert.Equal(SaveLoadSource.Defaults, player.LoadResult.Source); WinClassicLevel(player); }
            using (var again = Open())
            {
                Assert.Equal(SaveLoadSource.Primary, again.LoadResult.Source);
                Assert.Equal(3000, again.Economy.Coins);
                Assert.Equal(1, again.Progress.GetHighestCleared(GameMode.Classic));
            }
        }

        [Fact]
        public void CorruptPrimaryIsServedFromTheBackupAndRewritten()
        {
            // The backup must hold the won state, because the coins still read 3000 once the
            // primary is broken.
            using (var player = Open()) { WinClassicLevel(player); Assert.Null(player.UpdateProfile("Rewritten", "gem")); }
            File.WriteAllText(PrimaryPath, "{ not json");
            using (var player = Open())
            {
                Assert.Equal(SaveLoadSource.Backup, player.LoadResult.Source);
                // Loading from the backup also rewrites the primary, so the next Open reads the
                // primary again.
                Assert.True(player.LoadResult.WasRewritten);
                Assert.Equal(3000, player.Economy.Coins);
            }
            Assert.StartsWith("{", File.ReadAllText(PrimaryPath).Trim());
            Assert.Equal(SaveLoadSource.Primary, Open().LoadResult.Source);
        }

        [Fact]
        public void UnreadableSavesWithoutBackupRefuseToLoad()
        {
            Directory.CreateDirectory(dir); File.WriteAllText(PrimaryPath, "null");
            // A primary that parses to null with no backup throws instead of falling back to
            // defaults, and the file is left as it was.
            Assert.Throws<SaveFormatException>(() => Open());
            Assert.Equal("null", File.ReadAllText(PrimaryPath));
        }

        [Fact]
        public void VersionOneSaveIsMigrated()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(PrimaryPath, "{\"SchemaVersion\":1,\"Nickname\":\"Oldie\",\"Coins\":777,\"ClassicProgress\":3,\"HintCount\":9}");
            using (var player = Open())
            {
                Assert.True(player.LoadResult.WasRewritten);
                Assert.Equal(777, player.Economy.Coins);
                Assert.Equal(3, player.Progress.GetHighestCleared(GameMode.Classic));
                // Coins and Classic progress carry over, but the hint count comes back as 1 and
                // the nickname as LuckyPlayer. The file is then rewritten as schema 4.
                Assert.Equal(1, player.Economy.Inventory.GetCount(ItemType.Hint));
                Assert.Equal("LuckyPlayer", player.Profile.Nickname);
            }
            Assert.Contains("\"SchemaVersion\": 4", File.ReadAllText(PrimaryPath));
        }

        [Fact]
        public void NewerVersionIsRefusedAndLeftUntouched()
        {
            Directory.CreateDirectory(dir);
            const string newer = "{\"SchemaVersion\":9,\"Coins\":5}";
            File.WriteAllText(PrimaryPath, newer); File.WriteAllText(BackupPath, newer);
            // A newer schema is refused both on load and on save, and neither file is touched.
            Assert.Throws<UnsupportedSaveVersionException>(() => Open());
            Assert.Throws<UnsupportedSaveVersionException>(() => new LocalSaveService(new FileSaveStorage(dir, false)).Save(new SaveData()));
            Assert.Equal(newer, File.ReadAllText(PrimaryPath));
            Assert.Equal(newer, File.ReadAllText(BackupPath));
        }

        [Fact]
        public void ResetRestoresDefaultsAndDropsTheBackup()
        {
            using (var player = Open())
            {
                WinClassicLevel(player); Assert.Null(player.UpdateProfile("Keeper", "gem"));
                // Reset restores the default coins and progress in the live player.
                player.ResetSaveData();
                Assert.Equal(2000, player.Economy.Coins);
                Assert.Equal(0, player.Progress.GetHighestCleared(GameMode.Classic));
            }
            // The backup file is removed, and the next Open sees the default nickname and coins
            // again.
            Assert.False(File.Exists(BackupPath));
            using (var again = Open()) { Assert.Equal("LuckyPlayer", again.Profile.Nickname); Assert.Equal(2000, again.Economy.Coins); }
        }
    }
}
