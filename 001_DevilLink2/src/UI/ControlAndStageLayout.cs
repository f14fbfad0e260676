/*
 * Restyles the gameplay HUD and several popup cards at runtime. It moves existing UI objects,
 * hides their original art, and adds new images and labels through UIBuilder.
 * GameplayControlsLayout hides the original mode and item texts but keeps them as data sources,
 * copying their text into new labels every frame. GameplayStageView places the board, HUD panel,
 * bars, item rail and footer on a fixed pixel layout, skipping any art whose sprite is missing.
 * GothicHeaderVisuals hands popup cards to PopupLayout with a kind, and GothicPanelShell paints a
 * shared sliced panel behind cards, resizing functional ones first.
 */
namespace DevilLink2.UI {
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class GameplayControlsLayout : MonoBehaviour {
        /// <summary>
        /// One tint is shared by the buttons' disabled color and by the icon color Refresh applies
        /// to non-interactable items, so both paths look the same.
        /// </summary>
        private static readonly Color DisabledControlTint = new Color(.45f,.41f,.50f,1f);
        /// <summary>
        /// These arrays have three slots. Install and Refresh index 0 to 2, so the HUD must supply
        /// at least three item buttons.
        /// </summary>
        private readonly Image[] itemIcons=new Image[3]; private Text sourceTitle; private readonly Text[] sourceItems=new Text[3];
        private Text mode; private Text level; private readonly Text[] names=new Text[3],counts=new Text[3]; private Button[] itemButtons;
        /// <summary>
        /// Returns the component already on the HUD if there is one, so a second call does not add
        /// duplicate labels. Expects a child named Lobby that carries a Button.
        /// </summary>
        public static GameplayControlsLayout Install(GameHUD hud,Button shop){ var existing=hud.GetComponent<GameplayControlsLayout>();if(existing)return existing;
            var c=hud.gameObject.AddComponent<GameplayControlsLayout>(); var lobby=hud.transform.Find("Lobby").GetComponent<Button>(); var lobbyText=lobby.GetComponentInChildren<Text>(true);
            lobbyText.text="LOBBY"; UIBuilder.Place((RectTransform)lobby.transform,12,8,86,44); var lobbyArt=lobby.transform.Find("ButtonArt") as RectTransform;
            if(lobbyArt)UIBuilder.Place(lobbyArt,9,0,68,40); IconOnly(lobby,lobbyText);
            // With these numbers the content root starts at x 27 and is 22+8+42 = 72 wide. The
            // icon sits at 0 and the label at 30, 42 wide.
            var shoppingText=shop.GetComponentInChildren<Text>(true); Pair(shop,shoppingText,27,22,8,42); CardFace(shop);
            var pause=hud.PauseButton;UIBuilder.Place((RectTransform)pause.transform,332,8,86,44);var pauseText=pause.GetComponentInChildren<Text>(true);pauseText.text="PAUSE";
            pauseText.enabled=false;pauseText.fontSize=10;IconOnly(pause,pauseText);
            // The frame art is taken to be the sibling just before the mode label. It is restyled
            // only when that sibling is named PanelArt.
            c.sourceTitle=hud.ModeLabel;c.sourceTitle.enabled=false;var src=c.sourceTitle.rectTransform; var art=src.GetSiblingIndex()>0?src.parent.GetChild(src.GetSiblingIndex()-1) as RectTransform:null;
            // Sliced mode is used only when the sprite has a non-zero border on some side.
            // Otherwise the image keeps its current type.
            if(art&&art.name=="PanelArt"){UIBuilder.Place(art,100,5,230,50);var img=art.GetComponent<Image>();if(img&&img.sprite&&img.sprite.border.sqrMagnitude>0){img.type=Image.Type.Sliced;img.preserveAspect=false;img.pixelsPerUnitMultiplier=5;}}
            // The new mode and level labels are children of the mode label, whose Text component
            // is disabled. Its GameObject stays active, so the children still render.
            UIBuilder.Place(src,100,5,230,50); c.mode=UIBuilder.Label("ModeName",c.sourceTitle.transform,"",16,UIBuilder.LightGold,20,7,190,20,TextAnchor.MiddleCenter);
            c.level=UIBuilder.Label("LevelNumber",c.sourceTitle.transform,"",11,UIBuilder.Hex("D8C4A2"),20,29,190,15,TextAnchor.MiddleCenter);
            // Kept so Refresh can read each button's interactable state.
            c.itemButtons=hud.ItemButtons;
            // The original item text is hidden but still read every frame by Refresh.
            for(int i=0;i<3;i++){var b=hud.ItemButtons[i]; c.sourceItems[i]=b.GetComponentInChildren<Text>(true);c.sourceItems[i].enabled=false; CardFace(b);
                // If the button has no ButtonIcon child, that itemIcons slot stays null and
                // Refresh skips its tint.
                var r=UIBuilder.Rect("IconRoot",b.transform,12,14,32,32);var icon=b.transform.Find("ButtonIcon");if(icon){icon.SetParent(r,false);Center((RectTransform)icon,32,32);c.itemIcons[i]=icon.GetComponent<Image>();}
                // The text column is 60 wide at x 54. The name takes the top 18 pixels and the
                // count sits below it at y 21.
                var txt=UIBuilder.Rect("TextRoot",b.transform,54,8,60,44); c.names[i]=UIBuilder.Label("Label",txt,"",10,UIBuilder.Hex("D5C19E"),0,0,60,18,TextAnchor.MiddleCenter);
                c.counts[i]=UIBuilder.Label("InventoryCount",txt,"",16,UIBuilder.LightGold,0,21,60,22,TextAnchor.MiddleCenter);
                // Best fit shrinks long counts from 16 down to 10 rather than letting them
                // overflow.
                c.counts[i].resizeTextForBestFit=true;c.counts[i].resizeTextMinSize=10;c.counts[i].resizeTextMaxSize=16;}
            // Fills the labels once so they are correct before the first LateUpdate.
            c.Refresh();return c;}
        /// <summary>
        /// Hides the old art graphics and clears the button's own Image. That Image keeps
        /// raycastTarget, so the button still receives clicks.
        /// </summary>
        private static void CardFace(Button button){foreach(var n in new[]{"ButtonArt","ButtonFace","ItemArtwork"}){var t=button.transform.Find(n);if(t){var g=t.GetComponent<Graphic>();if(g)g.enabled=false;}}
            var gradient=button.GetComponent<UIGradient>();if(gradient)gradient.enabled=false;var shadow=button.GetComponent<Shadow>();if(shadow)shadow.enabled=false;
            var image=button.GetComponent<Image>();image.color=Color.clear;image.raycastTarget=true;
            // The face is inset 1 pixel on each side, sized from the button's rect as it is at
            // this moment.
            var r=(RectTransform)button.transform;var face=UIBuilder.Rect("ControlCardFace",button.transform,1,1,r.rect.width-2,r.rect.height-2).gameObject.AddComponent<Image>();
            face.sprite=Resources.Load<Sprite>("LobbyNavigation/ButtonFace");face.type=Image.Type.Sliced;face.pixelsPerUnitMultiplier=3;
            // With no sprite found, the face falls back to a solid dark color.
            face.color=face.sprite?Color.white:UIBuilder.Hex("281A34");face.raycastTarget=false;face.transform.SetAsFirstSibling();
            // Normal, highlighted and selected are all white, so only pressing and disabling
            // change the face. A fade of zero makes changes immediate.
            button.targetGraphic=face;button.transition=Selectable.Transition.ColorTint;var colors=button.colors;colors.highlightedColor=colors.selectedColor=colors.normalColor=Color.white;
            colors.pressedColor=new Color(.8f,.74f,.87f,1);colors.disabledColor=DisabledControlTint;colors.colorMultiplier=1;colors.fadeDuration=0;button.colors=colors;}
        /// <summary>
        /// Icon-only buttons use no transition, so pressing gives no tint feedback. The clear Image
        /// stays the target and still takes clicks.
        /// </summary>
        private static void IconOnly(Button button,Text label){label.enabled=false;foreach(var n in new[]{"ButtonArt","ButtonFace","IconButtonFace"}){var t=button.transform.Find(n);if(t){var g=t.GetComponent<Graphic>();if(g)g.enabled=false;}}
            var gradient=button.GetComponent<UIGradient>();if(gradient)gradient.enabled=false;var image=button.GetComponent<Image>();image.color=Color.clear;image.raycastTarget=true;
            var shadow=button.GetComponent<Shadow>();if(shadow)shadow.enabled=false;button.targetGraphic=image;button.transition=Selectable.Transition.None;
            var icon=button.transform.Find("ButtonIcon") as RectTransform;if(icon){Center(icon,40,40);var iconImage=icon.GetComponent<Image>();iconImage.preserveAspect=true;iconImage.color=Color.white;iconImage.raycastTarget=false;}
        }
        /// <summary>
        /// The root spans the full button height and is iconSize+gap+textWidth wide.
        /// </summary>
        private static void Pair(Button b,Text label,float x,float iconSize,float gap,float textWidth){var root=UIBuilder.Rect("ControlContentRoot",b.transform,x,0,iconSize+gap+textWidth,((RectTransform)b.transform).rect.height);
            // The icon is centered vertically. In a root 44 tall, a 22 pixel icon sits at y
            // (44-22)/2 = 11.
            var icon=b.transform.Find("ButtonIcon");if(icon){icon.SetParent(root,false);UIBuilder.Place((RectTransform)icon,0,(root.rect.height-iconSize)/2,iconSize,iconSize);icon.GetComponent<Image>().preserveAspect=true;}
            label.transform.SetParent(root,false);UIBuilder.Place(label.rectTransform,iconSize+gap,0,textWidth,root.rect.height);label.alignment=TextAnchor.MiddleCenter;
        }
        /// <summary>
        /// Pivot and both anchors sit at the parent's center, so the child keeps its fixed size
        /// whatever the parent's size.
        /// </summary>
        private static void Center(RectTransform r,float w,float h){r.pivot=r.anchorMin=r.anchorMax=new Vector2(.5f,.5f);r.anchoredPosition=Vector2.zero;r.sizeDelta=new Vector2(w,h);}
        /// <summary>
        /// Polls after all Update calls so the labels show text the HUD set during this frame.
        /// </summary>
        private void LateUpdate(){Refresh();}
        /// <summary>
        /// Only the first two lines of the title are used. For "A\nB" mode shows "A" and level
        /// shows "B"; with no newline the level is empty.
        /// </summary>
        public void Refresh(){if(sourceTitle){var lines=sourceTitle.text.Split('\n');mode.text=lines[0];level.text=lines.Length>1?lines[1]:"";}
            // Splits at the last newline, so the name may itself contain newlines. For "X\n3" the
            // name is "X" and the count "3"; with no newline the whole text is the name and the
            // count is empty.
            for(int i=0;i<3;i++)if(sourceItems[i]){var raw=sourceItems[i].text;var split=raw.LastIndexOf('\n');var name=split<0?raw:raw.Substring(0,split);
                // Only the third slot shortens "+30 SECONDS" to "+30 SEC".
                names[i].text=i==2&&name=="+30 SECONDS"?"+30 SEC":name;counts[i].text=split<0?"":raw.Substring(split+1);
                // Colors are recomputed each frame from the button's interactable state, so they
                // follow enable and disable changes.
                var available=itemButtons[i].IsInteractable();names[i].color=UIBuilder.Hex(available?"D5C19E":"8D8299");counts[i].color=available?UIBuilder.LightGold:UIBuilder.Hex("9C8DA8");
                if(itemIcons[i])itemIcons[i].color=available?Color.white:DisabledControlTint;}}
    }

