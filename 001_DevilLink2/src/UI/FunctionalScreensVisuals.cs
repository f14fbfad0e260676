/*
 * Restyles the shop, daily check-in, lucky wheel, profile, settings and help screens of a
 * UIManager at runtime, in one pass run by Install. It first recolors panels and buttons and
 * frames each card, then builds wheel dividers and hides the shop's "Icon" text. It then adds
 * icons to shop rows, daily reward cards and wheel sectors from the gameplay art catalog, and
 * finally hands each screen to its own visuals installer. Frame and DailyFrame reparent a card's
 * existing children under a new ContentRoot, and both return early when one is already present, so
 * a card is wrapped at most once.
 */
using System.Linq;
using DevilLink2.Gameplay;
using UnityEngine;
using UnityEngine.UI;
namespace DevilLink2.UI
{
    public sealed class FunctionalScreensVisuals : MonoBehaviour
    {
        public static UIScreen[] Screens(UIManager ui)=>new UIScreen[]{ui.Shop,ui.Daily,ui.Wheel,ui.Profile,ui.Settings,ui.Help};
        public static void Install(UIManager ui)
        {
            // The added component marks the UIManager as already styled, so a second call changes
            // nothing.
            if(ui.GetComponent<FunctionalScreensVisuals>())return;
            ui.gameObject.AddComponent<FunctionalScreensVisuals>();
            var catalog=Resources.Load<GameplayArtCatalog>("DevilLink2GameplayArt");
            // Panels named GoldRim and Knob keep their own gradients.
            foreach(var screen in Screens(ui)){foreach(var panel in screen.GetComponentsInChildren<RoundedPanel>(true)){if(panel.name=="GoldRim"||panel.name=="Knob")continue;var gradient=panel.GetComponent<UIGradient>();if(gradient){gradient.Top=UIBuilder.Hex("30203F");gradient.Bottom=UIBuilder.Hex("140E24");}}
                foreach(var button in screen.GetComponentsInChildren<Button>(true)){var gradient=button.GetComponent<UIGradient>();if(gradient){gradient.Top=UIBuilder.Hex("533264");gradient.Bottom=UIBuilder.Hex("20132F");}foreach(var text in button.GetComponentsInChildren<Text>(true))text.color=UIBuilder.LightGold;var colors=button.colors;colors.normalColor=Color.white;colors.highlightedColor=new Color(1,.92f,.78f);colors.pressedColor=new Color(.72f,.62f,.8f);colors.disabledColor=new Color(.45f,.42f,.5f,.65f);colors.fadeDuration=.1f;button.colors=colors;}
                // The frame list is captured before framing, so the ContentRoot and
                // OriginalContent rects created by Frame are not picked up as panels.
                var frames=screen.GetComponentsInChildren<RoundedPanel>(true).Where(p=>p.name=="Card"||p.name=="Border"||p.name=="RewardCard").ToArray();
                foreach(var panel in frames)
                {
                    var art=screen==ui.Daily?Resources.Load<DailyPanelArt>("DevilLink2DailyPanelArt"):null;
                    // DailyFrame is used only for the daily screen and only when its panel art and
                    // sprite load; any other case falls back to Frame, with no sprite if the
                    // catalog is missing.
                    if(art&&art.Panel)DailyFrame(ui.Daily,panel.rectTransform,art.Panel);else Frame(panel.rectTransform,catalog?catalog.Main:null);
                    if(screen!=ui.Daily)GothicPanelShell.Functional(panel.rectTransform);
                }
            }
            // A 302x302 fill with radius 151, inset by 3, is placed inside the wheel's GoldRim.
            var rim=ui.Wheel.Wheel.parent.Find("GoldRim");UIBuilder.Fill("WheelFace",rim,UIBuilder.Hex("362043"),UIBuilder.Hex("170F28"),3,3,302,302,151);
            foreach(var slider in ui.Settings.GetComponentsInChildren<Slider>(true))if(slider.handleRect)slider.handleRect.GetComponent<Image>().color=UIBuilder.LightGold;
            var spinFrame=ui.Wheel.SpinButton.GetComponent<RoundedPanel>();if(spinFrame)spinFrame.Radius=43;
            // Each divider is a 1x148 bar pivoted at its top-center on the wheel's center and
            // rotated i*45 degrees, so divider 2 sits at 90. It is moved to first sibling so it
            // draws beneath the rest of the wheel.
            for(var i=0;i<RewardCatalog.WheelSectorCount;i++){var wedge=UIBuilder.Rect("SectorDivider"+i,ui.Wheel.Wheel,0,0,1,148);wedge.anchorMin=wedge.anchorMax=new Vector2(.5f,.5f);wedge.pivot=new Vector2(.5f,1);wedge.anchoredPosition=Vector2.zero;wedge.localRotation=Quaternion.Euler(0,0,i*45);var wedgeImage=wedge.gameObject.AddComponent<Image>();wedgeImage.color=UIBuilder.Gold;wedgeImage.raycastTarget=false;wedge.SetAsFirstSibling();}
            // Everything below needs the gameplay art catalog.
            if(!catalog)return;
            var chips=new[]{catalog.Hint,catalog.Shuffle,catalog.Time};var catalogArt=UIArtResources.Catalog;
            // Chip i goes with buy button i (Hint, Shuffle, Time). The icon takes the 44x44 slot
            // at (12,12), and the name and description shift to x=68 to clear it.
            for(var i=0;i<3;i++){var row=ui.Shop.BuyButtons[i].transform.parent;var text=row.Find("Icon");if(text)text.GetComponent<Text>().enabled=false;LobbyArtView.Picture("ProductIcon",row,chips[i],12,12,44,44);UIBuilder.Place(row.Find("Name")as RectTransform,68,10,290,28);UIBuilder.Place(row.Find("Description")as RectTransform,68,42,290,32);
                var button=ui.Shop.BuyButtons[i];var art=LobbyArtView.Picture("BuyArtwork",button.transform,catalog.Normal,0,0,112,46);
                // Pressed and disabled sprites fall back to Normal when absent. The gradient is
                // disabled and the base image made clear, so only the artwork shows.
                if(art){art.transform.SetAsFirstSibling();button.targetGraphic=art;button.transition=Selectable.Transition.SpriteSwap;button.spriteState=new SpriteState{highlightedSprite=catalog.Normal,selectedSprite=catalog.Normal,pressedSprite=catalog.Pressed?catalog.Pressed:catalog.Normal,disabledSprite=catalog.Disabled?catalog.Disabled:catalog.Normal};var gradient=button.GetComponent<UIGradient>();if(gradient)gradient.enabled=false;button.GetComponent<Image>().color=Color.clear;}
                // Keeps the price label drawn above the artwork added behind it.
                button.GetComponentInChildren<Text>().transform.SetAsLastSibling();
            }
            for(var i=0;i<RewardCatalog.CheckInDays;i++){
                var card=ui.Daily.RewardLabels[i].transform.parent;
                DailyRewardCardVisuals.Install(card);
                var day=card.Find("Day")as RectTransform;day.sizeDelta=new Vector2(106,24);UIBuilder.Place(ui.Daily.RewardLabels[i].rectTransform,4,62,106,20);UIBuilder.Place(ui.Daily.StateLabels[i].rectTransform,4,82,106,20);
                // Rewards are looked up by 1-based day. Any kind other than hint, shuffle or time
                // uses the coin icon, or no sprite when UIArtResources has no catalog.
                var reward=RewardCatalog.Daily(i+1);var sprite=reward.Kind==RewardKind.Hint?catalog.Hint:reward.Kind==RewardKind.Shuffle?catalog.Shuffle:reward.Kind==RewardKind.Time?catalog.Time:(catalogArt?catalogArt.CoinIcon:null);
                LobbyArtView.Picture("RewardIcon",card,sprite,39,26,36,34);
            }
            // The icon sits 108 out and the label 74 out from the same center (150,150): a 32px
            // icon at 134+16 and a 72x24 label at 114+36, 138+12. At angle 0 the icon lands at
            // (134,26); at 90 degrees it lands at (242,134).
            for(var i=0;i<RewardCatalog.WheelSectorCount;i++){var reward=RewardCatalog.Wheel(i+1);var sprite=reward.Kind==RewardKind.Hint?catalog.Hint:reward.Kind==RewardKind.Shuffle?catalog.Shuffle:reward.Kind==RewardKind.Time?catalog.Time:(catalogArt?catalogArt.CoinIcon:null);var angle=LuckyWheelScreen.SectorAngle(i+1)*Mathf.Deg2Rad;LobbyArtView.Picture("SectorIcon"+(i+1),ui.Wheel.Wheel,sprite,134+Mathf.Sin(angle)*108,134-Mathf.Cos(angle)*108,32,32);UIBuilder.Place(ui.Wheel.SectorLabels[i].rectTransform,114+Mathf.Sin(angle)*74,138-Mathf.Cos(angle)*74,72,24);ui.Wheel.SectorLabels[i].fontSize=9;}
            if(catalogArt){LobbyArtView.Picture("PointerGem",ui.Wheel.Wheel.parent,catalogArt.PointerGem,181,99,24,32);
                AddTitleIcon(ui.Settings,catalogArt.SettingsIcon);AddTitleIcon(ui.Help,catalogArt.HelpIcon);}
            // These installers run even when UIArtResources has no catalog, so they receive that
            // null value.
            WheelVisualDesign.Install(ui.Wheel,catalog,catalogArt);WheelRewardPopup.Install(ui.Wheel,catalog,catalogArt);DailyButtonVisuals.Install(ui.Daily,catalog);ShopProductVisuals.Install(ui.Shop,catalogArt);ProfileOverviewView.Install(ui.Profile,catalogArt,catalog);SettingsControlsVisuals.Install(ui.Settings);HelpFaqVisuals.Install(ui.Help);GothicHeaderVisuals.Functional(ui);ShopRecordsView.Install(ui.Shop);WheelNativeRendering.Install(ui.Wheel);
        }
        /// <summary>
        /// Only the first Text named Title directly under a Face gets the 28px icon, and the title
        /// is shifted right to x=52 to make room.
        /// </summary>
        private static void AddTitleIcon(UIScreen screen,Sprite sprite)
        {foreach(var text in screen.GetComponentsInChildren<Text>(true))if(text.name=="Title"&&text.transform.parent.name=="Face"){LobbyArtView.Picture("TitleIcon",text.transform.parent,sprite,16,18,28,28);UIBuilder.Place(text.rectTransform,52,14,252,44);break;}}
        /// <summary>
        /// Resizes the daily card to 410x700 and places a sliced panel sprite behind it. The old
        /// Face moves into a 346x612 content area inset 32 by 44, and the labels, buttons and seven
        /// reward cards are laid out inside it.
        /// </summary>
        private static void DailyFrame(DailyCheckInScreen screen,RectTransform card,Sprite sprite)
        {
            if(card.Find("ContentRoot"))return;UIBuilder.Place(card,10,116,410,700);var oldFace=card.Find("Face")as RectTransform;
            var content=UIBuilder.Rect("ContentRoot",card,32,44,346,612);var original=UIBuilder.Rect("OriginalContent",content,0,0,346,612);oldFace.SetParent(original,false);UIBuilder.Place(oldFace,0,0,346,612);
            // Card and face backgrounds are cleared so only the unified sprite panel shows.
            var cardGradient=card.GetComponent<UIGradient>();if(cardGradient)cardGradient.enabled=false;card.GetComponent<Image>().color=Color.clear;var oldGradient=oldFace.GetComponent<UIGradient>();if(oldGradient)oldGradient.enabled=false;oldFace.GetComponent<Image>().color=Color.clear;
            var background=UIBuilder.Rect("DailyUnifiedPanel",card,0,0,410,700).gameObject.AddComponent<DailyPanelImage>();background.sprite=sprite;background.type=Image.Type.Sliced;background.pixelsPerUnitMultiplier=5;background.color=Color.white;background.raycastTarget=false;background.transform.SetAsFirstSibling();
            var title=oldFace.Find("Title")as RectTransform;UIBuilder.Place(title,60,10,226,44);title.GetComponent<Text>().alignment=TextAnchor.MiddleCenter;
            UIBuilder.Place(screen.CloseButton.transform as RectTransform,288,10,46,44);UIBuilder.Place(screen.ProgressLabel.rectTransform,12,64,322,30);
            // Days fill three columns 118 apart and rows 112 apart from y=108, and day 7 (i==6) is
            // centered in column 1. For example, i=4 goes to (118,220) and i=6 to (118,332).
            for(var i=0;i<RewardCatalog.CheckInDays;i++){var reward=screen.RewardLabels[i].transform.parent as RectTransform;UIBuilder.Place(reward,i==6?118:i%3*118,108+i/3*112,110,104);}
            UIBuilder.Place(screen.BalanceLabel.rectTransform,12,450,322,36);UIBuilder.Place(screen.ClaimButton.transform as RectTransform,64,496,218,48);UIBuilder.Place(screen.FeedbackLabel.rectTransform,12,550,322,60);
        }
        /// <summary>
        /// Wraps the card's current children in an OriginalContent rect the size of the card. It is
        /// uniformly scaled to fit a ContentRoot inset 12 horizontally and 16 vertically, then
        /// centered. For a 400x300 card, the content is 376x268 and the scale is min(0.94,
        /// 0.893)=0.893, giving a 357.3x268 block offset 9.33 horizontally and 0 vertically.
        /// </summary>
        private static void Frame(RectTransform card,Sprite sprite)
        {
            // Children are snapshotted before ContentRoot is created so ContentRoot is not moved
            // into itself. The slice multiplier is the sprite width over the card width, at least
            // 1. The 10x10 Amethyst fill at the top center is rotated 45 degrees into a diamond.
            if(card.Find("ContentRoot"))return;var children=card.Cast<Transform>().ToArray();var content=UIBuilder.Rect("ContentRoot",card,12,16,card.rect.width-24,card.rect.height-32);var original=UIBuilder.Rect("OriginalContent",content,0,0,card.rect.width,card.rect.height);foreach(var child in children)child.SetParent(original,false);var scale=Mathf.Min(content.rect.width/card.rect.width,content.rect.height/card.rect.height);original.localScale=Vector3.one*scale;original.anchoredPosition=new Vector2((content.rect.width-card.rect.width*scale)/2,-(content.rect.height-card.rect.height*scale)/2);if(sprite){var background=LobbyArtView.Picture("FunctionalFrame",card,sprite,0,0,card.rect.width,card.rect.height);background.type=Image.Type.Sliced;background.preserveAspect=false;background.pixelsPerUnitMultiplier=Mathf.Max(1,sprite.rect.width/card.rect.width);background.transform.SetAsFirstSibling();var gradient=card.GetComponent<UIGradient>();if(gradient)gradient.enabled=false;card.GetComponent<Image>().color=Color.clear;}var gem=UIBuilder.Fill("Amethyst",card,UIBuilder.Hex("DBA6F7"),UIBuilder.Hex("6B267F"),card.rect.width/2-5,4,10,10,1);gem.transform.localRotation=Quaternion.Euler(0,0,45);
        }
    }
}
