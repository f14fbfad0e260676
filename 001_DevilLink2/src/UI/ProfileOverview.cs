/*
 * Rebuilds the profile card as a richer overlay on top of an already built ProfileScreen, reusing
 * its avatar frame, nickname label and edit buttons instead of duplicating them. Install runs once
 * per screen: it reparents those pieces under a new "ProfileOverview" rect, hides the screen's
 * plain text groups, and builds cards, currency rows and per-mode progress bars.
 * ProfileScreen.Refresh calls Refresh here to fill coins, tickets and cleared counts. LateUpdate
 * then reflows every element by child name whenever the overview's width changes, so the names
 * given in Install and those looked up in LateUpdate must stay in step.
 */
using DevilLink2.Gameplay;
using DevilLink2.Persistence;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>
    /// Asset holding extra profile art, loaded by Install from Resources under the name
    /// "ProfileVisualArt"; when it is absent the tickets card shows no icon.
    /// </summary>
    [CreateAssetMenu(menuName = "DevilLink/Profile Visual Art")]
    public sealed class ProfileVisualArt : ScriptableObject
    {
        public Sprite Ticket;
    }

    /// <summary>Profile presentation overlay that preserves ProfileScreen behaviour and references.</summary>
    public sealed class ProfileOverviewView : MonoBehaviour
    {
        /// <summary>
        /// One entry per game mode index 0 to 2, filled in Install and written by Refresh and
        /// LateUpdate.
        /// </summary>
        private readonly Text[] cleared = new Text[3];
        private readonly Image[] fills = new Image[3];
        private Text coins; private Text tickets; private Sprite panelSprite; private RectTransform overview;
        /// <summary>
        /// Starts at -1 so the first LateUpdate never matches a real width and always runs the
        /// layout pass.
        /// </summary>
        private float lastWidth=-1f;
        /// <summary>
        /// Last cleared count per mode, kept so LateUpdate can resize the fills without the save
        /// data.
        /// </summary>
        private readonly int[] progress=new int[3];

        public static void Install(ProfileScreen screen, LobbyArtCatalog art, GameplayArtCatalog buttons)
        {
            // Returns early if the screen already carries the component, so repeated calls never
            // build a second overlay.
            if (screen.GetComponent<ProfileOverviewView>()) return;
            var view = screen.gameObject.AddComponent<ProfileOverviewView>();
            // AvatarLabel sits in the "Avatar" fill, which sits in the screen's "Face" panel, so
            // this resolves to the face that all later Find calls search.
            Transform card = screen.AvatarLabel.transform.parent.parent;
            view.overview = UIBuilder.Rect("ProfileOverview", card, 0, 0, 320, 404);
            var source = Resources.Load<Sprite>("WheelNative/Inventory");
            // The sprite is a new runtime object with 40-pixel borders on every side so cards can
            // nine-slice it; OnDestroy releases it. If the resource is missing, panelSprite stays
            // null.
            if (source) view.panelSprite = Sprite.Create(source.texture, source.rect, Vector2.one*0.5f, 100f,0,SpriteMeshType.FullRect, new Vector4(40,40,40,40));

            var avatarFrame = (RectTransform)screen.AvatarLabel.transform.parent;
            avatarFrame.SetParent(view.overview,false); UIBuilder.Place(avatarFrame, 120,0,80,80);
            // The frame's own fill and gradient are turned off so only the plate and badge images
            // show behind the avatar.
            var frameGraphic=avatarFrame.GetComponent<Graphic>(); if(frameGraphic) frameGraphic.enabled=false;
            var frameGradient=avatarFrame.GetComponent<UIGradient>(); if(frameGradient) frameGradient.enabled=false;
            var plate=view.Image("AvatarPlate",avatarFrame,Resources.Load<Sprite>("WheelNative/SpinFace"),0,0,80,80);
            // First sibling draws the plate behind the badge and label.
            plate.preserveAspect=true; plate.transform.SetAsFirstSibling();
            var badge=view.Image("AvatarBadge",avatarFrame,Resources.Load<Sprite>("WheelOrnaments/Spin_Ornament_Ornate"),-8,-8,96,96);
            badge.preserveAspect=true;
            // Moving the label last keeps the avatar art on top of the plate and badge.
            UIBuilder.Place((RectTransform)screen.AvatarLabel.transform,12,12,56,56);screen.AvatarLabel.transform.SetAsLastSibling();

            var nick=card.Find("Nickname").GetComponent<Text>(); nick.transform.SetParent(view.overview,false);
            UIBuilder.Place(nick.rectTransform,0,88,320,28); nick.color=UIBuilder.LightGold;nick.alignment=TextAnchor.MiddleCenter;
            nick.resizeTextForBestFit=true;nick.resizeTextMinSize=14;nick.resizeTextMaxSize=22;
            UIBuilder.Label("LocalTag",view.overview,"LOCAL",10,UIBuilder.Hex("A594B5"),0,118,320,16,TextAnchor.MiddleCenter);
            // Retain the original ProfileScreen reference components while presenting richer images.
            foreach(string n in new[]{"Identity","Economy","ModeProgress"}) card.Find(n).GetComponent<Text>().enabled=false;

            // Cards sit in two columns of 154 with a 12-pixel gap, matching the (w - 12) / 2 split
            // in LateUpdate at a width of 320.
            var player=view.Card("PlayerIdentity",0,144,154,56);view.Label(player,"PLAYER ID (EXAMPLE)","10086001");
            var best=view.Card("ExampleBestScore",166,144,154,56);view.Label(best,"BEST SCORE (EXAMPLE)","9,400");
            var coinCard=view.Card("Coins",0,210,154,60);var ticketCard=view.Card("Tickets",166,210,154,60);
            view.coins=view.Currency(coinCard,"COINS",art?art.CoinIcon:null);
            var visuals=Resources.Load<ProfileVisualArt>("ProfileVisualArt");
            view.tickets=view.Currency(ticketCard,"TICKETS",visuals?visuals.Ticket:null);
            for(int i=0;i<3;i++)
            {
                // Rows are 42 pixels apart starting at 284, so modes 0, 1 and 2 land at 284, 326
                // and 368; the row name built from the mode must match the lookup in LateUpdate.
                var row=UIBuilder.Rect("Mode"+((GameMode)i),view.overview,0,284+i*42,320,36);
                UIBuilder.Label("ModeName",row,UIManager.ModeName((GameMode)i),12,UIBuilder.TextColor,0,0,224,20,TextAnchor.MiddleLeft);
                view.cleared[i]=UIBuilder.Label("Cleared",row,"",12,UIBuilder.LightGold,234,0,86,20,TextAnchor.MiddleRight);
                var cap=Resources.Load<Sprite>("ProfileProgressCapsule");
                var tr=view.Image("Track",row,cap,0,26,320,8);tr.type=UnityEngine.UI.Image.Type.Sliced;tr.pixelsPerUnitMultiplier=8;tr.color=UIBuilder.Hex("2B1A39");
                // The fill starts at zero width and hidden; Refresh gives it a width once progress
                // is known.
                view.fills[i]=view.Image("Fill",row,cap,0,26,0,8);view.fills[i].type=UnityEngine.UI.Image.Type.Sliced;view.fills[i].pixelsPerUnitMultiplier=8;view.fills[i].enabled=false;view.fills[i].color=UIBuilder.Hex("C8A565");
            }

            foreach(var b in new[]{screen.EditButton,screen.ChangeAvatarButton})
            {
                var rt=(RectTransform)b.transform;rt.sizeDelta=new Vector2(236,40);
                var text=b.GetComponentInChildren<Text>(true); UIBuilder.Place(text.rectTransform,4,0,228,40);
                // Without button art the buttons keep their original look and only get resized.
                if(!buttons||!buttons.Normal) continue;
                var image=b.GetComponent<Image>();image.color=Color.clear;
                var gradient=b.GetComponent<UIGradient>(); if(gradient)gradient.enabled=false;
                var shadow=b.GetComponent<Shadow>(); if(shadow)shadow.enabled=false;
                // The decorative image stretches over the whole button and ignores raycasts, so
                // clicks still reach the button itself.
                var buttonArt=UIBuilder.Rect("ProfileButtonArt",b.transform,0,0,rt.rect.width,48).gameObject.AddComponent<DailyClaimImage>();
                buttonArt.rectTransform.anchorMin=Vector2.zero;buttonArt.rectTransform.anchorMax=Vector2.one;buttonArt.rectTransform.offsetMin=buttonArt.rectTransform.offsetMax=Vector2.zero;
                buttonArt.sprite=buttons.Normal;buttonArt.color=Color.white;buttonArt.raycastTarget=false;buttonArt.transform.SetAsFirstSibling();
                b.targetGraphic=buttonArt;b.transition=Selectable.Transition.SpriteSwap;
                b.spriteState=new SpriteState{highlightedSprite=buttons.Normal,selectedSprite=buttons.Normal,
                    pressedSprite=buttons.Pressed?buttons.Pressed:buttons.Normal,disabledSprite=buttons.Disabled?buttons.Disabled:buttons.Normal};
                var colours=b.colors;colours.highlightedColor=colours.selectedColor=colours.normalColor;b.colors=colours;
            }
        }
        /// <summary>
        /// Every image made here is white-tinted and ignores raycasts, so decoration never blocks
        /// input.
        /// </summary>
        private Image Image(string name,Transform parent,Sprite sprite,float x,float y,float w,float h)
        { var rt=UIBuilder.Rect(name,parent,x,y,w,h); var image=rt.gameObject.AddComponent<Image>(); image.sprite=sprite; image.color=Color.white; image.raycastTarget=false; return image; }
        private RectTransform Card(string name,float x,float y,float w,float h)
        {
            // Sliced with a multiplier of 4 so the 40-pixel borders of panelSprite shrink to fit
            // the small cards.
            var image=Image(name,overview,panelSprite,x,y,w,h); image.type=UnityEngine.UI.Image.Type.Sliced; image.pixelsPerUnitMultiplier=4;
            var shadow=image.gameObject.AddComponent<Outline>();shadow.effectColor=new Color(.6f,.46f,.25f,.45f);shadow.effectDistance=new Vector2(.6f,-.6f);
            return image.rectTransform;
        }
        private void Label(Transform parent,string title,string value)
        {
            UIBuilder.Label("Label",parent,title,9,UIBuilder.Muted,8,5,138,18,TextAnchor.MiddleCenter);
            UIBuilder.Label("Value",parent,value,17,UIBuilder.LightGold,8,25,138,24,TextAnchor.MiddleCenter);
        }
        /// <summary>
        /// Returns the value text so Refresh can write the amount; the icon is hidden when the
        /// sprite is null.
        /// </summary>
        private Text Currency(Transform parent,string title,Sprite sprite)
        {
            var icon=Image("CurrencyIcon",parent,sprite,10,17,26,26); icon.preserveAspect=true; icon.enabled=sprite;
            var value=UIBuilder.Label("Value",parent,"",16,UIBuilder.LightGold,46,27,98,24,TextAnchor.MiddleLeft); value.resizeTextForBestFit=true;value.resizeTextMinSize=10;value.resizeTextMaxSize=16;
            UIBuilder.Label("Label",parent,title,10,UIBuilder.Muted,46,9,98,16,TextAnchor.MiddleLeft);
            return value;
        }
        /// <summary>
        /// Formats amounts with invariant grouping, for example 12345 becomes "12,345". Each fill
        /// width is the overview width times cleared/20 clamped to 0..1, so 5 cleared at width 320
        /// gives 80, and a count of 0 hides the bar.
        /// </summary>
        public void Refresh(SavedPlayer player)
        {
            coins.text=player.Economy.Coins.ToString("N0",System.Globalization.CultureInfo.InvariantCulture);
            tickets.text=player.Economy.SpinTickets.ToString("N0",System.Globalization.CultureInfo.InvariantCulture);
            for(int i=0;i<3;i++){int c=player.Progress.GetHighestCleared((GameMode)i);progress[i]=c;cleared[i].text=c+" / "+20;
                fills[i].rectTransform.sizeDelta=new Vector2(overview.rect.width*Mathf.Clamp01(c/20f),8);fills[i].enabled=c>0;}
        }
        /// <summary>
        /// Runs every frame but returns early unless the width has changed since the last layout.
        /// </summary>
        private void LateUpdate()
        {
            if(!overview) return;
            float w=overview.rect.width;
            if(Mathf.Approximately(w,lastWidth))return;
            lastWidth=w;
            var avatar=(RectTransform)overview.Find("Avatar");UIBuilder.Place(avatar,(w-80)*.5f,0,80,80);
            foreach(string n in new[]{"Nickname","LocalTag"}){var r=(RectTransform)overview.Find(n);r.sizeDelta=new Vector2(w,r.sizeDelta.y);}
            // At w = 320 this gives 154, with right-hand cards placed at 166.
            float cardWidth=(w-12)*.5f;
            foreach(string n in new[]{"PlayerIdentity","ExampleBestScore","Coins","Tickets"})
            {
                var card=(RectTransform)overview.Find(n);bool right=n=="ExampleBestScore"||n=="Tickets";card.anchoredPosition=new Vector2(right?cardWidth+12:0,card.anchoredPosition.y);
                card.sizeDelta=new Vector2(cardWidth,card.sizeDelta.y);
                // Currency cards indent text by 46 to clear the icon and other cards by 8; 10 more
                // is left on the right, giving 98 for currency text at 154.
                foreach(var texts in card.GetComponentsInChildren<Text>()){float inset=n=="Coins"||n=="Tickets"?46:8;texts.rectTransform.sizeDelta=new Vector2(cardWidth-inset-10,texts.rectTransform.sizeDelta.y);}
            }
            for(int i=0;i<3;i++)
            {
                var row=(RectTransform)overview.Find("Mode"+((GameMode)i));row.sizeDelta=new Vector2(w,36);
                var label=(RectTransform)row.Find("ModeName");UIBuilder.Place(label,0,0,w-96,20);
                UIBuilder.Place(cleared[i].rectTransform,w-86,0,86,20);
                ((RectTransform)row.Find("Track")).sizeDelta=new Vector2(w,8);
                fills[i].rectTransform.sizeDelta=new Vector2(w*Mathf.Clamp01(progress[i]/20f),8);fills[i].enabled=progress[i]>0;
            }
        }
        /// <summary>
        /// Destroys only the sprite built in Install; the loaded source sprite is left alone.
        /// </summary>
        private void OnDestroy(){if(panelSprite)Destroy(panelSprite);}
    }
}
