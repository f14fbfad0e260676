/*
 * Connects the lobby's buttons and mode cards to public events. Each Configure method stores its
 * controls and adds click listeners; the private handlers raise the matching event only while
 * IsVisible, so clicks while the screen is hidden are dropped. Refresh copies the player's coins,
 * tickets, nickname and avatar into the labels and passes progress to each card, so Configure must
 * run first. OnDestroy removes the listeners from every stored button that still exists and
 * unsubscribes the cards.
 */
using System;
using System.Globalization;
using DevilLink2.Gameplay;
using DevilLink2.Persistence;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public sealed class LobbyScreen : UIScreen
    {
        private TextMeshProUGUI artCoins;
        private TextMeshProUGUI artTickets;
        private Button profileArea;
        private Text avatarMark;

        public Button TicketButton { get; private set; }

        public void ConfigureTicket(Button button)
        {
            // Unhooks the previous ticket button before replacing it, so rebinding does not leave
            // two buttons opening the wheel; the Unity bool test skips null or destroyed buttons.
            if (TicketButton) TicketButton.onClick.RemoveListener(OpenWheel);
            TicketButton = button;
            if (button) button.onClick.AddListener(OpenWheel);
        }

        public void ConfigureArtValues(TextMeshProUGUI coins, TextMeshProUGUI tickets)
        {
            artCoins = coins;
            artTickets = tickets;
        }
        public Text CoinsLabel { get; private set; }
        public Text TicketsLabel { get; private set; }
        public Text NameLabel { get; private set; }
        public ModeCard[] Cards { get; private set; }

        public event Action<GameMode> ModeRequested;
        public event Action ShopRequested;
        public event Action DailyRequested;
        public event Action WheelRequested;
        public event Action ProfileRequested;
        public event Action SettingsRequested;
        public event Action HelpRequested;

        public Button HelpButton { get; private set; }

        /// <summary>
        /// The button must be non-null here, unlike in ConfigureTicket.
        /// </summary>
        public void ConfigureHelp(Button button)
        {
            HelpButton = button;
            button.onClick.AddListener(OpenHelp);
        }

        private void OpenHelp()
        {
            if (IsVisible) HelpRequested?.Invoke();
        }

        public Button SettingsButton { get; private set; }

        public void ConfigureSettings(Button button)
        {
            SettingsButton = button;
            button.onClick.AddListener(OpenSettings);
        }

        private void OpenSettings()
        {
            if (IsVisible) SettingsRequested?.Invoke();
        }

        public Button ProfileButton { get; private set; }

        /// <summary>
        /// The button and the wider profile area both open the profile.
        /// </summary>
        public void ConfigureProfile(Button button, Button area, Text mark)
        {
            ProfileButton = button;
            profileArea = area;
            avatarMark = mark;
            button.onClick.AddListener(OpenProfile);
            area.onClick.AddListener(OpenProfile);
        }

        private void OpenProfile()
        {
            if (IsVisible) ProfileRequested?.Invoke();
        }

        public Button WheelButton { get; private set; }

        public void ConfigureWheel(Button button)
        {
            WheelButton = button;
            button.onClick.AddListener(OpenWheel);
        }

        private void OpenWheel()
        {
            if (IsVisible) WheelRequested?.Invoke();
        }

        public Button DailyButton { get; private set; }

        public void ConfigureDaily(Button button)
        {
            DailyButton = button;
            button.onClick.AddListener(OpenDaily);
        }

        private void OpenDaily()
        {
            if (IsVisible) DailyRequested?.Invoke();
        }

        public Button CoinButton { get; private set; }

        public Button ShopButton { get; private set; }

        /// <summary>
        /// The coin counter and the shop button both open the shop.
        /// </summary>
        public void ConfigureShop(Button coins, Button shop)
        {
            CoinButton = coins;
            ShopButton = shop;
            coins.onClick.AddListener(OpenShop);
            shop.onClick.AddListener(OpenShop);
        }
        private void OpenShop()
        {
            if (IsVisible) ShopRequested?.Invoke();
        }

        public void Configure(Text coins, Text tickets, Text name, ModeCard[] cards)
        {
            // Unsubscribing the previous cards first keeps a reconfigure from leaving old cards
            // still raising ModeRequested.
            UnbindCards();
            CoinsLabel = coins;
            TicketsLabel = tickets;
            NameLabel = name;
            Cards = cards;
            // Cards must be non-null, and so must each entry, or the subscription throws.
            foreach (ModeCard card in Cards) card.Requested += OnMode;
        }

        public void Refresh(SavedPlayer player)
        {
            // "N0" with the invariant culture writes 12345 as "12,345", whatever the device
            // locale.
            CoinsLabel.text = player.Economy.Coins.ToString("N0", CultureInfo.InvariantCulture);
            TicketsLabel.text = player.Economy.SpinTickets.ToString("N0", CultureInfo.InvariantCulture);
            // The art labels are optional and simply mirror the main labels' text.
            if (artCoins) artCoins.text = CoinsLabel.text;
            if (artTickets) artTickets.text = TicketsLabel.text;
            NameLabel.text = player.Profile.Nickname;
            UIArtResources.Avatar(avatarMark, player.Profile.Avatar);
            if (avatarMark)
            {
                // The avatar code is shown uppercased, with best-fit text between sizes 6 and 11.
                avatarMark.text = player.Profile.Avatar.ToUpperInvariant();
                avatarMark.resizeTextForBestFit = true;
                avatarMark.resizeTextMinSize = 6;
                avatarMark.resizeTextMaxSize = 11;
            }
            foreach (ModeCard card in Cards) card.Refresh(player.Progress);
        }

        /// <summary>
        /// Card requests go through the same visibility gate as the buttons.
        /// </summary>
        private void OnMode(GameMode mode)
        {
            if (IsVisible) ModeRequested?.Invoke(mode);
        }

        private void UnbindCards()
        {
            // Destroyed cards are skipped so teardown order does not matter.
            if (Cards != null) foreach (ModeCard card in Cards) if (card) card.Requested -= OnMode;
        }

        private void OnDestroy()
        {
            if (TicketButton) TicketButton.onClick.RemoveListener(OpenWheel);
            if (HelpButton) HelpButton.onClick.RemoveListener(OpenHelp);
            if (SettingsButton) SettingsButton.onClick.RemoveListener(OpenSettings);
            if (ProfileButton) ProfileButton.onClick.RemoveListener(OpenProfile);
            if (profileArea) profileArea.onClick.RemoveListener(OpenProfile);
            if (WheelButton) WheelButton.onClick.RemoveListener(OpenWheel);
            if (DailyButton) DailyButton.onClick.RemoveListener(OpenDaily);
            UnbindCards();
            if (CoinButton) CoinButton.onClick.RemoveListener(OpenShop);
            if (ShopButton) ShopButton.onClick.RemoveListener(OpenShop);
        }
    }
}
