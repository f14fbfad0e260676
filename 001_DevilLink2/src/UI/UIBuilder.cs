/*
 * Builds the game's whole UI tree in code. Build makes a fixed-size root under the frame, then the
 * start and lobby screens, reuses or creates the gameplay screen, and moves the board view and
 * interaction overlay into it. It then hands every screen and control to a UIManager added to the
 * root. The helpers Rect, Place, Fill, Button and Label position each element from its parent's
 * top-left corner in design units, with y growing downward, and add gradient, shadow and text
 * layers. UIFeedbackButton throttles activation and blocks it while an ancestor UITransition is
 * hidden or animating. UIFitLayout rescales the design to its parent every frame, and UIGradient
 * colors vertices by height.
 */
using DevilLink2.Gameplay;
using DevilLink2.Presentation;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>Builds the 430 x 932 start, lobby and gameplay screens and attaches them to the UI manager.</summary>
    public static class UIBuilder
    {
        /// <summary>
        /// Build searches the frame for a child with this name and returns that child's UIManager,
        /// so calling Build twice does not duplicate the UI.
        /// </summary>
        public const string RootName = "DevilLink2UI";
        /// <summary>
        /// Palette entries are static fields parsed through Hex when the class initializes, so
        /// every screen built afterwards shares the same colors.
        /// </summary>
        public static Color Navy=Hex("05080F");
        public static Color Panel=Hex("131C2E");
        public static Color Gold=Hex("FFD34D");
        public static Color LightGold=Hex("FFF0BF");
        public static Color Muted=Hex("93A5C6");
        public static Color TextColor=Hex("DCE6F7");
        /// <summary>
        /// The success flag of TryParseHtmlString is ignored, so a string that fails to parse
        /// returns whatever the out parameter was left holding.
        /// </summary>
        public static Color Hex(string value){ColorUtility.TryParseHtmlString("#"+value,out Color color);return color;}

        /// <summary>
        /// existingTitle lets a scene-supplied label be reused as the mode title. Without it, Build
        /// looks for one under the gameplay screen and otherwise creates a new one.
        /// </summary>
        public static UIManager Build(RectTransform frame,BoardDemoBootstrap bootstrap,BoardView boardView,Text existingTitle=null)
        {
            Transform existing=frame.Find(RootName);
            if(existing)return existing.GetComponent<UIManager>();

            RectTransform root=Rect(RootName,frame,0,0,ScreenLayout.Width,ScreenLayout.Height);
            // Centre anchors and pivot replace the top-left placement from Rect, so UIFitLayout
            // scales the root around the frame's centre. Apply runs at once so the first frame is
            // already scaled.
            root.pivot=root.anchorMax=root.anchorMin=new Vector2(.5f,.5f);root.anchoredPosition=Vector2.zero;
            root.gameObject.AddComponent<UIFitLayout>().Apply();
            StartScreen start=Start(root);
            LobbyScreen lobby=Lobby(root,Resources.Load<LobbyArtCatalog>("DevilLink2LobbyArt"));

            // An existing gameplay screen is reused as is. A fit layout is only added when the
            // screen has to be created here.
            RectTransform game=frame.Find("DevilLink2GameplayScreen") as RectTransform;
            if(!game)
            {
                game=Rect("DevilLink2GameplayScreen",frame,0,0,ScreenLayout.Width,ScreenLayout.Height);
                game.pivot=game.anchorMax=game.anchorMin=new Vector2(.5f,.5f);game.anchoredPosition=Vector2.zero;
                game.gameObject.AddComponent<UIFitLayout>().Apply();
            }
            UIScreen gameplay=game.GetComponent<UIScreen>();if(!gameplay)gameplay=game.gameObject.AddComponent<UIScreen>();
            // worldPositionStays is false, so the board keeps its local position and scale
            // relative to its new parent.
            boardView.transform.SetParent(game,false);
            Transform sceneOverlay=frame.Find("InteractionOverlay");
            if(sceneOverlay)sceneOverlay.SetParent(game,false);
            // The title is looked up first from the parameter, then from a child named "Title",
            // then from a child named "ModeTitle".
            if(!existingTitle)existingTitle=game.Find("Title")?.GetComponent<Text>()??game.Find("ModeTitle")?.GetComponent<Text>();
            Text title=existingTitle?existingTitle:Label("ModeTitle",game,"",13,Color.white,102,10,316,32);
            // A reused title is moved into the same slot (102,10,316x32) and given the same 13
            // font size as a newly created label, so both paths look identical.
            if(existingTitle){title.transform.SetParent(game,false);Place(title.rectTransform,102,10,316,32);title.fontSize=13;}
            Button navButton=game.Find("Lobby")?.GetComponent<Button>();
            if(!navButton)navButton=Button("Lobby",game,"< LOBBY",12,8,82,36,Gold,Hex("A56600"),11);
            // The HUD is built after the title has been resolved because GameUIBuilder receives
            // that title.
            GameHUD hud=GameUIBuilder.Build(game,boardView,title);
            // The error label sits in the lobby at y 839..855, just above the bottom button row,
            // which starts at y 858.
            Text error=Label("NavigationError",lobby.transform,"",11,Hex("FF4D6A"),12,839,406,16,TextAnchor.MiddleCenter);

            // The manager lives on the root object, so a later Build finds it through RootName.
            UIManager manager=root.gameObject.AddComponent<UIManager>();
            manager.Configure(start,lobby,gameplay,title,navButton,error);
            manager.AttachHUD(hud);
            // Secondary screens are attached only after Configure. The two Install calls come last
            // because they read the manager and its GameShopButton.
            manager.AttachShop(ShopScreen.Build(root));
            manager.AttachDaily(DailyCheckInScreen.Build(root));
            manager.AttachWheel(LuckyWheelScreen.Build(root));
            manager.AttachProfile(ProfileScreen.Build(root));
            manager.AttachSettings(SettingsScreen.Build(root));
            manager.AttachHelp(HelpScreen.Build(root));
            FunctionalScreensVisuals.Install(manager);
            GameplayArtView.Install(hud,manager.GameShopButton,Resources.Load<GameplayArtCatalog>("DevilLink2GameplayArt"));
            return manager;
        }

        /// <summary>
        /// Delegates to StartScreenVisuals and loads the lobby art catalog separately from the copy
        /// Build loads for the lobby.
        /// </summary>
        static StartScreen Start(RectTransform parent)
        {
            return StartScreenVisuals.Build(parent,Resources.Load<LobbyArtCatalog>("DevilLink2LobbyArt"));
        }

        /// <summary>
        /// Lays out the top HUD, three mode cards and a row of six buttons, then hands the created
        /// controls to LobbyScreen. Later siblings draw on top of earlier ones, so creation order
        /// decides what overlaps what.
        /// </summary>
        static LobbyScreen Lobby(RectTransform parent,LobbyArtCatalog art)
        {
            RectTransform lobby=Rect("LobbyScreen",parent,0,0,ScreenLayout.Width,ScreenLayout.Height);
            LobbyScreen screen=lobby.gameObject.AddComponent<LobbyScreen>();
            Fill("Background",lobby,Hex("0D1220"),Navy,0,0,ScreenLayout.Width,ScreenLayout.Height,0);
            Fill("TopHUD",lobby,Hex("131C2E"),Hex("0D1220"),0,0,ScreenLayout.Width,ScreenLayout.HudHeight,0);
            Fill("AvatarBorder",lobby,Gold,Hex("A56600"),14,9,38,38,19);
            Fill("AvatarPlaceholder",lobby,Hex("3A2C60"),Hex("151B2E"),16,11,34,34,17);
            Label("AvatarMark",lobby,"?",23,LightGold,16,11,34,34);
            Text nickname=Label("NicknamePlaceholder",lobby,"LOCAL PLAYER",15,Color.white,62,8,96,24,TextAnchor.MiddleLeft);
            nickname.resizeTextForBestFit=true;nickname.resizeTextMinSize=9;nickname.resizeTextMaxSize=15;
            Label("Identity",lobby,"LOCAL",9,Hex("34E0FF"),62,32,84,16,TextAnchor.MiddleLeft);
            RoundedPanel coinCapsule=Fill("CoinDisplay",lobby,Hex("2E2614"),Hex("14100A"),164,8,154,40,16);
            // The coin capsule becomes a tappable button. It is later passed to ConfigureShop
            // alongside the SHOP entry.
            coinCapsule.raycastTarget=true;UIFeedbackButton coinButton=coinCapsule.gameObject.AddComponent<UIFeedbackButton>();
            coinButton.targetGraphic=coinCapsule;
            Label("CoinIcon",lobby,"C",16,Gold,172,12,20,32);
            Text coins=Label("CoinsValue",lobby,"",16,LightGold,196,12,114,32,TextAnchor.MiddleRight);FitText(coins);
            Fill("TicketDisplay",lobby,Hex("222D46"),Hex("131C2E"),324,8,92,40,16);
            Label("TicketIcon",lobby,"T",13,Gold,330,12,16,32);
            Text tickets=Label("TicketsValue",lobby,"",16,LightGold,348,12,60,32,TextAnchor.MiddleRight);FitText(tickets);

            ModeCard[] cards=new ModeCard[3];
            Color[] top={Gold,Hex("FF2E9A"),Hex("34E0FF")};
            Color[] middle={Hex("2A2350"),Hex("3A1E46"),Hex("1B3A44")};
            Color[] bottom={Hex("0E1122"),Hex("0F0C1C"),Hex("0A1420")};
            // Each index is cast to GameMode, so the three color arrays and the tag and ornament
            // choices must match the order of the enum's first three values. For example, i=1
            // gives a pink top color, the tag "FAST" and white tag text.
            for(int i=0;i<3;i++)
            {
                GameMode mode=(GameMode)i;
                // Inner rows are placed relative to this height: the name at height-102 (about
                // 150.7), the metadata at height-68, the progress label at height-36 and the play
                // pill at height-44. Vertical placement of the cards comes from
                // ScreenLayout.CardTop(i).
                float height=252.66667f;
                RoundedPanel card=Fill(mode+"Card",lobby,top[i],top[i]*.65f,12,ScreenLayout.CardTop(i),406,height,16);
                Shadow(card.gameObject,4);
                // The inner panel is inset 2 units on every side (406-4=402), so the card's
                // brighter gradient shows as a border around it.
                RoundedPanel panel=Fill("Panel",card.transform,middle[i],bottom[i],2,2,402,height-4,14);
                UIFeedbackButton tap=card.gameObject.AddComponent<UIFeedbackButton>();
                // The inner panel, not the card, is the button's target graphic and raycast
                // target. Navigation is turned off so keyboard or controller focus does not move
                // between cards.
                tap.targetGraphic=panel;tap.navigation=new Navigation{mode=Navigation.Mode.None};panel.raycastTarget=true;
                RoundedPanel pill=Fill("Tag",card.transform,top[i],top[i]*.65f,8,8,86,26,6);
                Label("TagText",pill.transform,i==0?"TOP PICK":i==1?"FAST":"RELAX",9,i==1?Color.white:Hex("4A2A00"),0,0,86,26);
                // Three rotated ornament tiles per card, at -11, 2 and 12 degrees.
                Ornament(card.transform,i==0?"IMP":i==1?"TRI":"POT",10,46,100,-11,top[i]);
                Ornament(card.transform,i==0?"RNG":i==1?"STR":"CND",145,28,116,2,top[i]);
                Ornament(card.transform,i==0?"A":i==1?"10":"PIG",296,46,100,12,top[i]);
                Label("ModeName",card.transform,UIManager.ModeName(mode),25,top[i],12,height-102,382,32,TextAnchor.MiddleLeft);
                Label("Metadata",card.transform,i==0?"4 x 8 > 10 x 14  |  3:00  |  20 LEVELS":i==1?"6 x 8  |  2:00 > 0:44  |  20 LEVELS":"6 x 8 > 9 x 14  |  NO TIMER  |  20 LEVELS",11,TextColor,12,height-68,382,22,TextAnchor.MiddleLeft);
                Text status=Label("Progress",card.transform,"",11,Muted,12,height-36,275,26,TextAnchor.MiddleLeft);
                RoundedPanel play=Fill("PlayLabel",card.transform,top[i],top[i]*.7f,314,height-44,80,34,9);
                Label("PlayText",play.transform,"PLAY",13,Hex("4A2A00"),0,0,80,34);
                cards[i]=card.gameObject.AddComponent<ModeCard>();cards[i].Configure(mode,tap,status);
            }

            Button shopButton=null,dailyButton=null,wheelButton=null,profileButton=null,settingsButton=null,helpButton=null;string[] names={"DAILY","WHEEL","SHOP","PROFILE","SETTINGS","HELP"};
            for(int i=0;i<names.Length;i++)
            {
                // Every one of the six names maps to an "...Entry" object name. Positions step by
                // 68: i=5 gives x=354, and with a width of 62 the row ends at 416, leaving a
                // 14-unit margin on the 430-wide screen.
                Button button=Button(names[i]=="HELP"?"HelpEntry":names[i]=="SETTINGS"?"SettingsEntry":names[i]=="PROFILE"?"ProfileEntry":names[i]=="WHEEL"?"WheelEntry":names[i]=="DAILY"?"DailyEntry":names[i]=="SHOP"?"ShopEntry":names[i]+"Unavailable",lobby,names[i],14+i*68,858,62,58,Panel,Navy,9);
                // Each of the six listed names is in this condition, so every button in the row is
                // made interactable.
                button.interactable=names[i]=="SHOP"||names[i]=="DAILY"||names[i]=="WHEEL"||names[i]=="PROFILE"||names[i]=="SETTINGS"||names[i]=="HELP";
                if(names[i]=="HELP")helpButton=button;
                if(names[i]=="SETTINGS")settingsButton=button;
                if(names[i]=="PROFILE")profileButton=button;
                if(names[i]=="WHEEL")wheelButton=button;
                if(names[i]=="DAILY")dailyButton=button;
                if(names[i]=="SHOP")shopButton=button;
            }

            screen.Configure(coins,tickets,nickname,cards);
            screen.ConfigureShop(coinButton,shopButton);
            screen.ConfigureDaily(dailyButton);
            screen.ConfigureWheel(wheelButton);
            screen.ConfigureSettings(settingsButton);
            screen.ConfigureHelp(helpButton);
            // The transparent button covers 14..158 by 8..48, spanning the avatar and the
            // nickname. It is created after them so it sits on top and receives their taps.
            Button profileArea=Button("ProfileArea",lobby,"",14,8,144,40,new Color(0,0,0,0),new Color(0,0,0,0),1);
            // AvatarMark is the "?" label created earlier, found by name under the lobby.
            screen.ConfigureProfile(profileButton,profileArea,lobby.Find("AvatarMark").GetComponent<Text>());
            // Art is installed last so it can act on the fully configured screen.
            LobbyArtView.Install(screen,art);
            return screen;
        }
        /// <summary>
        /// Lets a value label shrink from size 16 down to 8 when its digits would not fit.
        /// </summary>
        static void FitText(Text text){text.resizeTextForBestFit=true;text.resizeTextMinSize=8;text.resizeTextMaxSize=16;}
        /// <summary>
        /// Makes a rotated square tile with a face inset 2 units on each side and a centred symbol
        /// label.
        /// </summary>
        static void Ornament(Transform parent,string symbol,float x,float y,float size,float angle,Color accent)
        {
            RoundedPanel panel=Fill("ArtTile_"+symbol,parent,accent,accent*.5f,x,y,size,size,14);
            panel.transform.localRotation=Quaternion.Euler(0,0,angle);
            RoundedPanel inner=Fill("Face",panel.transform,Hex("222D46"),Hex("1A2338"),2,2,size-4,size-4,12);
            Label("Symbol",inner.transform,symbol,24,TextColor,0,0,size-4,size-4);
        }

        /// <summary>
        /// Creates a rounded panel with a vertical gradient. Raycasts are off by default, and
        /// callers that need taps turn them back on.
        /// </summary>
        internal static RoundedPanel Fill(string name,Transform parent,Color top,Color bottom,float x,float y,float w,float h,float radius)
        {
            RectTransform rect=Rect(name,parent,x,y,w,h);RoundedPanel panel=rect.gameObject.AddComponent<RoundedPanel>();panel.Radius=radius;panel.color=Color.white;panel.raycastTarget=false;Gradient(panel.gameObject,top,bottom);return panel;
        }
        /// <summary>
        /// Creates a rounded gradient panel with raycasts on, a drop shadow and a UIFeedbackButton.
        /// The label is inset 4 units on each side and always uses dark brown text.
        /// </summary>
        internal static Button Button(string name,Transform parent,string text,float x,float y,float w,float h,Color top,Color bottom,int size)
        {
            RoundedPanel panel=Fill(name,parent,top,bottom,x,y,w,h,12);panel.raycastTarget=true;Shadow(panel.gameObject,3);
            UIFeedbackButton button=panel.gameObject.AddComponent<UIFeedbackButton>();button.targetGraphic=panel;button.navigation=new Navigation{mode=Navigation.Mode.None};
            Label("Label",panel.transform,text,size,Hex("4A2A00"),4,0,w-8,h);return button;
        }
        static void Gradient(GameObject go,Color top,Color bottom){UIGradient g=go.AddComponent<UIGradient>();g.Top=top;g.Bottom=bottom;}
        /// <summary>
        /// The shadow is offset straight down by the given distance at 55% black.
        /// </summary>
        static void Shadow(GameObject go,float distance){Shadow s=go.AddComponent<Shadow>();s.effectColor=new Color(0,0,0,.55f);s.effectDistance=new Vector2(0,-distance);}

        public static RectTransform Rect(string name,Transform parent,float x,float y,float w,float h)
        {
            RectTransform rect=new GameObject(name,typeof(RectTransform)).transform as RectTransform;rect.SetParent(parent,false);Place(rect,x,y,w,h);return rect;
        }
        /// <summary>
        /// Anchors and pivot go to the top-left and y is negated, so callers pass y downward. For
        /// example, (12,858,62,58) becomes anchoredPosition (12,-858) with size 62x58.
        /// </summary>
        internal static void Place(RectTransform rect,float x,float y,float w,float h)
        {
            rect.anchorMin=rect.anchorMax=new Vector2(0,1);rect.pivot=new Vector2(0,1);rect.anchoredPosition=new Vector2(x,-y);rect.sizeDelta=new Vector2(w,h);
        }
        /// <summary>
        /// Labels use the built-in legacy font in bold, overflow instead of clipping, and ignore
        /// raycasts so they never block taps meant for the parent button.
        /// </summary>
        public static Text Label(string name,Transform parent,string value,int size,Color color,float x,float y,float w,float h,TextAnchor alignment=TextAnchor.MiddleCenter)
        {
            Text text=Rect(name,parent,x,y,w,h).gameObject.AddComponent<Text>();text.font=Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");text.fontSize=size;text.fontStyle=FontStyle.Bold;
            text.text=value;text.color=color;text.alignment=alignment;text.raycastTarget=false;text.supportRichText=false;text.horizontalOverflow=HorizontalWrapMode.Overflow;text.verticalOverflow=VerticalWrapMode.Overflow;return text;
        }
    }

    /// <summary>Button with repeat-tap protection, click sound and press-scale feedback.</summary>
    public sealed class UIFeedbackButton:Button
    {
        public bool EnablePressScale{get;set;}=true;
        public bool PreserveAppearanceDuringModalLock{get;set;}
        /// <summary>
        /// lastActivation starts at negative infinity so the first activation always clears the
        /// repeat window.
        /// </summary>
        public const double RepeatDelay=.18;double lastActivation=double.NegativeInfinity;
        /// <summary>
        /// restingScale is captured on the first press, and hasBaseline records that it is valid.
        /// </summary>
        DG.Tweening.Tween tween;Vector3 restingScale;bool pressed,hasBaseline;
        /// <summary>
        /// Reports a lock when any ancestor UITransition is hidden, still transitioning, or has a
        /// CanvasGroup that is not interactable.
        /// </summary>
        bool ModalLocked()
        {
            foreach(UITransition t in GetComponentsInParent<UITransition>())
            {
                CanvasGroup group=t.GetComponent<CanvasGroup>();
                if(t.IsShown && !t.IsTransitioning && (!group || group.interactable))continue;
                return true;
            }
            return false;
        }
        protected override void DoStateTransition(SelectionState state,bool instant)
        {
            // While locked, the button is drawn in its normal state instantly, so it does not
            // appear dimmed or pressed behind a modal.
            if(PreserveAppearanceDuringModalLock&&interactable&&ModalLocked()){state=SelectionState.Normal;instant=true;}
            base.DoStateTransition(state,instant);
        }
        protected override void OnCanvasGroupChanged()
        {
            base.OnCanvasGroupChanged();if(!this.IsInteractable())CancelPointerFeedback();
        }
        void CancelPointerFeedback()
        {
            // Sends a synthetic left pointer-up to the base Selectable to clear its pressed state.
            // It calls base directly so the override's Release is not re-entered.
            base.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current){button=UnityEngine.EventSystems.PointerEventData.InputButton.Left});
            ResetFeedback();
        }
        /// <summary>
        /// The button is usable only when it is active and interactable and every ancestor
        /// UITransition is shown and not transitioning.
        /// </summary>
        bool Available()
        {
            if(!IsActive()||!IsInteractable())return false;
            foreach(UITransition transition in GetComponentsInParent<UITransition>())
                if(!transition.IsShown||transition.IsTransitioning)return false;
            return true;
        }
        public bool TryActivate(double now)
        {
            // lastActivation changes only when an activation succeeds. Taps at 1.00 and 1.15 are
            // 0.15 apart, below 0.18, so the second is rejected; a tap at 1.20 passes.
            if(double.IsNaN(now)||double.IsInfinity(now)||!Available()||now-lastActivation<RepeatDelay)return false;
            lastActivation=now;AudioManager.Sound(AudioCue.UI_Click,null);onClick.Invoke();return true;
        }
        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData data)
        {
            // Only left clicks count. Unscaled time keeps throttling working while timeScale is
            // zero.
            if(data.button==UnityEngine.EventSystems.PointerEventData.InputButton.Left)TryActivate(Time.unscaledTimeAsDouble);
        }
        public override void OnSubmit(UnityEngine.EventSystems.BaseEventData data) {TryActivate(Time.unscaledTimeAsDouble);}
        public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData data)
        {
            // Returning before base.OnPointerDown means an unavailable button shows no pressed
            // visual.
            if(data.button!=UnityEngine.EventSystems.PointerEventData.InputButton.Left||!Available())return;
            base.OnPointerDown(data);
            if(!EnablePressScale)return;
            // The baseline is recaptured on the next press after ResetFeedback clears it, which
            // picks up any scale change made in between.
            if(!hasBaseline){restingScale=transform.localScale;hasBaseline=true;}
            pressed=true;
            Animate(restingScale*.98f);
        }
        public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData data)
        {
            base.OnPointerUp(data);
            Release();
        }
        public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData data)
        {
            base.OnPointerExit(data);
            Release();
        }
        /// <summary>
        /// If the button became unavailable while held, the press is cancelled and the scale
        /// snapped back instead of animated.
        /// </summary>
        void Release()
        {
            if(!pressed)return;
            if(!Available()){CancelPointerFeedback();return;}
            pressed=false;
            Animate(restingScale);
        }
        /// <summary>
        /// Tweens a private progress value from 0 to 1 over 0.1 s with OutQuad on unscaled time,
        /// lerping from the current scale. The this check skips writes after the object is
        /// destroyed. Outside play mode the scale is set directly.
        /// </summary>
        void Animate(Vector3 target)
        {
            tween?.Kill();tween=null;
            if(!Application.isPlaying){transform.localScale=target;return;}
            var from=transform.localScale;float progress=0;
            tween=DG.Tweening.DOTween.To(()=>progress,
                value=> {progress=value;if(this)transform.localScale=Vector3.Lerp(from,target,value);},
                1f,.1f).SetEase(DG.Tweening.Ease.OutQuad).SetUpdate(true).SetRecyclable(false);
        }
        /// <summary>
        /// Once cancelled, hasBaseline is false, so this fires once per press rather than every
        /// frame.
        /// </summary>
        void Update()
        {
            if(hasBaseline&&!Available())CancelPointerFeedback();
        }
        void ResetFeedback()
        {
            tween?.Kill();tween=null;if(hasBaseline)transform.localScale=restingScale;pressed=hasBaseline=false;
        }
        /// <summary>
        /// Clearing lastActivation lets a re-enabled button be tapped immediately.
        /// </summary>
        protected override void OnDisable(){ResetFeedback();lastActivation=double.NegativeInfinity;base.OnDisable();}
        protected override void OnDestroy(){ResetFeedback();base.OnDestroy();}
    }

    /// <summary>Scales the fixed 430 x 932 design to fit its parent frame.</summary>
    public sealed class UIFitLayout:MonoBehaviour
    {
        /// <summary>
        /// Re-applied every frame so the layout follows changes in the parent's size.
        /// </summary>
        void LateUpdate()
        {
            Apply();
        }
        public void Apply()
        {
            var rect=transform as RectTransform;if(!rect)return;
            var parent=transform.parent as RectTransform;if(!parent)return;
            // The size is forced back to the design size and only the uniform scale adapts to the
            // parent's width and height.
            rect.sizeDelta=new Vector2(ScreenLayout.Width,ScreenLayout.Height);
            transform.localScale=Vector3.one*ScreenLayout.FitScale(parent.rect.width,parent.rect.height);
        }
    }

    /// <summary>Simple per-vertex gradient for controls and themed objects.</summary>
    [RequireComponent(typeof(Graphic))]
    public sealed class UIGradient:BaseMeshEffect
    {
        public Color Top=Color.white,Bottom=Color.white;
        public override void ModifyMesh(VertexHelper mesh)
        {
            // A first pass finds the vertical extent and a second pass colors each vertex by its
            // height. With min 0 and max 40, a vertex at y 10 gets t=0.25, a quarter of the way
            // from Bottom to Top. Vertex colors are overwritten, not tinted.
            if(!IsActive()||mesh.currentVertCount==0)return;var v=new UIVertex();float min=float.MaxValue,max=float.MinValue;
            for(int i=0;i<mesh.currentVertCount;i++){mesh.PopulateUIVertex(ref v,i);min=Mathf.Min(min,v.position.y);max=Mathf.Max(max,v.position.y);}
            for(int i=0;i<mesh.currentVertCount;i++){mesh.PopulateUIVertex(ref v,i);Color c=Color.Lerp(Bottom,Top,Mathf.InverseLerp(min,max,v.position.y));v.color=c;mesh.SetUIVertex(v,i);}
        }
    }
}
