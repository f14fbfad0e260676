/*
 * Binds a button to a game mode, raises Requested with that mode when clicked, and shows level
 * progress for that mode.
 */
using System;
using DevilLink2.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public sealed class ModeCard : MonoBehaviour
    {
        public GameMode Mode { get; private set; }
        public Button Button { get; private set; }
        public Text ProgressLabel { get; private set; }
        public event Action<GameMode> Requested;

        public void Configure(GameMode mode, Button button, Text progress)
        {
            // Removes the listener from any previous button before switching, so reconfiguring
            // never leaves duplicate or stray listeners.
            if (Button) Button.onClick.RemoveListener(OnClick);
            Mode = mode; Button = button; ProgressLabel = progress;
            Button.onClick.AddListener(OnClick);
        }

        public void Refresh(ModeProgress progress)
        {
            int cleared = progress.GetHighestCleared(Mode);
            // The first line shows the level the catalogue returns as next after the highest
            // cleared one; the second shows the cleared count out of 20.
            int next = LevelCatalog.GetNextLevel(Mode, cleared).Level;
            ProgressLabel.text = "LEVEL " + next + " / 20\nCLEARED " + cleared + "/20";
        }

        /// <summary>
        /// Clicks are ignored while the card is inactive or its button is not interactable.
        /// </summary>
        private void OnClick() { if (isActiveAndEnabled && Button.interactable) Requested?.Invoke(Mode); }
        private void OnDestroy() { if (Button) Button.onClick.RemoveListener(OnClick); }
    }
}
