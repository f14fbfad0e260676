/*
 * Lobby pop-up tests for the shop, daily check-in, wheel, profile, settings and help. Each pop-up
 * is opened through Open, which clicks an entry and waits half a second before reading the screen.
 * Several tests seed player.json through ToLobby. Lobby quits and starts the host again, so the
 * final lobby values show a change was saved and not only shown.
 */
using Xunit;

namespace DevilLink2.Tests
{
    public sealed class PopupTests : HostSession
    {
        /// <summary>Opens a pop-up and waits out its opening transition, as a player does.</summary>
        string Open(string entry) { Do("click " + entry); Do("wait 0.5"); return Screen(); }
        string Lobby() { Quit(); ToLobby(); return Screen(); }

        [Fact]
        public void ShopSellsRefusesAndRecords()
        {
            // ShuffleCount at int.MaxValue puts that item at its cap; with 4,500 coins one hint at
            // 2,000 is affordable, leaving 2,500.
            ToLobby("{\"SchemaVersion\":4,\"Coins\":4500,\"ShuffleCount\":2147483647}");
            Open("ShopEntry");
            Do("click Items/ItemHint/Buy");
            string bought = Screen();
            Assert.Contains("Face/Balance \"2,500\"", bought);
            // With no HintCount in the seeded save, the stock reads OWNED 2 after one purchase.
            Assert.Contains("ItemHint/Stock \"OWNED 2\"", bought);
            Assert.Contains("PURCHASED +1", bought);
            Do("click Items/ItemTime/Buy");
            // The time item costs more than the 2,500 left.
            Assert.Contains("NOT ENOUGH COINS", Screen());
            Do("click Items/ItemShuffle/Buy");
            // Shuffle is at its cap yet refused for coins, while the cap test below gets INVENTORY
            // FULL with enough coins, so the coin check is the one reported first.
            Assert.Contains("NOT ENOUGH COINS", Screen());
            Do("click RecordsTab");
            string records = Screen();
            // The records tab totals the single 2,000 purchase.
            Assert.Contains("SPENT  -2,000", records);
            Assert.Contains("EXPENSE -2,000", records);
            Do("click Close");
            Assert.Contains("CoinsValue \"2,500\"", Lobby());
        }

        [Fact]
        public void ShopSaysInventoryFullAtTheCap()
        {
            ToLobby("{\"SchemaVersion\":4,\"Coins\":9000,\"TimeCount\":2147483647}");
            // The coin display opens the same shop; 9,000 coins is enough, so only the cap can
            // refuse the time item.
            Open("CoinDisplay");
            Do("click Items/ItemTime/Buy");
            Assert.Contains("INVENTORY FULL", Screen());
        }

        [Fact]
        public void DailyCheckInClaimsOncePerDay()
        {
            ToLobby();
            string days = Open("DailyEntry");
            Assert.Contains("Day1/Status \"AVAILABLE\"", days);
            Assert.Contains("Day2/Status \"LOCKED\"", days);
            Do("click Claim");
            string claimed = Screen();
            Assert.Contains("Day1/Status \"✓ CLAIMED\"", claimed);
            Assert.Contains("Day2/Status \"NEXT\"", claimed);
            Assert.Contains("Face/Claim [button] no input", claimed);
            // Day 1 adds 300 coins to the starting 2,000.
            Assert.Contains("COINS 2,300", claimed);
            Do("click Close");
            Assert.Contains("CoinsValue \"2,300\"", Lobby());
            // After a restart on the same day, Claim stays disabled.
            Assert.Contains("Face/Claim [button] no input", Open("DailyEntry"));
        }

