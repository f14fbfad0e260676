/*
 * Shows a player's profile and lets them change nickname or avatar through two full-screen editor
 * overlays. Build creates the whole hierarchy hidden with no player bound; Bind supplies the
 * SavedPlayer and Open shows the screen. Refresh pushes profile, economy and per-mode progress
 * into the labels and, when installed, into ProfileOverviewView, which reuses the named children
 * built here. Edits go through player.UpdateProfile: a null return means success, which closes the
 * editor and refreshes, while an error string stays in Feedback with the editor left open.
 */
using System;
using System.Globalization;
using DevilLink2.Gameplay;
using DevilLink2.Persistence;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>Profile presentation with an intentional nickname/avatar edit mode.</summary>
    public sealed class ProfileScreen : UIScreen
    {
        /// <summary>
        /// Null until Bind; Refresh and RefreshGroups do nothing while it is null, but the edit
        /// methods read it directly.
        /// </summary>
        private SavedPlayer player;
        /// <summary>
        /// The avatar chosen in the picker but not yet confirmed; CancelEdit clears it.
        /// </summary>
        private string pendingAvatar;
        public Text Details { get; private set; }
        public Text AvatarLabel { get; private set; }
        public Text Feedback { get; private set; }
        public Text Preview { get; private set; }
        public InputField NicknameInput { get; private set; }
        public Button CloseButton { get; private set; }
        public Button EditButton { get; private set; }
        public Button ChangeAvatarButton { get; private set; }
        public Button SaveNicknameButton { get; private set; }
        public Button ConfirmAvatarButton { get; private set; }
        public GameObject NicknamePanel { get; private set; }
        public GameObject AvatarPanel { get; private set; }
        /// <summary>
        /// Named "Nickname", "Identity", "Economy" and "ModeProgress" in Build; ProfileOverviewView
        /// finds them by those names.
        /// </summary>
        private Text nicknameDisplay; private Text identityDisplay; private Text economyDisplay; private Text progressDisplay;
        /// <summary>Raised when the player taps the close button.</summary>
        public event Action CloseRequested;

        public void Bind(SavedPlayer value)
        {
            player = value;
            // Binding null keeps the old label contents because Refresh is skipped.
            if (player != null) Refresh();
        }

        public void Open()
        {
            // Clears any leftover editor and pending avatar from a previous visit before showing
            // the screen.
            CancelEdit();
            Feedback.text = "";
            SetVisible(true);
            Refresh();
        }

        public void Close()
        {
            CancelEdit();
            SetVisible(false);
        }

        public void Refresh()
        {
            if (player == null) return;
            AvatarLabel.text = player.Profile.Avatar.ToUpperInvariant();
            UIArtResources.Avatar(AvatarLabel, player.Profile.Avatar);
            // Details is disabled in Build, so this combined text is kept up to date but not
            // drawn.
            Details.text = player.Profile.Nickname +
                "\nPLAYER ID  10086001 (example)" +
                "\nBEST SCORE  9,400 (example)" +
                "\n\nCOINS  " + player.Economy.Coins.ToString("N0", CultureInfo.InvariantCulture) +
                "\nTICKETS  " + player.Economy.SpinTickets;
            foreach (GameMode mode in Enum.GetValues(typeof(GameMode)))
                Details.text += "\n" + UIManager.ModeName(mode) + "  " + player.Progress.GetHighestCleared(mode) + " / 20 CLEARED";
            RefreshGroups();
            // Only updates the overlay if ProfileOverviewView.Install has added it to this object.
            GetComponent<ProfileOverviewView>()?.Refresh(player);
        }

        private void RefreshGroups()
        {
            // Also covers a call made before Build has created the group labels.
            if(!nicknameDisplay||player==null)return;
            nicknameDisplay.text=player.Profile.Nickname;
            identityDisplay.text="PLAYER ID  10086001 (example)\nBEST SCORE  9,400 (example)";
            // Coins are grouped with invariant formatting while tickets use plain ToString, so
            // 1500 coins and 1500 tickets read "1,500" and "1500".
            economyDisplay.text="COINS  "+player.Economy.Coins.ToString("N0",CultureInfo.InvariantCulture)+"    TICKETS  "+player.Economy.SpinTickets;
            progressDisplay.text="";foreach(GameMode mode in Enum.GetValues(typeof(GameMode)))progressDisplay.text+=UIManager.ModeName(mode)+"  "+player.Progress.GetHighestCleared(mode)+" / 20 CLEARED\n";
        }

        public void EditNickname()
        {
            UITransition.Show(NicknamePanel,true); UITransition.Show(AvatarPanel,false);
            NicknameInput.text = player.Profile.Nickname;
            // Sets Save's interactable state and the feedback text for the prefilled name, so an
            // invalid existing name cannot be saved unchanged.
            ValidateNickname(NicknameInput.text);
        }

        private void ValidateNickname(string value)
        {
            // A null error means the name is acceptable; any message disables Save and is shown as
            // feedback.
            string error = PlayerProfile.NicknameError(value);
            SaveNicknameButton.interactable = error == null;
            Feedback.text = error ?? "";
        }

        public string SaveNickname()
        {
            // The current avatar is passed back unchanged so only the nickname is updated.
            string error = player.UpdateProfile(NicknameInput.text, player.Profile.Avatar);
            Feedback.text = error ?? (player.HasPendingSave ? "Profile updated. Save pending." : "Profile saved.");
            // On error the editor stays open so the player can correct the name.
            if(error==null){UITransition.Show(NicknamePanel,false);Refresh();}
            return error;
        }

        public void ChooseAvatar()
        {
            // Starting from the current avatar means Confirm with no selection keeps it unchanged.
            pendingAvatar = player.Profile.Avatar;
            Preview.text = pendingAvatar.ToUpperInvariant();
            UIArtResources.Avatar(Preview, pendingAvatar);
            UITransition.Show(AvatarPanel,true); UITransition.Show(NicknamePanel,false);
        }

        public void SelectAvatar(string avatar)
        {
            // Ids not in the profile's avatar list are ignored, so the preview and pending choice
            // stay as they were.
            if (!PlayerProfile.IsAvatar(avatar)) return;
            pendingAvatar = avatar;
            Preview.text = avatar.ToUpperInvariant();
            UIArtResources.Avatar(Preview, avatar);
        }

        public void ConfirmAvatar()
        {
            // Keeps the current nickname and applies only the pending avatar.
            string error = player.UpdateProfile(player.Profile.Nickname, pendingAvatar);
            Feedback.text = error ?? (player.HasPendingSave ? "Profile updated. Save pending." : "Profile saved.");
            if(error==null){UITransition.Show(AvatarPanel,false);Refresh();}
        }

        public void CancelEdit()
        {
            UITransition.Show(NicknamePanel,false); UITransition.Show(AvatarPanel,false);
            pendingAvatar = null;
            // Resets the preview art to the saved avatar so the next picker visit does not show a
            // discarded choice.
            if (player!=null) UIArtResources.Avatar(Preview,player.Profile.Avatar);
            Feedback.text = "";
        }

        public static ProfileScreen Build(Transform parent)
        {
            var root = UIBuilder.Rect("ProfileScreen", parent, 0, 0, ScreenLayout.Width, ScreenLayout.Height);
            root.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, .85f);
            var screen = root.gameObject.AddComponent<ProfileScreen>();
            var card = UIBuilder.Fill("Border", root, UIBuilder.Gold, UIBuilder.Hex("A56600"), 20, 126, 390, 680, 18);
            var face = UIBuilder.Fill("Face", card.transform, UIBuilder.Panel, UIBuilder.Hex("150F25"), 2, 2, 386, 676, 16);
            UIBuilder.Label("Title", face.transform, "PROFILE", 23, UIBuilder.Gold, 18, 14, 290, 44, TextAnchor.MiddleLeft);
            screen.CloseButton = UIBuilder.Button("Close", face.transform, "X", 326, 14, 46, 44, UIBuilder.Gold, UIBuilder.Hex("A56600"), 16);
            // The check ignores clicks that arrive while the screen is hidden.
            screen.CloseButton.onClick.AddListener(() => { if (screen.IsVisible) screen.CloseRequested?.Invoke(); });
            var avatar = UIBuilder.Fill("Avatar", face.transform, UIBuilder.Hex("302747"), UIBuilder.Panel, 145, 74, 96, 96, 36);
            screen.AvatarLabel = UIBuilder.Label("AvatarName", avatar.transform, "", 17, UIBuilder.LightGold, 8, 8, 80, 80, TextAnchor.MiddleCenter);
            // Kept disabled; ProfileOverviewView installs richer visuals instead.
            screen.Details = UIBuilder.Label("Details", face.transform, "", 16, UIBuilder.TextColor, 18, 166, 350, 282, TextAnchor.MiddleCenter); screen.Details.enabled=false;
            screen.nicknameDisplay=UIBuilder.Label("Nickname",face.transform,"",22,UIBuilder.LightGold,18,180,350,34,TextAnchor.MiddleCenter);
            screen.identityDisplay=UIBuilder.Label("Identity",face.transform,"",14,UIBuilder.TextColor,18,222,350,58,TextAnchor.MiddleCenter);
            screen.economyDisplay=UIBuilder.Label("Economy",face.transform,"",14,UIBuilder.Gold,18,292,350,38,TextAnchor.MiddleCenter);
            screen.progressDisplay=UIBuilder.Label("ModeProgress",face.transform,"",15,UIBuilder.TextColor,18,342,350,90,TextAnchor.MiddleCenter);
            screen.EditButton = UIBuilder.Button("EditNickname", face.transform, "EDIT NICKNAME", 28, 462, 330, 48, UIBuilder.LightGold, UIBuilder.Gold, 14);
            screen.EditButton.onClick.AddListener(screen.EditNickname);
            screen.ChangeAvatarButton = UIBuilder.Button("ChangeAvatar", face.transform, "CHANGE AVATAR", 28, 526, 330, 48, UIBuilder.LightGold, UIBuilder.Gold, 14);
            screen.ChangeAvatarButton.onClick.AddListener(screen.ChooseAvatar);
            // Feedback hangs off the root rather than the card and is raised to the top later, so
            // messages stay visible above both editor overlays.
            screen.Feedback = UIBuilder.Label("Feedback", root, "", 12, UIBuilder.LightGold, 40, 824, 350, 68, TextAnchor.MiddleCenter);

            // Overlays are added to the root after the card, so they draw over it.
            screen.NicknamePanel = Overlay(root, "NicknameEditor");
            var nickname = UIBuilder.Fill("Card", screen.NicknamePanel.transform, UIBuilder.Panel, UIBuilder.Hex("302747"), 35, 300, 360, 300, 16);
            UIBuilder.Label("Title", nickname.transform, "EDIT NICKNAME", 20, UIBuilder.Gold, 16, 14, 328, 44, TextAnchor.MiddleCenter);
            var field = UIBuilder.Fill("Input", nickname.transform, UIBuilder.Hex("222D46"), UIBuilder.Panel, 18, 80, 324, 52, 8);
            field.raycastTarget = true;
            screen.NicknameInput = field.gameObject.AddComponent<InputField>();
            screen.NicknameInput.targetGraphic = field;
            screen.NicknameInput.textComponent = UIBuilder.Label("Text", field.transform, "", 18, Color.white, 10, 4, 304, 44, TextAnchor.MiddleLeft);
            screen.SaveNicknameButton = UIBuilder.Button("Save", nickname.transform, "SAVE", 18, 170, 154, 48, UIBuilder.Gold, UIBuilder.Gold, 14);
            screen.SaveNicknameButton.onClick.AddListener(() => screen.SaveNickname());
            UIBuilder.Button("Cancel", nickname.transform, "CANCEL", 188, 170, 154, 48, UIBuilder.Gold, UIBuilder.Gold, 14).onClick.AddListener(screen.CancelEdit);
            // Validates on every keystroke so Save is only clickable while the name passes
            // PlayerProfile's check.
            screen.NicknameInput.onValueChanged.AddListener(screen.ValidateNickname);

            screen.AvatarPanel = Overlay(root, "AvatarPicker");
            var picker = UIBuilder.Fill("Card", screen.AvatarPanel.transform, UIBuilder.Panel, UIBuilder.Hex("302747"), 25, 246, 380, 440, 16);
            screen.Preview = UIBuilder.Label("Preview", picker.transform, "", 22, UIBuilder.Gold, 152, 12, 76, 76, TextAnchor.MiddleCenter);
            for (int index = 0; index < PlayerProfile.Avatars.Count; index++)
            {
                string value = PlayerProfile.Avatars[index];
                // Avatars are laid out four per row with 88-pixel columns and 94-pixel rows: index
                // 5 goes to column 1, row 1, at x 106, y 198.
                var button = UIBuilder.Button(value, picker.transform, "", 18 + (index % 4) * 88, 104 + (index / 4) * 94, 80, 80, UIBuilder.LightGold, UIBuilder.Gold, 12);
                var label = button.GetComponentInChildren<Text>(); UIBuilder.Place(label.rectTransform, 8, 8, 64, 64);
                UIArtResources.Avatar(label, value);
                // value is declared inside the loop, so each listener selects its own avatar
                // rather than the last one.
                button.onClick.AddListener(() => screen.SelectAvatar(value));
            }
            screen.ConfirmAvatarButton = UIBuilder.Button("Confirm", picker.transform, "CONFIRM", 16, 340, 170, 48, UIBuilder.Gold, UIBuilder.Gold, 14);
            screen.ConfirmAvatarButton.onClick.AddListener(screen.ConfirmAvatar);
            UIBuilder.Button("Cancel", picker.transform, "CANCEL", 194, 340, 170, 48, UIBuilder.Gold, UIBuilder.Gold, 14).onClick.AddListener(screen.CancelEdit);
            // Must run after both overlays exist so Feedback ends up above them.
            screen.Feedback.transform.SetAsLastSibling();

            // Starts with both editors hidden; no player is bound yet, so the preview reset is
            // skipped.
            screen.CancelEdit();
            screen.SetVisible(false);
            return screen;
        }

        /// <summary>
        /// Full-screen near-opaque backdrop whose Image also catches clicks meant for the card
        /// underneath.
        /// </summary>
        private static GameObject Overlay(Transform parent, string name)
        {
            var rect = UIBuilder.Rect(name, parent, 0, 0, ScreenLayout.Width, ScreenLayout.Height);
            rect.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, .9f);
            return rect.gameObject;
        }
    }
}
