/*
 * Tests of save failures at start and during play: unreadable, newer-schema and corrupt
 * player.json files, and a write that cannot finish. Each test seeds files in the save folder
 * before launching. It then checks the overlay or status bar on screen and the exact file contents
 * afterwards.
 */
using System.IO;
using Xunit;

namespace DevilLink2.Tests
{
    public sealed class SaveTroubleTests : HostSession
    {
        string Primary => Path.Combine(SaveDir, "player.json");

        [Fact]
        public void UnreadableSaveOffersRetryTemporaryPlayAndExitWithoutTouchingDisk()
        {
            // Invalid JSON with no backup brings up the SAVE UNAVAILABLE overlay.
            PrepareSave("garbage{");
            Launch();
            string overlay = Screen();
            Assert.Contains("SaveRecovery/RecoveryCard/Heading \"SAVE UNAVAILABLE\"", overlay);
            Assert.Contains("RecoveryCard/PLAY WITHOUT SAVING [button] takes input", overlay);
            Do("click PLAY WITHOUT SAVING"); Do("wait 1"); Do("click StartButton");
            string temporary = Screen();
            Assert.Contains("SaveStatus/Status \"TEMPORARY PLAY · PROGRESS WILL NOT BE SAVED\"", temporary);
            Assert.Contains("CoinsValue \"2,000\"", temporary);
            // Temporary play left the bad file as it was and made no .bak copy.
            Relaunch();
            Assert.Equal("garbage{", File.ReadAllText(Primary));
            Assert.False(File.Exists(Primary + ".bak"));
            // The file is replaced while the overlay is up again, so RETRY reads the new save.
            PrepareSave("{\"SchemaVersion\":4,\"Coins\":4321}");
            Do("click RETRY"); Do("wait 1"); Do("click StartButton");
            Assert.Contains("CoinsValue \"4,321\"", Screen());
            Quit();
            // Schema 5 in both files is refused as incompatible; EXIT sets the host to quitting
            // and neither file is changed.
            PrepareSave("{\"SchemaVersion\":5,\"Coins\":1}");
            File.WriteAllText(Primary + ".bak", "{\"SchemaVersion\":5,\"Coins\":2}");
            Launch();
            Assert.Contains("Heading \"SAVE VERSION INCOMPATIBLE\"", Screen());
            Do("click EXIT");
            Assert.True(Host.Quitting);
            Quit();
            Assert.Equal("{\"SchemaVersion\":5,\"Coins\":1}", File.ReadAllText(Primary));
            Assert.Equal("{\"SchemaVersion\":5,\"Coins\":2}", File.ReadAllText(Primary + ".bak"));
        }

        [Fact]
        public void CorruptPrimaryStartsFromTheBackup()
        {
            PrepareSave("{ broken");
            // With a broken primary, the backup's 3,333 coins are loaded and then written back to
            // player.json.
            File.WriteAllText(Primary + ".bak", "{\"SchemaVersion\":4,\"Coins\":3333}");
            ToLobby();
            Assert.Contains("CoinsValue \"3,333\"", Screen());
            Assert.Contains("\"Coins\": 3333", File.ReadAllText(Primary));
        }

        [Fact]
        public void BlockedSaveShowsTheBarRetriesAndSavesOnTap()
        {
            ToLobby();
            // Root ignores permissions, so a folder where the temporary save file goes blocks the write.
            string block = Primary + ".tmp";
            Directory.CreateDirectory(block);
            Do("click DailyEntry"); Do("wait 0.5"); Do("click Claim");
            // The check-in's save fails, and the bar reports that it is retrying.
            Assert.Contains("SaveStatus/Status \"NOT SAVED · RETRYING\"", Screen());
            // After 24 seconds the bar stops retrying on its own and asks for a tap.
            Do("wait 24");
            Assert.Contains("SaveStatus/Status \"NOT SAVED · TAP TO RETRY\"", Screen());
            Directory.Delete(block);
            // With the block removed, tapping the bar saves: the bar disappears and the file holds
            // the claimed 2,300 coins.
            Do("click SaveStatus");
            Do("wait 0.5");
            Assert.DoesNotContain("SaveStatus", Screen());
            Assert.Contains("\"Coins\": 2300", File.ReadAllText(Primary));
        }
    }
}