        [Fact]
        public void WheelSpinsOnceFreeThenRefuses()
        {
            ToLobby();
            Assert.Contains("FREE SPIN AVAILABLE | TICKETS 0", Open("WheelEntry"));
            Do("click Spin");
            // Waits out the spin before the reward card is read.
            Do("wait 2.5");
            string won = Screen();
            Assert.Contains("RewardResult/RewardCard/ContentRoot/OriginalContent/Reward \"YOU WON!", won);
            Do("click Confirm");
            // The free spin is spent and no tickets were earned, so the next Spin is refused.
            Assert.Contains("FREE SPIN USED | TICKETS 0", Screen());
            Do("click Spin");
            Assert.Contains("No spins left", Screen());
        }

        [Fact]
        public void ProfileRefusesABadNicknameSavesAGoodOneAndChangesAvatar()
        {
            ToLobby();
            Open("ProfileEntry");
            Do("click EditNickname"); Do("wait 0.5");
            Do("type Input 9lives");
            string refused = Screen();
            // A nickname starting with a digit shows this message and disables Save; the valid
            // name typed next lets Save go through.
            Assert.Contains("\"The first character must be an English letter.\"", refused);
            Assert.Contains("OriginalContent/Save [button] no input", refused);
            Do("type Input DevilKing");
            Do("click Save");
            Assert.Contains("Face/Nickname \"DevilKing\"", Screen());
            Do("click ChangeAvatar"); Do("wait 0.5");
            // Cancel discards the picked avatar, leaving GEM; Confirm below applies ROCKET.
            Do("click rocket"); Do("click Cancel");
            Assert.Contains("AvatarName \"GEM\"", Screen());
            Do("click ChangeAvatar"); Do("wait 0.5");
            Do("click rocket"); Do("click Confirm");
            Assert.Contains("AvatarName \"ROCKET\"", Screen());
            Do("click Close");
            string lobby = Lobby();
            Assert.Contains("NicknamePlaceholder \"DevilKing\"", lobby);
            Assert.Contains("AvatarMark \"ROCKET\"", lobby);
        }

        [Fact]
        public void SettingsToggleAudioResetAndShowLegal()
        {
            // Non-default coins and Classic progress let the reset show up as a return to 2,000
            // coins and level 1.
            ToLobby("{\"SchemaVersion\":4,\"Coins\":7777,\"ClassicProgress\":3}");
            Open("SettingsEntry");
            Do("click Music");
            Assert.Contains("Music/Label \"MUSIC     OFF\"", Screen());
            Assert.False(Presentation.AudioManager.Instance.MusicEnabled);
            Do("slide SfxVolume 0.8");
            // Compared to three decimal places, since the volume is a float.
            Assert.Equal(0.8f, Presentation.AudioManager.Instance.SfxVolume, 3);
            // Cancelling the reset leaves the 7,777 coins.
            Do("click Reset"); Do("click CancelReset");
            Assert.Contains("CoinsValue \"7,777\"", Screen());
            Do("click Terms");
            Assert.Contains("\"TERMS OF SERVICE\"", Screen());
            Do("click Back");
            // Confirming the reset restores the defaults on screen and, after the restart, in the
            // save.
            Do("click Reset"); Do("click ConfirmReset");
            string reset = Screen();
            Assert.Contains("CoinsValue \"2,000\"", reset);
            Assert.Contains("ClassicCard/Progress \"LEVEL 1 / 20\\nCLEARED 0/20\"", reset);
            Assert.Contains("CoinsValue \"2,000\"", Lobby());
        }

        [Fact]
        public void HelpShowsHowToAndTogglesAnswers()
        {
            ToLobby();
            string help = Open("HelpEntry");
            Assert.Contains("FAQ3/State \"+\"", help);
            // FAQ3 shows "+" while collapsed; each click toggles whether its Answer object is
            // listed.
            Do("click FAQ3");
            Assert.Contains("FAQ3/Answer", Screen());
            Do("click FAQ3");
            Assert.DoesNotContain("FAQ3/Answer", Screen());
            Do("click HowTo"); Do("wait 0.5");
            Assert.Contains("HowTo", Screen());
            Do("click Back");
            Do("click Close"); Do("wait 0.5");
            Assert.Contains("LobbyScreen/HelpEntry [button] takes input", Screen());
        }
    }
}
