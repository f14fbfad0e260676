/*
 * Connects the start screen to a supplied button, background and logo, and raises StartRequested
 * for clicks while the screen is visible.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace DevilLink2.UI
{
    public sealed class StartScreen : UIScreen
    {
        public Button StartButton { get; private set; }
        public Image BackgroundSlot { get; private set; }
        public Text LogoSlot { get; private set; }
        public event Action StartRequested;

        public void Configure(Button start, Image background, Text logo)
        {
            // Configure may be called again; it detaches from the previous button first so one
            // click never fires twice.
            if (StartButton) StartButton.onClick.RemoveListener(OnStart);
            StartButton = start; BackgroundSlot = background; LogoSlot = logo; StartButton.onClick.AddListener(OnStart);
        }
        private void OnStart() { if (IsVisible) StartRequested?.Invoke(); }
        private void OnDestroy() { if (StartButton) StartButton.onClick.RemoveListener(OnStart); }
    }
}
