/*
 * Builds the in-game screen in code: a top HUD panel of labels and two progress bars, the board
 * view, three item buttons, and pause and result overlays, then hands the references to a GameHUD
 * on the root. GameplayArtView.Install then reskins those controls with catalog sprites, finding
 * some of them by child name and others through GameHUD properties. Its last steps call
 * GameplayContentLayout.Apply, which moves the HUD, pause and result contents into fixed
 * ContentRoot containers, followed by further layout and stage installers. Each entry point
 * returns early when its marker component or ContentRoot already exists, so a repeated call adds
 * no second set of objects.
 */
using DevilLink2.Gameplay;
using DevilLink2.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public static class GameUIBuilder
    {
        public static GameHUD Build(RectTransform root, BoardView board, Text title)
        {
            // The title is positioned before the existing-HUD check, so calling Build again still
            // re-places it.
            UIBuilder.Place(title.rectTransform, 104f, 6f, 252f, 44f);
            // An existing GameHUD is returned as is, so a second Build adds no duplicate controls.
            var existing = root.GetComponent<GameHUD>();
            if (existing) return existing;
            var pauseButton = UIBuilder.Button("PauseButton", root, "II", 368f, 8f, 48f, 36f, UIBuilder.Gold, UIBuilder.Hex("A56600"), 16);
            UIBuilder.Fill("HUDPanel", root, UIBuilder.Panel, UIBuilder.Hex("0D1220"), 12f, 64f, 406f, 154f, 14f);
            var timer = UIBuilder.Label("Timer", root, "", 29, UIBuilder.LightGold, 24, 76, 382, 44, TextAnchor.MiddleLeft);
            var timeBar = Bar(root, "TimeBar", 24, 125, 382, 6, UIBuilder.Gold);
            var score = UIBuilder.Label("Score", root, "", 16, Color.white, 24, 146, 210, 26, TextAnchor.MiddleLeft);
            var combo = UIBuilder.Label("Combo", root, "", 16, UIBuilder.Hex("34E0FF"), 240, 146, 166, 26, TextAnchor.MiddleLeft);
            var pairs = UIBuilder.Label("Pairs", root, "", 11, UIBuilder.Muted, 24, 178, 210, 22, TextAnchor.MiddleLeft);
            var comboState = UIBuilder.Label("ComboState", root, "", 11, UIBuilder.Muted, 240, 174, 166, 18, TextAnchor.MiddleLeft);
            var comboBar = Bar(root, "ComboWindow", 240, 196, 164, 4, UIBuilder.Hex("34E0FF"));
            // The board is anchored across the full top edge with a top-centre pivot, 236 units
            // below the top and 430 high; a sizeDelta x of -12 makes it 12 narrower than the
            // parent, 6 on each side.
            var boardRect = (RectTransform)board.transform;
            boardRect.anchorMin = new Vector2(0, 1); boardRect.anchorMax = Vector2.one;
            boardRect.pivot = new Vector2(.5f, 1); boardRect.anchoredPosition = new Vector2(0, -236f); boardRect.sizeDelta = new Vector2(-12f, 430f);
            var itemButtons = new Button[3];
            const float controlWidth = 126f, controlGap = 14f;
            // Button names come from casting 0, 1 and 2 to ItemType; x is 12 + i*140, giving 12,
            // 152 and 292, so the last 126-wide button ends at 418.
            for (int i = 0; i < 3; i++)
                itemButtons[i] = UIBuilder.Button(((ItemType)i).ToString() + "Button", root, "", 12f + i * (controlWidth + controlGap), 700f, controlWidth, 60f, UIBuilder.LightGold, UIBuilder.Hex("F2A80C"), 13);
            var feedback = UIBuilder.Label("ItemFeedback", root, "", 12, UIBuilder.LightGold, 24, 776, 382, 42, TextAnchor.MiddleCenter);
            UIBuilder.Label("Instructions", root, "TAP TWO IDENTICAL TILES\nCONNECT WITH AT MOST TWO TURNS", 11, UIBuilder.Muted, 24, 844, 382, 40, TextAnchor.MiddleCenter);
            // The overlays are created after every other control, so as later siblings they draw
            // above the HUD and board.
            var pause = BuildPause(root);
            var result = BuildResult(root);
            var hud = root.gameObject.AddComponent<GameHUD>();
            hud.Configure(board, title, timer, score, combo, comboState, pairs, feedback, timeBar, comboBar, pauseButton, itemButtons, pause, result);
            return hud;
        }

        /// <summary>
        /// The backing gets a corner radius of half its height, which rounds the ends into a pill.
        /// The Fill child is stretched to cover the backing exactly. The fill Image is what the
        /// caller receives, and it ignores raycasts so it never catches taps.
        /// </summary>
        static Image Bar(Transform parent, string name, float x, float y, float width, float height, Color color)
        {
            var back = UIBuilder.Fill(name, parent, UIBuilder.Hex("222D46"), UIBuilder.Hex("222D46"), x, y, width, height, height / 2);
            var fill = UIBuilder.Rect("Fill", back.transform, 0, 0, width, height);
            fill.anchorMin = Vector2.zero; fill.anchorMax = Vector2.one; fill.offsetMin = fill.offsetMax = Vector2.zero;
            var image = fill.gameObject.AddComponent<Image>(); image.color = color; image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// The overlay spans ScreenLayout's full width and height with 78% opaque black.
        /// raycastTarget is on, so while the overlay is shown it takes taps meant for the HUD
        /// beneath it.
        /// </summary>
        static RectTransform Overlay(string name, Transform parent)
        {
            var root = UIBuilder.Rect(name, parent, 0, 0, ScreenLayout.Width, ScreenLayout.Height); var image = root.gameObject.AddComponent<Image>();
            image.color = new Color(0, 0, 0, .78f); image.raycastTarget = true; return root;
        }

        /// <summary>
        /// The card is a 330x332 gold fill with a 326x328 face inset by 2. The three action buttons
        /// sit 64 apart, at y 110, 174 and 238, on that face.
        /// </summary>
        static PauseScreen BuildPause(Transform parent)
        {
            var overlay = Overlay("PauseScreen", parent);
            var screen = overlay.gameObject.AddComponent<PauseScreen>();
            var card = UIBuilder.Fill("Card", overlay, UIBuilder.Gold, UIBuilder.Hex("A56600"), 50, 300, 330, 332, 16);
            var face = UIBuilder.Fill("Face", card.transform, UIBuilder.Panel, UIBuilder.Hex("0D1220"), 2, 2, 326, 328, 14);
            UIBuilder.Label("Heading", face.transform, "PAUSED", 21, UIBuilder.LightGold, 16, 22, 294, 42, TextAnchor.MiddleCenter);
            UIBuilder.Label("Note", face.transform, "Your board and score are preserved.", 11, UIBuilder.Muted, 16, 64, 294, 28, TextAnchor.MiddleCenter);
            var resume = Action("Resume", face.transform, "RESUME", 16, 110, 294);
            var restart = Action("Restart", face.transform, "RESTART LEVEL", 16, 174, 294);
            var lobby = Action("Lobby", face.transform, "BACK TO LOBBY", 16, 238, 294);
            screen.Configure(resume, restart, lobby); return screen;
        }

        /// <summary>
        /// The heading, score and rewards labels start empty and go to ResultScreen.Configure along
        /// with the three buttons. The buttons are spaced 60 apart, at y 226, 286 and 346.
        /// </summary>
        static ResultScreen BuildResult(Transform parent)
        {
            var overlay = Overlay("ResultScreen", parent);
            var screen = overlay.gameObject.AddComponent<ResultScreen>();
            var card = UIBuilder.Fill("Card", overlay, UIBuilder.Gold, UIBuilder.Hex("A56600"), 15, 250, 400, 420, 18);
            var face = UIBuilder.Fill("Face", card.transform, UIBuilder.Panel, UIBuilder.Hex("0D1220"), 2, 2, 396, 416, 16);
            var heading = UIBuilder.Label("Heading", face.transform, "", 21, UIBuilder.LightGold, 16, 20, 364, 64, TextAnchor.MiddleCenter);
            var score = UIBuilder.Label("FinalScore", face.transform, "", 24, Color.white, 16, 90, 364, 70, TextAnchor.MiddleCenter);
            var rewards = UIBuilder.Label("Rewards", face.transform, "", 13, UIBuilder.LightGold, 16, 168, 364, 38, TextAnchor.MiddleCenter);
            var next = Action("Next", face.transform, "NEXT LEVEL", 16, 226, 364); var retry = Action("Retry", face.transform, "RETRY", 16, 286, 364); var lobby = Action("Lobby", face.transform, "LOBBY", 16, 346, 364);
            screen.Configure(heading, score, rewards, next, retry, lobby); return screen;
        }

        /// <summary>
        /// Every overlay action button is 48 high and uses the same gold colour pair and font size
        /// 13.
        /// </summary>
        static Button Action(string name, Transform parent, string label, float x, float y, float width) =>
            UIBuilder.Button(name, parent, label, x, y, width, 48, UIBuilder.LightGold, UIBuilder.Hex("F2A80C"), 13);
    }

    /// <summary>
    /// Every slot may be left empty. Normal decides whether buttons get sprite art, Pressed and
    /// Disabled fall back to Normal, and a missing panel or icon sprite is skipped.
    /// </summary>
    public sealed class GameplayArtCatalog : ScriptableObject
    {
        public Sprite Normal, Pressed, Disabled, Main, Panel, Title, Back, Pause, Hint, Shuffle, Time, Shop;
    }

    public sealed class GameplayArtView : MonoBehaviour
    {
        /// <summary>
        /// Cached reference to the InteractionOverlay/Status text, which LateUpdate looks up until
        /// it is found.
        /// </summary>
        Text status;
        /// <summary>
        /// With no catalog, only the marker component is added, so LateUpdate still places the
        /// status line. Skin and Decor size their new art to each rect's size at the time of the
        /// call. GameplayContentLayout.Apply runs afterwards, and its Button step stretches those
        /// child images to the new button sizes, so moving Apply earlier would leave art at the old
        /// sizes.
        /// </summary>
        public static GameplayArtView Install(GameHUD hud, Button shop, GameplayArtCatalog art)
        {
            var existing = hud.GetComponent<GameplayArtView>(); if (existing) return existing;
            var view = hud.gameObject.AddComponent<GameplayArtView>(); if (!art) return view;
            var root = hud.transform;
            Decor(root.Find("HUDPanel"), art.Main); Decor(hud.ModeLabel.transform, art.Title);
            // Expects a child named Lobby directly under the HUD root. Its label moves to x 30,
            // width 48, which leaves room for the 20-unit back icon that Skin places at x 8.
            Skin(root.Find("Lobby").GetComponent<Button>(), art, art.Back, 20);
            UIBuilder.Place(root.Find("Lobby").GetComponentInChildren<Text>().rectTransform, 30, 0, 48, 36);
            // The pause button shows only its icon; its "II" text is hidden.
            Skin(hud.PauseButton, art, art.Pause, 24); hud.PauseButton.GetComponentInChildren<Text>().enabled = false;
            var icons = new[] { art.Hint, art.Shuffle, art.Time };
            // For a 60-high item button the 30-unit icon lands at x 8, y 15. The label starts at x
            // 43, to the right of the icon, and the third button's label uses a smaller font.
            for (int i = 0; i < 3; i++) { Skin(hud.ItemButtons[i], art, icons[i], 30); var label = hud.ItemButtons[i].GetComponentInChildren<Text>(); UIBuilder.Place(label.rectTransform, 43, 5, 76, 50); label.color = UIBuilder.LightGold; if (i == 2) label.fontSize = 11; }
            UIBuilder.Place((RectTransform)shop.transform, 292, 888, 126, 36); Skin(shop, art, art.Shop, 22);
            Decor(hud.Pause.transform.Find("Card"), art.Panel); Decor(hud.Result.transform.Find("Card"), art.Panel);
            // Inactive children are included, so buttons on overlays that are currently hidden are
            // skinned as well.
            foreach (var button in hud.Pause.GetComponentsInChildren<Button>(true)) FlowAction(button, art);
            foreach (var button in hud.Result.GetComponentsInChildren<Button>(true)) FlowAction(button, art);
            GameplayContentLayout.Apply(hud); GameplayControlsLayout.Install(hud, shop);
            GothicPanelShell.Flow(hud); GothicHeaderVisuals.Flow(hud);
            GameplayStageView.Install(hud, shop);
            return view;
        }
        /// <summary>
        /// Until the status text exists, LateUpdate returns at this point every frame. Once the
        /// text is found, it is placed one time, either by GameplayStageView or at the bottom-left
        /// fallback.
        /// </summary>
        void LateUpdate() {
            if (!status) {
                var t = transform.Find("InteractionOverlay/Status"); if (!t) return;
                status = t.GetComponent<Text>();
                // The stage-command arrangement owns this status line; only the
                // fallback receives the bottom-left geometry.
                if (GetComponent<GameplayStageView>()) GameplayStageView.PlaceStatus(status);
                else {
                    // Fallback geometry: anchored and pivoted at the bottom-left corner, offset 12
                    // to the right, 270x38, with left-aligned text.
                    var r=status.rectTransform; r.anchorMin=r.anchorMax=Vector2.zero;
                    r.pivot=Vector2.zero; r.anchoredPosition=new Vector2(12,0);
                    r.sizeDelta=new Vector2(270,38); status.alignment=TextAnchor.MiddleLeft;
                }
            }
            // Runs every frame while a stage view is present. Any drift from the 24,-870 position
            // or the 250x18 size triggers PlaceStatus again, so other code that moves the label is
            // overridden by the next LateUpdate.
            if (status && GetComponent<GameplayStageView>() &&
                (status.rectTransform.anchoredPosition != new Vector2(24,-870) ||
                status.rectTransform.sizeDelta != new Vector2(250,18))) GameplayStageView.PlaceStatus(status);
        }
        /// <summary>
        /// The art image is stretched over the target and made its first child, so it draws behind
        /// the rest. The face and outer gradients are turned off and the face fill made clear so
        /// the art shows through. The backing colour is darkened.
        /// </summary>
        static void Decor(Transform target, Sprite sprite) {
            if (!target || !sprite) return;
            var r = (RectTransform)target;
            var image = LobbyArtView.Picture("PanelArt", target, sprite, 0, 0, r.rect.width, r.rect.height);
            image.rectTransform.anchorMin=Vector2.zero; image.rectTransform.anchorMax=Vector2.one;
            image.rectTransform.offsetMin=image.rectTransform.offsetMax=Vector2.zero; image.transform.SetAsFirstSibling();
            var face = target.Find("Face"); if (face) { var gradient=face.GetComponent<UIGradient>(); if (gradient) gradient.enabled=false; var fill=face.GetComponent<Image>(); if (fill) fill.color=Color.clear; }
            var outer = target.GetComponent<UIGradient>(); if (outer) outer.enabled=false;
            var backing = target.GetComponent<Image>(); if (backing) backing.color=UIBuilder.Hex("160D25");
            // A sprite with nine-slice borders is drawn sliced. The multiplier is sprite width
            // over rect width, never below 1, and ×1.5 for the HUD panel. For example, an 812-wide
            // sprite on the 406-wide panel gives 2 × 1.5 = 3, and a higher multiplier draws the
            // borders thinner.
            if (sprite.border.sqrMagnitude>0) {
                image.type=Image.Type.Sliced; image.preserveAspect=false;
                image.pixelsPerUnitMultiplier=Mathf.Max(1,sprite.rect.width/r.rect.width)*(target.name == "HUDPanel" ? 1.5f : 1f);
            }
            // A child image of a Text would draw over the text. Instead the image is moved to the
            // parent with the same geometry and inserted at the text's index, which pushes the
            // text one place later so it renders above the art.
            if (target.GetComponent<Text>()) {
                image.transform.SetParent(target.parent,false);
                image.rectTransform.anchorMin=r.anchorMin; image.rectTransform.anchorMax=r.anchorMax;
                image.rectTransform.pivot=r.pivot; image.rectTransform.anchoredPosition=r.anchoredPosition;
                image.rectTransform.sizeDelta=r.sizeDelta; image.transform.SetSiblingIndex(target.GetSiblingIndex());
            }
        }
        /// <summary>
        /// Without a Normal sprite, Skin is used with no icon and takes its gradient branch.
        /// Otherwise a frame image becomes the target graphic for sprite swapping. Highlighted and
        /// selected states reuse Normal, so only press and disable change the look.
        /// </summary>
        static void FlowAction(Button button, GameplayArtCatalog art) {
            if (!art.Normal) { Skin(button, art, null, 0); return; }
            var r = (RectTransform)button.transform;
            var frame = UIBuilder.Rect("ButtonArt", button.transform, 0, 0, r.rect.width, r.rect.height).gameObject.AddComponent<DailyClaimImage>();
            frame.sprite = art.Normal; frame.color = Color.white; frame.raycastTarget = false;
            frame.transform.SetAsFirstSibling();
            var gradient = button.GetComponent<UIGradient>(); if (gradient) gradient.enabled=false;
            var shadow = button.GetComponent<Shadow>(); if (shadow) shadow.enabled=false;
            // The button's own Image is made transparent rather than removed, so it stays on the
            // button while the frame is what shows.
            button.GetComponent<Image>().color = Color.clear;
            button.targetGraphic=frame; button.transition=Selectable.Transition.SpriteSwap;
            button.spriteState=new SpriteState { highlightedSprite=art.Normal, selectedSprite=art.Normal, pressedSprite=art.Pressed ? art.Pressed : art.Normal, disabledSprite=art.Disabled ? art.Disabled : art.Normal };
            // The label is forced visible and moved to the last sibling so it draws over the
            // frame, and it ignores raycasts so taps reach the button.
            var label = button.GetComponentInChildren<Text>(true); if (label) {
                label.color=UIBuilder.Hex("EFD8A4"); label.enabled=true; label.raycastTarget=false;
                label.transform.SetAsLastSibling();
            }
        }
        /// <summary>
        /// Sprite art is used only when Normal exists and width over height is between 1.9 and 2.6.
        /// An item button at 126x60 (2.1) qualifies. The pause button at 48x36 (1.33) and the shop
        /// button at 126x36 (3.5) fall through to the gradient face.
        /// </summary>
        static void Skin(Button button, GameplayArtCatalog art, Sprite icon, float size) {
            var aspect = ((RectTransform)button.transform).rect.width / ((RectTransform)button.transform).rect.height;
            if (art.Normal && aspect>=1.9f && aspect<=2.6f) {
                var r = (RectTransform)button.transform;
                var image = LobbyArtView.Picture("ButtonArt", button.transform, art.Normal, 0, 0, r.rect.width, r.rect.height);
                image.transform.SetAsFirstSibling(); image.type = Image.Type.Simple;
                image.preserveAspect=true; button.targetGraphic=image;
                button.transition=Selectable.Transition.SpriteSwap;
                button.spriteState=new SpriteState { highlightedSprite=art.Normal, selectedSprite=art.Normal, pressedSprite=art.Pressed ? art.Pressed : art.Normal, disabledSprite=art.Disabled ? art.Disabled : art.Normal };
                var gradient = button.GetComponent<UIGradient>(); if (gradient) gradient.enabled = false;
                button.GetComponent<Image>().color = Color.clear;
            } else {
                var gradient = button.GetComponent<UIGradient>();
                if (gradient) { gradient.enabled = true; gradient.Top=UIBuilder.Hex("987640"); gradient.Bottom=UIBuilder.Hex("4E365B"); }
                button.GetComponent<Image>().color = Color.white;
                var r = (RectTransform)button.transform;
                var face = UIBuilder.Fill("ButtonFace",button.transform,UIBuilder.Hex("392047"),UIBuilder.Hex("180F29"),1,1,r.rect.width-2,r.rect.height-2,10);
                face.transform.SetAsFirstSibling(); button.targetGraphic=face; button.transition=Selectable.Transition.ColorTint;
            }
            // The icon sits 8 units from the left and is centred vertically at height/2 - size/2.
            // The text is then moved last so it draws above both the art and the icon.
            if (icon) LobbyArtView.Picture("ButtonIcon", button.transform, icon, 8, ((RectTransform)button.transform).rect.height/2-size/2, size, size);
            var text = button.GetComponentInChildren<Text>(true); if (text) { text.color=UIBuilder.LightGold; text.transform.SetAsLastSibling(); }
        }
    }

    public static class GameplayContentLayout
    {
        public static void Apply(GameHUD hud)
        {
            // The ContentRoot under HUDPanel marks the whole method as done, including the pause
            // and result steps below, so a second call changes nothing.
            var panel = hud.transform.Find("HUDPanel");
            if (panel.Find("ContentRoot")) return;
            // ContentRoot is 358 wide at x 24 in the 406-wide panel, leaving 24 on each side. Rows
            // stack inside its 122 height: timer 0–38, time bar 43–49, score and combo 59–85,
            // pairs 91–113, and the combo bar at 114–118.
            var content=UIBuilder.Rect("ContentRoot",panel,24,16,358,122);
            Place(hud.TimerLabel.transform,content,0,0,358,38);
            // The parent of each fill is the rounded backing created by Bar, so the whole bar
            // moves with its fill.
            Place(hud.TimeFill.transform.parent,content,0,43,358,6);
            Place(hud.ScoreLabel.transform,content,0,59,178,26);
            Place(hud.ComboLabel.transform,content,194,59,164,26);
            Place(hud.PairsLabel.transform,content,0,91,178,22);
            Place(hud.ComboStateLabel.transform,content,194,87,164,18);
            Place(hud.ComboFill.transform.parent,content,194,114,164,4);

            var card = hud.Pause.transform.Find("Card");
            var heading = card.Find("Face/Heading"); var note = card.Find("Face/Note");
            // Heading and note move out of Face into a card-level ContentRoot. Its 242 width at x
            // 44 centres it in the 330 card, and the buttons shrink to 30 high, spaced 40 apart.
            var pauseContent=UIBuilder.Rect("ContentRoot",card,44,80,242,180);
            Place(heading,pauseContent,0,0,242,26); Place(note,pauseContent,0,30,242,22);
            Button(hud.Pause.ResumeButton,pauseContent,0,62,242,30); Button(hud.Pause.RestartButton,pauseContent,0,102,242,30); Button(hud.Pause.LobbyButton,pauseContent,0,142,242,30);

            var resultCard=hud.Result.transform.Find("Card");
            // A 292 width at x 54 centres the content in the 400-wide card. The labels get smaller
            // fonts to fit the 46-high rows, and the buttons are 28 high, spaced 36 apart.
            var resultContent=UIBuilder.Rect("ContentRoot",resultCard,54,96,292,232);
            Place(hud.Result.Heading.transform,resultContent,0,0,292,46); hud.Result.Heading.fontSize=19;
            Place(hud.Result.ScoreLabel.transform,resultContent,0,48,292,46); hud.Result.ScoreLabel.fontSize=19;
            Place(hud.Result.RewardsLabel.transform,resultContent,0,96,292,24); hud.Result.RewardsLabel.fontSize=12;
            Button(hud.Result.NextButton,resultContent,0,128,292,28); Button(hud.Result.RetryButton,resultContent,0,164,292,28); Button(hud.Result.LobbyButton,resultContent,0,200,292,28);
        }
        /// <summary>
        /// SetParent keeps local values rather than the world position, so the coordinates given to
        /// UIBuilder.Place are relative to the new parent.
        /// </summary>
        static void Place(Transform target, Transform parent, float x, float y, float w, float h) {
            target.SetParent(parent,false); UIBuilder.Place((RectTransform)target,x,y,w,h);
        }
        /// <summary>
        /// Every child Image, including any art, face or icon layer added by skinning, is stretched
        /// to the new button size inset by 1. The label is placed with 4 units of padding on each
        /// side, so its width is w - 8.
        /// </summary>
        static void Button(Button button, Transform parent, float x, float y, float w, float h) {
            Place(button.transform,parent,x,y,w,h);
            foreach (var image in button.GetComponentsInChildren<Image>(true)) {
                if (image.transform==button.transform) continue;
                var r=image.rectTransform; r.anchorMin=Vector2.zero; r.anchorMax=Vector2.one; r.offsetMin=Vector2.one; r.offsetMax=-Vector2.one;
            }
            var text=button.GetComponentInChildren<Text>(true);
            UIBuilder.Place(text.rectTransform,4,0,w-8,h);
        }
    }
}
