/*
 * Coordinates the UI's three pages (Start, Lobby, Gameplay) and six overlay screens (Help,
 * Settings, Profile, Wheel, Daily, Shop) around one saved player and a board bootstrap. Configure
 * and the Attach methods must supply the screens before Initialize, because Initialize and SetPage
 * use every screen directly. Initialize then binds the screens to the player and subscribes to
 * their requests. Each Open method refuses while any overlay is showing, so at most one is open at
 * a time, and it turns off input on the lobby and gameplay screens until the matching Close runs.
 * Economy changes drive coin and item sounds and refresh every bound screen, and Cleanup reverses
 * all of this when the manager is rebound, disabled or destroyed.
 */
using System;
using System.Collections.Generic;
using DevilLink2.Persistence;
using DevilLink2.Gameplay;
using DevilLink2.Presentation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>
    /// ExecuteAlways makes Unity run OnDisable and OnDestroy, and therefore Cleanup, in edit mode
    /// as well as in play mode.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public sealed class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Last known count for each item type, indexed by the ItemType values 0 to 2;
        /// OnEconomyChanged compares new counts against it to detect that an item was used.
        /// </summary>
        private readonly int[] lastInventory = new int[3];
        /// <summary>
        /// Ledger entry ids that already played their coin sound or already existed when the
        /// economy was subscribed, so each reward sounds once.
        /// </summary>
        private readonly HashSet<Guid> heardCoins = new HashSet<Guid>();

        private SavedPlayer player;
        /// <summary>
        /// The economy that OnEconomyChanged is attached to; RefreshLobby moves the subscription
        /// when player.Economy becomes a different object.
        /// </summary>
        private PlayerEconomy subscribedEconomy;
        private BoardDemoBootstrap bootstrap;
        private ModeSelectionController modes;
        /// <summary>
        /// True when Cleanup should dispose the player; taken from Initialize's ownPlayer argument.
        /// </summary>
        private bool ownsPlayer;
        /// <summary>
        /// Set for the duration of SelectMode, so ShowLobby and a second SelectMode are ignored
        /// while a mode is starting.
        /// </summary>
        private bool navigating;
        /// <summary>
        /// Flow whose StateChanged the open shop listens to; null unless the shop was opened during
        /// gameplay.
        /// </summary>
        private GameFlowController shopFlow;

        public HelpScreen Help { get; private set; }

        public void AttachHelp(HelpScreen help)
        {
            Help = help;
        }

        public void OpenHelp()
        {
            // Help opens only on the lobby page with no overlay showing, Help included, so a
            // repeated request does nothing.
            if (!IsInitialized || CurrentPage != UIPage.Lobby || Shop.IsVisible || Daily.IsVisible || Wheel.IsVisible
                || Profile.IsVisible || Settings.IsVisible || Help.IsVisible) return;
            // Moving the manager and then the screen last in sibling order makes Unity UI draw the
            // screen above its siblings.
            transform.SetAsLastSibling();
            Help.transform.SetAsLastSibling();
            Help.Open();
            // Lobby and gameplay stop taking input while the overlay is up; the Close method turns
            // it back on.
            SetUnderlyingInput(false);
        }

        public void CloseHelp()
        {
            // The return flag is read and cleared before closing, so it applies to this close
            // only.
            var returnToSettings = helpReturnsToSettings;
            helpReturnsToSettings = false;
            if (Help != null) Help.Close();
            SetUnderlyingInput(true);
            if (returnToSettings) OpenSettings();
        }

        /// <summary>
        /// Set by OpenHelpFromSettings, so that closing Help reopens Settings.
        /// </summary>
        private bool helpReturnsToSettings;

        private void OpenHelpFromSettings()
        {
            if (!Settings.IsVisible) return;
            // Settings must close first because OpenHelp refuses while Settings is visible; the
            // flag is set only if Help really opened.
            CloseSettings();
            OpenHelp();
            helpReturnsToSettings = Help.IsVisible;
        }

        public SettingsScreen Settings { get; private set; }

        public void AttachSettings(SettingsScreen settings)
        {
            Settings = settings;
        }

        public void OpenSettings()
        {
            if (!IsInitialized || CurrentPage != UIPage.Lobby || Shop.IsVisible || Daily.IsVisible || Wheel.IsVisible
                || Profile.IsVisible || Settings.IsVisible || (Help != null && Help.IsVisible)) return;
            transform.SetAsLastSibling();
            Settings.transform.SetAsLastSibling();
            Settings.Open();
            SetUnderlyingInput(false);
        }

        public void CloseSettings()
        {
            if (Settings != null) Settings.Close();
            SetUnderlyingInput(true);
        }

        /// <summary>
        /// Set by OpenShopFromSettings, so that CloseShop reopens Settings.
        /// </summary>
        private bool shopReturnsToSettings;

        private void OpenShopFromSettings()
        {
            if (!Settings.IsVisible) return;
            // As with Help, Settings closes before OpenShop, which refuses while Settings is
            // visible.
            CloseSettings();
            OpenShop();
            shopReturnsToSettings = Shop.IsVisible;
        }

        private void OnResetCompleted()
        {
            RefreshLobby();
            Shop.Refresh();
            Daily.Refresh();
            // The wheel is unbound and bound again to the same player, while the other screens are
            // only refreshed.
            Wheel.Bind(null);
            Wheel.Bind(player);
            Profile.Refresh();
        }

        public ProfileScreen Profile { get; private set; }

        public void AttachProfile(ProfileScreen profile)
        {
            Profile = profile;
        }

        public void OpenProfile()
        {
            if (!IsInitialized || CurrentPage != UIPage.Lobby || Shop.IsVisible || Daily.IsVisible || Wheel.IsVisible
                || Profile.IsVisible || (Settings != null && Settings.IsVisible) || (Help != null && Help.IsVisible)) return;
            transform.SetAsLastSibling();
            Profile.transform.SetAsLastSibling();
            Profile.Open();
            SetUnderlyingInput(false);
        }

        public void CloseProfile()
        {
            if (Profile != null) Profile.Close();
            SetUnderlyingInput(true);
        }

        private void OnProfileChanged()
        {
            RefreshLobby();
            if (Profile != null) Profile.Refresh();
        }

        public LuckyWheelScreen Wheel { get; private set; }

        public void AttachWheel(LuckyWheelScreen wheel)
        {
            Wheel = wheel;
        }

        public void OpenWheel()
        {
            if (!IsInitialized || CurrentPage != UIPage.Lobby || Shop.IsVisible || Daily.IsVisible || Wheel.IsVisible
                || (Profile != null && Profile.IsVisible) || (Settings != null && Settings.IsVisible)
                || (Help != null && Help.IsVisible)) return;
            transform.SetAsLastSibling();
            Wheel.transform.SetAsLastSibling();
            Wheel.Open();
            SetUnderlyingInput(false);
        }

        public void CloseWheel()
        {
            if (Wheel != null) Wheel.Close();
            SetUnderlyingInput(true);
        }

        public DailyCheckInScreen Daily { get; private set; }

        public void AttachDaily(DailyCheckInScreen daily)
        {
            Daily = daily;
        }

        public void OpenDaily()
        {
            if (!IsInitialized || CurrentPage != UIPage.Lobby || Shop.IsVisible || Daily.IsVisible
                || (Wheel != null && Wheel.IsVisible) || (Profile != null && Profile.IsVisible)
                || (Settings != null && Settings.IsVisible) || (Help != null && Help.IsVisible)) return;
            transform.SetAsLastSibling();
            Daily.transform.SetAsLastSibling();
            Daily.Open();
            SetUnderlyingInput(false);
        }

        public void CloseDaily()
        {
            if (Daily != null) Daily.SetVisible(false);
            SetUnderlyingInput(true);
        }

        public ShopScreen Shop { get; private set; }

        public Button GameShopButton { get; private set; }

        public void AttachShop(ShopScreen shop)
        {
            Shop = shop;
            // Uses an existing ShopEntry button under the gameplay screen, or builds one, so
            // Configure must run before AttachShop; Initialize later wires the button's click to
            // OpenShop.
            GameShopButton = Gameplay.transform.Find("ShopEntry")?.GetComponent<Button>();
            if (GameShopButton == null) GameShopButton = UIBuilder.Button("ShopEntry", Gameplay.transform, "SHOP",
                152, 888, 126, 36, UIBuilder.Gold, UIBuilder.Hex("A56600"), 13);
        }

        public void OpenShop()
        {
            // && binds tighter than ||, so this returns when the manager is uninitialized or when
            // the page is neither Lobby nor Gameplay; the Start page never opens the shop.
            if (!IsInitialized || CurrentPage != UIPage.Lobby && CurrentPage != UIPage.Gameplay) return;
            // During gameplay the shop opens only while the flow is Running.
            if (CurrentPage == UIPage.Gameplay && bootstrap.Flow.State != GameFlowState.Running) return;
            if (Shop.IsVisible || (Daily != null && Daily.IsVisible) || (Wheel != null && Wheel.IsVisible)
                || (Profile != null && Profile.IsVisible) || (Settings != null && Settings.IsVisible)
                || (Help != null && Help.IsVisible)) return;
            transform.SetAsLastSibling();
            Shop.transform.SetAsLastSibling();
            Shop.Open();
            SetUnderlyingInput(false);
            // In gameplay the shop watches the flow, so it closes itself once play stops running;
            // CloseShop removes the handler.
            shopFlow = CurrentPage == UIPage.Gameplay ? bootstrap.Flow : null;
            if (shopFlow != null) shopFlow.StateChanged += OnShopFlowChanged;
        }

        public void CloseShop()
        {
            // The return flag is taken and cleared first, and the flow handler is removed before
            // hiding, so a later flow change cannot close the shop a second time.
            var returnToSettings = shopReturnsToSettings;
            shopReturnsToSettings = false;
            if (shopFlow != null) shopFlow.StateChanged -= OnShopFlowChanged;
            shopFlow = null;
            if (Shop != null) Shop.SetVisible(false);
            SetUnderlyingInput(true);
            if (returnToSettings) OpenSettings();
        }

        private void OnShopFlowChanged(GameFlowState previous, GameFlowState next)
        {
            // Any transition whose new state is not Running closes the shop.
            if (next != GameFlowState.Running) CloseShop();
        }

        private void SetUnderlyingInput(bool enabled)
        {
            // UITransition.SetInput changes only interactability, so hidden-behind screens keep
            // their raycast blocking as it was.
            if (Lobby != null) UITransition.SetInput(Lobby.gameObject, enabled);
            if (Gameplay != null) UITransition.SetInput(Gameplay.gameObject, enabled);
        }

        public StartScreen StartScreen { get; private set; }
        public LobbyScreen Lobby { get; private set; }
        public UIScreen Gameplay { get; private set; }
        public Text GameTitle { get; private set; }
        public Button LobbyButton { get; private set; }
        public Text ErrorLabel { get; private set; }
        public GameHUD Hud { get; private set; }

        public void AttachHUD(GameHUD hud)
        {
            Hud = hud;
        }
        public UIPage CurrentPage { get; private set; }
        /// <summary>
        /// Initialization is tracked by the bound player alone, and Cleanup clears that player.
        /// </summary>
        public bool IsInitialized => player != null;

        public event Action<UIPage> PageChanged;

        public void Configure(StartScreen start, LobbyScreen lobby, UIScreen gameplay,
            Text title, Button lobbyButton, Text error)
        {
            StartScreen = start;
            Lobby = lobby;
            this.Gameplay = gameplay;
            GameTitle = title;
            LobbyButton = lobbyButton;
            ErrorLabel = error;
        }

        public void Initialize(SavedPlayer savedPlayer, BoardDemoBootstrap boardBootstrap, bool ownPlayer = false)
        {
            // Both arguments are required; a null for either one throws.
            if (savedPlayer == null || boardBootstrap == null) throw new ArgumentNullException(nameof(savedPlayer));
            // Repeating the call with the same player and bootstrap keeps the existing wiring.
            if (ReferenceEquals(player, savedPlayer) && bootstrap == boardBootstrap) return;
            // The same player with another bootstrap stays alive: Cleanup must not dispose it.
            if (ReferenceEquals(player, savedPlayer)) ownsPlayer = false;
            // Cleanup unhooks the previous binding from the same screen objects; removing a C#
            // event handler that was never added has no effect, so this also works on the first
            // call.
            Cleanup();
            player = savedPlayer;
            bootstrap = boardBootstrap;
            ownsPlayer = ownPlayer;
            // Automatic start is turned off; play begins from SelectMode through the mode
            // controller.
            bootstrap.ConfigureAutomaticStart(false);
            modes = new ModeSelectionController(bootstrap, player);
            modes.LobbyRequested += OnLobbyRequested;

            // Every handler added from here on is removed again in Cleanup.
            StartScreen.StartRequested += ShowLobby;
            Lobby.ModeRequested += OnModeRequested;
            Lobby.HelpRequested += OpenHelp;
            Help.CloseRequested += CloseHelp;
            Settings.HelpRequested += OpenHelpFromSettings;
            Lobby.SettingsRequested += OpenSettings;
            Settings.CloseRequested += CloseSettings;
            Settings.ShopRequested += OpenShopFromSettings;
            Settings.ResetCompleted += OnResetCompleted;
            Settings.Bind(player);
            Settings.BindAudio(AudioManager.Instance);
            Lobby.ProfileRequested += OpenProfile;
            Profile.CloseRequested += CloseProfile;
            Profile.Bind(player);
            player.ProfileChanged += OnProfileChanged;
            Lobby.WheelRequested += OpenWheel;
            Wheel.CloseRequested += CloseWheel;
            Wheel.Bind(player);
            Lobby.DailyRequested += OpenDaily;
            Daily.CloseRequested += CloseDaily;
            Daily.Bind(player);
            Lobby.ShopRequested += OpenShop;
            Shop.CloseRequested += CloseShop;
            GameShopButton.onClick.AddListener(OpenShop);
            Shop.Bind(player);
            LobbyButton.onClick.AddListener(ShowLobby);
            RefreshLobby();
            // Ends on the Start page; SetPage also closes any overlay.
            SetPage(UIPage.Start);
        }

        public void ShowLobby()
        {
            if (!IsInitialized || navigating) return;
            // A game in progress (a flow exists and is not Abandoned) is handed to the mode
            // controller, and the page switch then arrives through its LobbyRequested event, which
            // is wired to OnLobbyRequested.
            if (CurrentPage == UIPage.Gameplay && bootstrap.Flow != null
                && bootstrap.Flow.State != GameFlowState.Abandoned)
            {
                modes.ReturnToLobby();
                return;
            }
            // Otherwise, for example from the Start page or after an abandoned game, the lobby
            // shows directly.
            OnLobbyRequested();
        }

        private void OnLobbyRequested()
        {
            // Unity's overloaded == makes this true once the component is destroyed, so a late
            // LobbyRequested does nothing.
            if (this == null || StartScreen == null || Lobby == null || Gameplay == null || !IsInitialized) return;
            RefreshLobby();
            SetPage(UIPage.Lobby);
        }

        private void OnModeRequested(GameMode mode)
        {
            SelectMode(mode);
        }

        public bool SelectMode(GameMode mode)
        {
            // A mode starts only from the lobby page, with no overlay open and no other start
            // under way; false reports the refusal.
            if (!IsInitialized || navigating || (Shop != null && Shop.IsVisible) || (Daily != null && Daily.IsVisible)
                || (Wheel != null && Wheel.IsVisible) || (Profile != null && Profile.IsVisible)
                || (Settings != null && Settings.IsVisible) || (Help != null && Help.IsVisible)
                || CurrentPage != UIPage.Lobby) return false;
            navigating = true;
            try
            {
                // The gameplay page is shown and canvas layouts are forced to update before the
                // mode starts, so the canvas is laid out when the flow begins.
                SetPage(UIPage.Gameplay);
                Canvas.ForceUpdateCanvases();
                var flow = modes.StartMode(mode);
                var level = flow.Runtime.Session.Definition;
                // When a HUD is attached, it binds to the new flow and to the bootstrap's board
                // interaction controller.
                Hud?.Bind(flow, bootstrap.GetComponent<BoardInteractionController>());
                ErrorLabel.text = "";
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while starting shows a message, returns to the lobby and logs the
                // exception; the finally block clears navigating on both paths.
                ErrorLabel.text = "Unable to open this mode.";
                SetPage(UIPage.Lobby);
                Debug.LogError("DevilLink2 UI mode startup failed: " + ex, this);
                return false;
            }
            finally
            {
                navigating = false;
            }
        }

        public static string ModeName(GameMode mode)
        {
            // Classic and TimeAttack get their own labels; every other mode value shows as ZEN
            // MODE.
            return mode == GameMode.Classic ? "CLASSIC" : mode == GameMode.TimeAttack ? "TIME ATTACK" : "ZEN MODE";
        }

        public void RefreshLobby()
        {
            // this == null uses Unity's destroyed-object check.
            if (this == null || Lobby == null || player == null) return;
            // Rebinding happens only when player.Economy is a different object from the subscribed
            // one; the baselines are then taken again, so the new economy's existing items and
            // ledger entries make no sound.
            if (!ReferenceEquals(subscribedEconomy, player.Economy))
            {
                if (subscribedEconomy != null) subscribedEconomy.PersistentStateChanged -= OnEconomyChanged;
                subscribedEconomy = player.Economy;
                subscribedEconomy.PersistentStateChanged += OnEconomyChanged;
                for (var i = 0; i < lastInventory.Length; i++) lastInventory[i] = subscribedEconomy.Inventory.GetCount((ItemType)i);
                heardCoins.Clear();
                foreach (var entry in subscribedEconomy.Ledger.Entries) heardCoins.Add(entry.Id);
            }
            Lobby.Refresh(player);
        }

        private void OnEconomyChanged(PlayerChangeKind kind)
        {
            // Holds the entries seen in this pass; a new id with a positive Delta plays the coin
            // cue once, keyed by that entry's id.
            var seenCoins = new HashSet<Guid>();
            foreach (var entry in subscribedEconomy.Ledger.Entries)
            {
                seenCoins.Add(entry.Id);
                if (heardCoins.Add(entry.Id) && entry.Delta > 0) AudioManager.Sound(AudioCue.Coin_Reward, "coin:" + entry.Id);
            }
            // Ids no longer in the ledger are dropped, so heardCoins only holds current entries.
            heardCoins.IntersectWith(seenCoins);
            for (var i = 0; i < lastInventory.Length; i++)
            {
                var current = subscribedEconomy.Inventory.GetCount((ItemType)i);
                // Only an ItemUsed change that lowers a count plays a cue: Hint and Time map to
                // their own cues, and any other index maps to Shuffle. For example, Hint going
                // from 3 to 2 on ItemUsed plays Item_Hint; the same drop under another kind is
                // silent but still becomes the new baseline.
                if (kind == PlayerChangeKind.ItemUsed && current < lastInventory[i])
                    AudioManager.Sound(i == (int)ItemType.Hint ? AudioCue.Item_Hint
                        : i == (int)ItemType.Time ? AudioCue.Item_Time : AudioCue.Item_Shuffle);
                lastInventory[i] = current;
            }
            // RefreshLobby also resubscribes if player.Economy has changed, and then each attached
            // screen refreshes.
            RefreshLobby();
            if (Shop != null) Shop.Refresh();
            if (Daily != null) Daily.Refresh();
            if (Wheel != null) Wheel.Refresh();
            if (Profile != null) Profile.Refresh();
        }

        private void SetPage(UIPage page)
        {
            // Nothing happens when the page is unchanged, visibility already matches and no
            // overlay is open, so PageChanged and the music call are not repeated.
            if (!Shop.IsVisible && !Daily.IsVisible && !Wheel.IsVisible && !Profile.IsVisible && !Settings.IsVisible
                && !Help.IsVisible && CurrentPage == page && StartScreen.IsVisible == (page == UIPage.Start)
                && Lobby.IsVisible == (page == UIPage.Lobby) && Gameplay.IsVisible == (page == UIPage.Gameplay)) return;
            // The return flags are cleared before closing, so CloseHelp and CloseShop do not
            // reopen Settings.
            helpReturnsToSettings = false;
            CloseHelp();
            shopReturnsToSettings = false;
            CloseSettings();
            CloseProfile();
            CloseWheel();
            CloseDaily();
            CloseShop();
            CurrentPage = page;
            StartScreen.SetVisible(page == UIPage.Start);
            Lobby.SetVisible(page == UIPage.Lobby);
            Gameplay.SetVisible(page == UIPage.Gameplay);
            // AudioManager.Instance is tested with Unity's object truth check; every page except
            // Gameplay plays the lobby track.
            if (AudioManager.Instance && page != UIPage.Gameplay) AudioManager.Instance.SetMusic(MusicTrack.Lobby);
            PageChanged?.Invoke(page);
        }

        private void Cleanup()
        {
            // Help's handlers and both return flags are cleared before the closes, so nothing
            // reopens Settings during teardown.
            if (Lobby != null) Lobby.HelpRequested -= OpenHelp;
            if (Help != null) Help.CloseRequested -= CloseHelp;
            if (Settings != null) Settings.HelpRequested -= OpenHelpFromSettings;
            helpReturnsToSettings = false;
            CloseHelp();
            shopReturnsToSettings = false;
            CloseSettings();
            if (Lobby != null) Lobby.SettingsRequested -= OpenSettings;
            if (Settings != null)
            {
                Settings.BindAudio(null);
                Settings.CloseRequested -= CloseSettings;
                Settings.ShopRequested -= OpenShopFromSettings;
                Settings.ResetCompleted -= OnResetCompleted;
                Settings.Bind(null);
            }
            CloseProfile();
            if (player != null) player.ProfileChanged -= OnProfileChanged;
            if (Lobby != null) Lobby.ProfileRequested -= OpenProfile;
            if (Profile != null)
            {
                Profile.CloseRequested -= CloseProfile;
                Profile.Bind(null);
            }
            CloseWheel();
            if (Lobby != null) Lobby.WheelRequested -= OpenWheel;
            if (Wheel != null)
            {
                Wheel.CloseRequested -= CloseWheel;
                Wheel.Bind(null);
            }
            CloseDaily();
            if (Lobby != null) Lobby.DailyRequested -= OpenDaily;
            if (Daily != null)
            {
                Daily.CloseRequested -= CloseDaily;
                Daily.Bind(null);
            }
            CloseShop();
            if (Lobby != null) Lobby.ShopRequested -= OpenShop;
            if (Shop != null)
            {
                Shop.CloseRequested -= CloseShop;
                Shop.Bind(null);
            }
            if (GameShopButton != null) GameShopButton.onClick.RemoveListener(OpenShop);
            if (Hud != null) Hud.Unbind();
            if (StartScreen != null) StartScreen.StartRequested -= ShowLobby;
            if (Lobby != null) Lobby.ModeRequested -= OnModeRequested;
            if (LobbyButton != null) LobbyButton.onClick.RemoveListener(ShowLobby);
            if (subscribedEconomy != null) subscribedEconomy.PersistentStateChanged -= OnEconomyChanged;
            subscribedEconomy = null;
            if (modes != null)
            {
                modes.LobbyRequested -= OnLobbyRequested;
                // The mode controller is disposed here, and the next Initialize creates a new one.
                modes.Dispose();
                modes = null;
            }
            // Any flow the bootstrap still holds is sent back to the lobby.
            if (bootstrap != null && bootstrap.Flow != null) bootstrap.Flow.ReturnToLobby();
            if (Gameplay != null) Gameplay.SetVisible(false);
            // The player is disposed only when this manager owns it; clearing player makes
            // IsInitialized false.
            if (ownsPlayer) player?.Dispose();
            player = null;
            ownsPlayer = false;
        }

        private void OnDisable()
        {
            // Cleanup can run both here and in OnDestroy; on the second run, modes, the economy
            // and the player are already cleared.
            Cleanup();
        }

        private void OnDestroy()
        {
            Cleanup();
        }
    }
}