    /// <summary>
    /// The added component has no members of its own. Its presence only marks the layout as
    /// installed.
    /// </summary>
    public sealed class GameplayStageView : MonoBehaviour {
        public static readonly Vector2 BoardArea=new Vector2(418,528);
        public static void Install(GameHUD hud,Button shop){
            if(hud.GetComponent<GameplayStageView>())return;
            // Returns before adding the marker when no BoardView exists, so a later call can still
            // install.
            var board=hud.GetComponentInChildren<DevilLink2.Presentation.BoardView>(true);if(!board)return;
            hud.gameObject.AddComponent<GameplayStageView>();
            var root=hud.transform;
            // The full-screen backdrop becomes the first sibling, so it draws behind everything.
            var backdrop=Picture("GameplayBackdrop",root,"Backdrop",0,0,ScreenLayout.Width,ScreenLayout.Height,false);if(backdrop)backdrop.transform.SetAsFirstSibling();
            // The stage takes the board's sibling index, pushing the board one later so the frame
            // draws behind it. The frame spans x 4 to 426 and y 220 to 760 around a board at 6 to
            // 424 and 226 to 754, a margin of 2 pixels at the sides and 6 at top and bottom.
            var stage=Picture("GameplayBoardStage",root,"BoardFrame",4,220,422,540,true);if(stage)stage.transform.SetSiblingIndex(board.transform.GetSiblingIndex());
            UIBuilder.Place((RectTransform)board.transform,6,226,BoardArea.x,BoardArea.y);board.EnableResponsiveLayout();

            // The 406 by 142 panel with content inset 24,12 leaves a 358 by 118 area. The rows
            // below use that width.
            var panel=(RectTransform)root.Find("HUDPanel"); UIBuilder.Place(panel,12,64,406,142); var content=(RectTransform)panel.Find("ContentRoot"); UIBuilder.Place(content,24,12,358,118);
            // The time bar's track, the fill's parent, sits under the 38 pixel timer row.
            UIBuilder.Place(hud.TimerLabel.rectTransform,0,0,358,38);hud.TimerLabel.fontSize=32;UIBuilder.Place((RectTransform)hud.TimeFill.transform.parent,0,44,358,8);
            // Score and combo share a row: 0 to 204 and 218 to 358.
            UIBuilder.Place(hud.ScoreLabel.rectTransform,0,62,204,24);hud.ScoreLabel.fontSize=17;UIBuilder.Place(hud.ComboLabel.rectTransform,218,62,140,24);hud.ComboLabel.fontSize=15;
            UIBuilder.Place(hud.PairsLabel.rectTransform,0,92,204,20);hud.PairsLabel.fontSize=12;UIBuilder.Place(hud.ComboStateLabel.rectTransform,218,89,140,16);hud.ComboStateLabel.fontSize=10;
            UIBuilder.Place((RectTransform)hud.ComboFill.transform.parent,218,114,140,4);
            // Both bar tracks lose their gradient and get a dark color. With the capsule sprite,
            // the 4 pixel combo bar uses multiplier 16 against 8 for the time bar, which draws its
            // sliced borders half as large.
            var capsule=Resources.Load<Sprite>("ProfileProgressCapsule");foreach(var fill in new[]{hud.TimeFill,hud.ComboFill}){var track=fill.transform.parent.GetComponent<Image>();var gradient=track.GetComponent<UIGradient>();if(gradient)gradient.enabled=false;track.color=UIBuilder.Hex("30213D");if(track is RoundedPanel rp)rp.Radius=fill==hud.TimeFill?4:2;if(capsule){fill.sprite=capsule;fill.type=Image.Type.Sliced;fill.pixelsPerUnitMultiplier=fill==hud.TimeFill?8:16;}}


            // The rail takes the first item button's index, so it draws behind that button and
            // later siblings.
            var rail=Picture("GameplayItemRail",root,"ActionRail",8,770,414,156,true);if(rail)rail.transform.SetSiblingIndex(hud.ItemButtons[0].transform.GetSiblingIndex());
            // The 126 wide buttons step by 140, at x 12, 152 and 292, so the third ends at 418.
            for(int i=0;i<hud.ItemButtons.Length;i++)UIBuilder.Place((RectTransform)hud.ItemButtons[i].transform,12+i*140,780,126,60);
            UIBuilder.Place(hud.FeedbackLabel.rectTransform,24,844,382,22);
            var hint=root.Find("Instructions").GetComponent<Text>();UIBuilder.Place(hint.rectTransform,24,892,250,28);hint.fontSize=10;hint.color=UIBuilder.Hex("AE9FBB");hint.alignment=TextAnchor.MiddleLeft;
            UIBuilder.Place((RectTransform)shop.transform,292,884,126,36);
            // Copies each button's normal color into highlighted and selected, so hover and
            // selection cause no visible change.
            foreach(var button in new[]{root.Find("Lobby").GetComponent<Button>(),hud.PauseButton,hud.ItemButtons[0],hud.ItemButtons[1],hud.ItemButtons[2],shop}){var c=button.colors;c.highlightedColor=c.selectedColor=c.normalColor;c.fadeDuration=0;button.colors=c;}
            var status=root.Find("InteractionOverlay/Status");if(status)GameplayStageView.PlaceStatus(status.GetComponent<Text>());
        }
        /// <summary>
        /// The status line sits at y 870, between the feedback row (844 to 866) and the hint (892).
        /// It ignores raycasts so it does not block clicks.
        /// </summary>
        public static void PlaceStatus(Text status){UIBuilder.Place(status.rectTransform,24,870,250,18);status.fontSize=10;status.alignment=TextAnchor.MiddleLeft;status.color=UIBuilder.Hex("BEA9C8");status.raycastTarget=false;}
        /// <summary>
        /// Returns null when the sprite is missing under GameplayStage, and every caller checks for
        /// that.
        /// </summary>
        private static Image Picture(string name,Transform parent,string resource,float x,float y,float w,float h,bool sliced){var s=Resources.Load<Sprite>("GameplayStage/"+resource);if(!s)return null;var image=LobbyArtView.Picture(name,parent,s,x,y,w,h);image.preserveAspect=false;image.type=sliced?Image.Type.Sliced:Image.Type.Simple;image.pixelsPerUnitMultiplier=2;return image;}
    }

