/*
 * Base class for the integration tests. Each test instance gets a fresh temporary data folder and
 * starts the game through GameHost, which writes to a shared StringWriter. Tests drive the game
 * only with text commands such as "click", "wait" and "screen". Do returns just the text one
 * command added, so each assertion sees one command's output. Helpers read the live board through
 * the scene's BoardDemoBootstrap to find a linkable pair or an unlinked equal pair, and turn tiles
 * into the object names the host accepts. The assembly attribute runs tests one at a time, which
 * the scene-wide FindObjectOfType lookups rely on.
 */
using System;
using System.IO;
using System.Linq;
using DevilLink2.Core;
using DevilLink2.Host;
using DevilLink2.Presentation;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DevilLink2.Tests
{
    /// <summary>The game as the host starts it, driven by the host's own commands.</summary>
    public abstract class HostSession : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder named with a
        /// dashless GUID; SaveDir is the DevilLink2 subfolder inside it, where player.json lives.
        /// </summary>
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "dl2-host-" + Guid.NewGuid().ToString("N"));
        protected string SaveDir => Path.Combine(DataDir, "DevilLink2");
        readonly StringWriter output = new StringWriter();
        protected GameHost Host { get; private set; }

        /// <summary>
        /// Writes raw text as player.json before launch, so a test can seed any JSON, including
        /// invalid or newer-schema saves.
        /// </summary>
        protected void PrepareSave(string json) { Directory.CreateDirectory(SaveDir); File.WriteAllText(Path.Combine(SaveDir, "player.json"), json); }
        protected void Launch(string scene = GameHost.MainScenePath) => Host = GameHost.Start(scene, DataDir, output);
        /// <summary>Runs a command and returns what the host printed for it.</summary>
        protected string Do(string command)
        {
            // The writer only grows, so recording its length first and taking the substring from
            // there gives exactly what this command printed; e.g. 500 characters before and 540
            // after returns the last 40.
            int start = output.GetStringBuilder().Length;
            Host.Execute(command);
            return output.ToString().Substring(start);
        }
        protected string Screen() => Do("screen");
        /// <summary>
        /// Seeding is optional; with null the host starts from whatever save is already in the
        /// folder.
        /// </summary>
        protected void ToLobby(string save = null) { if (save != null) PrepareSave(save); Launch(); Do("click StartButton"); }
        protected void Relaunch() { Quit(); Launch(); }
        /// <summary>
        /// Does nothing when no host is running, so Relaunch and Dispose can call it after a test
        /// has already quit.
        /// </summary>
        protected void Quit() { if (Host == null) return; Host.Quit(); Host = null; }
        protected BoardDemoBootstrap Bootstrap => UnityEngine.Object.FindObjectOfType<BoardDemoBootstrap>();
        /// <summary>
        /// Matches on the first space-separated token of each line, the object path, so
        /// "ResultScreen/Card/Face/Next" finds that object's line; returns null when no path ends
        /// that way.
        /// </summary>
        protected static string Line(string screen, string pathEnd) => screen.Split('\n').FirstOrDefault(l => l.Split(' ')[0].EndsWith(pathEnd));
        /// <summary>Clicks the first linkable pair that the game's own move finder sees.</summary>
        protected bool ClickPair()
        {
            var board = Bootstrap.Session.Board;
            // False when the finder sees no move, which is how callers looping on ClickPair stop.
            if (!new BoardMoveFinder().TryFindMove(board, out var move)) return false;
            // Each click must report "clicked", so a refused click fails the test here rather than
            // later.
            Assert.Contains("clicked", Do("click " + TileName(move.First)));
            Assert.Contains("clicked", Do("click " + TileName(move.Second)));
            return true;
        }
        /// <summary>Two equal tiles on the board that no path of at most two turns links.</summary>
        protected (Tile a, Tile b) UnlinkedPair()
        {
            var board = Bootstrap.Session.Board; var paths = new LinkPathFinder();
            // Walks every cell in row-major order, index i giving row i / Columns and column i %
            // Columns (with 8 columns, i = 13 is row 1, column 5), and drops empty cells.
            var tiles = Enumerable.Range(0, board.Rows * board.Columns).Select(i => board.GetTile(i / board.Columns, i % board.Columns)).Where(t => t != null).ToList();
            // Requiring b.Id > a.Id considers each unordered pair once and never pairs a tile with
            // itself; First throws if the board holds no such pair.
            return tiles.SelectMany(a => tiles.Where(b => b.Id > a.Id && b.Symbol == a.Symbol && !paths.TryFindPath(board, a.Position, b.Position, out _)).Select(b => (a, b))).First();
        }
        /// <summary>
        /// Builds the scene object name, e.g. a tile with Id 7 at row 2, column 3 is "Tile_7_2_3".
        /// </summary>
        protected static string TileName(Tile tile) => "Tile_" + tile.Id + "_" + tile.Row + "_" + tile.Column;
        /// <summary>
        /// Quits first, then removes the whole temporary folder recursively.
        /// </summary>
        public virtual void Dispose() { Quit(); if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true); }
    }

    public sealed class StartTests : HostSession
    {
        [Fact]
        public void StartReachesTheLobbyAndSavesForTheNextStart()
        {
            Launch();
            // Before the click only the start screen's button is expected.
            Assert.Contains("StartScreen/StartButton [button] takes input", Screen());
            Assert.Contains("clicked", Do("click StartButton"));
            // Waits one second before reading the lobby.
            Do("wait 1");
            string lobby = Screen();
            Assert.Contains("LobbyScreen/CoinsValue \"2,000\"", lobby);
            Assert.Contains("LobbyScreen/TicketsValue \"0\"", lobby);
            Assert.Contains("LobbyScreen/NicknamePlaceholder \"LuckyPlayer\"", lobby);
            Assert.Contains("ClassicCard/ModeName \"CLASSIC\"", lobby);
            Assert.Contains("ZenCard/Progress \"LEVEL 1 / 20\\nCLEARED 0/20\"", lobby);
            Assert.Contains("LobbyScreen/ShopEntry [button] takes input", lobby);
            Assert.DoesNotContain("StartScreen/StartButton", lobby);
            Assert.Contains("no active object at Nowhere", Do("click Nowhere"));
            Quit();
            string save = Path.Combine(SaveDir, "player.json");
            // Edits the saved coin count on disk; the next start showing 1,234 shows the lobby
            // reads player.json rather than defaults.
            File.WriteAllText(save, File.ReadAllText(save).Replace("\"Coins\": 2000", "\"Coins\": 1234"));
            ToLobby();
            Assert.Contains("LobbyScreen/CoinsValue \"1,234\"", Screen());
            // An owned player handed over again with another bootstrap stays alive.
            var manager = UnityEngine.Object.FindObjectOfType<DevilLink2.UI.UIManager>(); var player = DevilLink2.Persistence.SavedPlayer.CreateMemoryOnly();
            manager.Initialize(player, Bootstrap, true);
            manager.Initialize(player, new GameObject("OtherBootstrap").AddComponent<BoardDemoBootstrap>(), true);
            player.UpdateProfile("Imp", "gem");
        }
    }
}