    internal static class GothicHeaderVisuals {
        /// <summary>
        /// Profile, Settings and Help cards are found under Border, the rest under Card. Screens
        /// without one are skipped.
        /// </summary>
        internal static void Functional(UIManager ui){foreach(var s in FunctionalScreensVisuals.Screens(ui)){var card=s.transform.Find(s==ui.Profile||s==ui.Settings||s==ui.Help?"Border":"Card") as RectTransform;if(!card)continue;
            // The title must be named Title with a parent named Face. Close may be absent, which
            // passes null.
            var title=card.GetComponentsInChildren<Text>(true).FirstOrDefault(t=>t.name=="Title"&&t.transform.parent.name=="Face");var close=card.GetComponentsInChildren<Button>(true).FirstOrDefault(b=>b.name=="Close");
            // Any screen not matched here, Help included, gets the Help style.
            var kind=s==ui.Daily?PopupKind.Daily:s==ui.Wheel?PopupKind.Wheel:s==ui.Shop?PopupKind.Shop:s==ui.Profile?PopupKind.Profile:s==ui.Settings?PopupKind.Settings:PopupKind.Help;if(title)PopupLayout.Install(card,title,close,kind);}}
        internal static void Flow(GameHUD hud){
            // The pause card gets a layout only when a Heading text exists. The result card is
            // always installed.
            var pause=hud.Pause.transform.Find("Card") as RectTransform;var title=pause.GetComponentsInChildren<Text>(true).FirstOrDefault(t=>t.name=="Heading");if(title)PopupLayout.Install(pause,title,null,PopupKind.Pause);
            PopupLayout.Install(hud.Result.transform.Find("Card") as RectTransform,hud.Result.Heading,null,PopupKind.Result);
        }
    }
    internal static class GothicPanelShell {
        /// <summary>
        /// Loaded on each access. A missing asset gives null, which makes both entry points do
        /// nothing.
        /// </summary>
        private static Sprite Panel { get { var art=Resources.Load<DailyPanelArt>("DevilLink2DailyPanelArt"); return art?art.Panel:null; } }
        /// <summary>
        /// Skips cards already painted and cards without ContentRoot/OriginalContent.
        /// </summary>
        internal static void Functional(RectTransform card){var sprite=Panel;if(!sprite||card.Find("UnifiedGothicPanel"))return;var content=card.Find("ContentRoot") as RectTransform;var face=content?content.Find("OriginalContent") as RectTransform:null;if(!face)return;
            // A 300 by 400 card becomes min(430, 364) = 364 by 488. It is shifted 32 left and 44
            // up, half of the growth on each axis.
            var oldSize=card.rect.size;var width=Mathf.Min(430f,oldSize.x+64);var height=oldSize.y+88;var pos=card.anchoredPosition;card.anchoredPosition=new Vector2(pos.x-(width-oldSize.x)*.5f,pos.y+(height-oldSize.y)*.5f);card.sizeDelta=new Vector2(width,height);
            // The face is only ever shrunk, then centered. With content 316 by 400 and a face 400
            // by 300, scale is 0.79, giving 316 by 237 at offset (0, -81.5).
            UIBuilder.Place(content,24,44,width-48,height-88);var scale=Mathf.Min(1,Mathf.Min(content.rect.width/face.rect.width,content.rect.height/face.rect.height));face.localScale=Vector3.one*scale;face.anchoredPosition=new Vector2((content.rect.width-face.rect.width*scale)*.5f,-(content.rect.height-face.rect.height*scale)*.5f);Paint(card,sprite);}
        /// <summary>
        /// Pause and result cards get the panel without being resized.
        /// </summary>
        internal static void Flow(GameHUD hud){var sprite=Panel;if(!sprite)return;Paint(hud.Pause.transform.Find("Card") as RectTransform,sprite);Paint(hud.Result.transform.Find("Card") as RectTransform,sprite);}
        private static void ClearSurface(Transform target){if(!target)return;var gradient=target.GetComponent<UIGradient>();if(gradient)gradient.enabled=false;var image=target.GetComponent<Image>();if(image)image.color=Color.clear;var shadow=target.GetComponent<Shadow>();if(shadow)shadow.enabled=false;}
        /// <summary>
        /// Old frame children are deactivated rather than destroyed.
        /// </summary>
        private static void Paint(RectTransform card,Sprite sprite){if(!card||card.Find("UnifiedGothicPanel"))return;ClearSurface(card);foreach(var old in new[]{"FunctionalFrame","Amethyst","PanelArt"}){var t=card.Find(old);if(t)t.gameObject.SetActive(false);}
            // The face is looked for directly under the card, or else under
            // ContentRoot/OriginalContent.
            var face=card.Find("Face");if(!face&&card.Find("ContentRoot"))face=card.Find("ContentRoot").Find("OriginalContent/Face");ClearSurface(face);
            // The panel covers the whole card, sits first so content draws above it, and ignores
            // raycasts.
            var panel=UIBuilder.Rect("UnifiedGothicPanel",card,0,0,card.rect.width,card.rect.height).gameObject.AddComponent<DailyPanelImage>();
            panel.sprite=sprite;panel.type=Image.Type.Sliced;panel.pixelsPerUnitMultiplier=5;panel.raycastTarget=false;panel.color=Color.white;panel.transform.SetAsFirstSibling();
        }
    }
    /// <summary>
    /// Holds a question and answer set once at construction, with no setters.
    /// </summary>
    public sealed class HelpFaq {
        public string Question { get; } public string Answer { get; }
        public HelpFaq(string question,string answer){Question=question;Answer=answer;}
    }
}
