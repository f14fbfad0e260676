/*
 * Turns the lucky wheel's result panel into a styled reward card and adds two decorative graphics
 * for the spin button. Install runs once per panel. It rebuilds the card around the screen's
 * confirm button, then lays the card out and presents the result. Layout fits the card inside the
 * device safe area, and Update redoes it whenever that area changes. Present fills in the icon and
 * text from the screen's last result and starts a short pulse that Update animates.
 * RewardAuraGraphic, WheelSpinOrnament and WheelSpinFaceLighting draw meshes or recolour vertices
 * on their own.
 */
using System.Globalization; using System.Collections.Generic;
using UnityEngine; using UnityEngine.UI; using DevilLink2.Gameplay;
namespace DevilLink2.UI
{
 /// <summary>Lucky-wheel reward result overlay.</summary>
 public sealed class WheelRewardPopup:MonoBehaviour{
  LuckyWheelScreen screen;RectTransform card;PopupHeader header;Text title,rewardName,amount;Image hero;RewardAuraGraphic aura;GameplayArtCatalog items;LobbyArtCatalog shared;RewardResult shown;bool ready;Rect lastSafe;
  public static void Install(LuckyWheelScreen screen,GameplayArtCatalog items,LobbyArtCatalog shared){
   // Returns early if the popup already exists, so calling Install again never duplicates the
   // built UI.
   if(screen.ResultPanel.GetComponent<WheelRewardPopup>())return;var p=screen.ResultPanel.AddComponent<WheelRewardPopup>();p.screen=screen;p.items=items;p.shared=shared;p.card=(RectTransform)screen.ResultPanel.transform.Find("RewardCard");
   screen.ResultLabel.enabled=false;var c=screen.ConfirmButton;
   // The confirm button is moved onto the card so that Layout can place it in card coordinates.
   c.transform.SetParent(p.card,false);c.transform.localScale=Vector3.one;
   var content=p.card.Find("ContentRoot");if(content)content.gameObject.SetActive(false);
   Text t=UIBuilder.Label("RewardTitle",p.card,"CONGRATULATIONS!",20,UIBuilder.LightGold,24,40,302,48,TextAnchor.MiddleCenter);p.title=t;
   var headerPrefab=Resources.Load<GameObject>("PopupHeader_Common");
   if(headerPrefab&&headerPrefab.GetComponent<PopupHeader>()){p.header=Instantiate(headerPrefab,p.card,false).GetComponent<PopupHeader>();p.header.Bind(t,null);}
   else Debug.LogWarning("Wheel reward popup: common Header prefab unavailable.");
   var a=UIBuilder.Rect("RewardAura",p.card,0,0,112,112);a.gameObject.AddComponent<CanvasRenderer>();p.aura=a.gameObject.AddComponent<RewardAuraGraphic>();p.aura.raycastTarget=false;
   p.hero=UIBuilder.Rect("RewardHero",p.card,0,0,80,80).gameObject.AddComponent<Image>();p.hero.preserveAspect=true;p.hero.raycastTarget=false;
   p.rewardName=UIBuilder.Label("RewardName",p.card,"",18,UIBuilder.Hex("E5BE73"),24,194,302,24,TextAnchor.MiddleCenter);p.amount=UIBuilder.Label("RewardAmount",p.card,"",23,UIBuilder.Hex("F5E9D0"),24,220,302,26,TextAnchor.MiddleCenter);
   p.rewardName.horizontalOverflow=p.amount.horizontalOverflow=HorizontalWrapMode.Overflow;
   var btn=screen.ConfirmButton;
   if(btn is UIFeedbackButton feedback)feedback.PreserveAppearanceDuringModalLock=true;
   var btnGradient=btn.GetComponent<UIGradient>();if(btnGradient)btnGradient.enabled=false;
   var btnShadow=btn.GetComponent<Shadow>();if(btnShadow)btnShadow.enabled=false;
   if(items&&items.Normal){
    btn.GetComponent<Image>().color=Color.clear;
    // The artwork is made the first sibling so it renders behind the button's label.
    var art=UIBuilder.Rect("ConfirmArtwork",btn.transform,0,0,210,44).gameObject.AddComponent<DailyClaimImage>();art.sprite=items.Normal;art.color=Color.white;art.raycastTarget=false;art.transform.SetAsFirstSibling();
    btn.targetGraphic=art;btn.transition=Selectable.Transition.SpriteSwap;
    var col=btn.colors;col.normalColor=col.selectedColor=col.highlightedColor=Color.white;col.pressedColor=UIBuilder.Hex("321738");col.disabledColor=new Color(.45f,.42f,.5f,1);col.colorMultiplier=1;col.fadeDuration=0;btn.colors=col;
    // Any missing pressed or disabled sprite falls back to the normal sprite, so the button never
    // swaps to an empty image.
    btn.spriteState=new SpriteState{highlightedSprite=items.Normal,selectedSprite=items.Normal,pressedSprite=items.Pressed?items.Pressed:items.Normal,disabledSprite=items.Disabled?items.Disabled:items.Normal};
   }
   var label=btn.GetComponentInChildren<Text>(true);label.color=UIBuilder.LightGold;label.alignment=TextAnchor.MiddleCenter;label.transform.SetAsLastSibling();
   // ready gates OnEnable and Update, so neither runs before the fields above are assigned.
   p.ready=true;p.Layout();if(screen.ResultPanel.activeInHierarchy)p.Present();
  }
  Rect SafeRect(){
   // An overlay canvas needs a null camera for the screen-to-local conversion, while other render
   // modes use the canvas camera.
   var rt=(RectTransform)transform;var raw=rt.rect;var canvas=GetComponentInParent<Canvas>();Camera cam=canvas&&canvas.renderMode!=RenderMode.ScreenSpaceOverlay?canvas.worldCamera:null;
   if(Screen.width>0&&Screen.height>0&&RectTransformUtility.ScreenPointToLocalPointInRectangle(rt,Screen.safeArea.min,cam,out var a)&&RectTransformUtility.ScreenPointToLocalPointInRectangle(rt,Screen.safeArea.max,cam,out var b)){
    // Intersects the safe area, converted to this panel's local space, with the panel rect. If the
    // result is empty or the conversion fails, the full rect is used.
    var m=Rect.MinMaxRect(Mathf.Max(raw.xMin,a.x),Mathf.Max(raw.yMin,a.y),Mathf.Min(raw.xMax,b.x),Mathf.Min(raw.yMax,b.y));
    if(m.width>0&&m.height>0)return m;
   }
   return raw;
  }
  void Layout(){
   // The card is at most 350×354 and keeps 12 px side and 16 px top/bottom margins. On a 300-wide
   // safe area, w is 276.
   var safe=SafeRect();float w=Mathf.Min(350,safe.width-24),h=Mathf.Min(354,safe.height-32);lastSafe=safe;var rt=(RectTransform)transform;
   // The offsets are measured from the panel's left and top edges, which centres the card on the
   // safe area.
   UIBuilder.Place(card,safe.center.x-w*.5f-rt.rect.xMin,rt.rect.yMax-safe.center.y-h*.5f,w,h);
   var panel=card.Find("UnifiedGothicPanel")as RectTransform;if(panel)UIBuilder.Place(panel,0,0,w,h);
   if(header){
    header.Resize(w);UIBuilder.Place((RectTransform)header.transform.Find("TitleText"),24,-4,w-48,48);UIBuilder.Place(title.rectTransform,0,0,w-48,48);
   }else UIBuilder.Place(title.rectTransform,24,40,w-48,48);
   // Icon size is h−274 clamped to 40..80: h=354 gives 80, and h=300 gives 40. The pivot moves to
   // the centre and the position shifts by half the size to compensate, so the pulse scales the
   // icon about its middle.
   float hs=Mathf.Min(80,Mathf.Max(40,h-274));var hero=this.hero.rectTransform;UIBuilder.Place(hero,(w-hs)*.5f,108,hs,hs);hero.pivot=new Vector2(.5f,.5f);hero.anchoredPosition+=new Vector2(hs*.5f,-hs*.5f);
   // The aura is 32 px larger and offset 16 px up and left, so it stays centred on the icon. The
   // name and amount move down as the icon grows.
   UIBuilder.Place(aura.rectTransform,(w-hs-32)*.5f,92,hs+32,hs+32);UIBuilder.Place(rewardName.rectTransform,24,114+hs,w-48,24);UIBuilder.Place(amount.rectTransform,24,140+hs,w-48,30);
   UIBuilder.Place((RectTransform)screen.ConfirmButton.transform,(w-210)*.5f,h-88,210,44);var art=screen.ConfirmButton.transform.Find("ConfirmArtwork")as RectTransform;if(art)UIBuilder.Place(art,0,0,210,44);var lb=screen.ConfirmButton.GetComponentInChildren<Text>(true);UIBuilder.Place(lb.rectTransform,4,0,202,44);}
  /// <summary>
  /// 0.22 s is the pulse length. Holding elapsed at that value means no pulse is running.
  /// </summary>
  float elapsed=0.22f;
  void OnEnable(){if(ready){Layout();Present();}}
  /// <summary>
  /// Any kind other than Coins, Hint or Shuffle uses the Time sprite. The amount uses invariant
  /// grouping, so 1500 coins shows "1,500" and 3 hints shows "×3". The pulse restarts only for a
  /// new result object; re-showing the same result does not replay it.
  /// </summary>
  void Present(){var r=screen.LastResult;if(r==null||!r.Succeeded){hero.enabled=false;rewardName.text="Reward unavailable";amount.text="";return;}var d=r.Reward;hero.sprite=d.Kind==RewardKind.Coins?(shared?shared.CoinIcon:null):d.Kind==RewardKind.Hint?(items?items.Hint:null):d.Kind==RewardKind.Shuffle?(items?items.Shuffle:null):(items?items.Time:null);hero.enabled=hero.sprite;rewardName.text=d.Kind==RewardKind.Time?"TIME +30s":d.Kind.ToString().ToUpperInvariant();amount.text=(d.Kind==RewardKind.Coins?"":"×")+d.Amount.ToString("N0",CultureInfo.InvariantCulture);elapsed=ReferenceEquals(shown,r)?0.22f:0;shown=r;
   hero.rectTransform.localScale=Vector3.one;
  }
  /// <summary>
  /// Unscaled time keeps the pulse running when the game's time scale is zero. The sine rises from
  /// 0 to 1 and back to 0, so the icon peaks at 1.04× and the aura alpha at 1.2.
  /// </summary>
  void Update(){if(!ready)return;if(SafeRect()!=lastSafe)Layout();if(elapsed>=.22f)return;elapsed=Mathf.Min(.22f,elapsed+Time.unscaledDeltaTime);float p=Mathf.Sin(Mathf.PI*elapsed/.22f);hero.rectTransform.localScale=Vector3.one*(1+.04f*p);aura.color=new Color(1,1,1,1+.2f*p);}
  void OnDisable(){
   // Resets the animation so the next enable starts from rest.
   elapsed=0.22f;if(hero)hero.rectTransform.localScale=Vector3.one;if(aura)aura.color=Color.white;
  }
 }
 /// <summary>Procedural radial glow drawn behind the reward icon.</summary>
 [RequireComponent(typeof(CanvasRenderer))]
 sealed class RewardAuraGraphic:MaskableGraphic{
  protected override void OnPopulateMesh(VertexHelper mesh){
   // Draws 48 segments in two rings: a disc from the centre to 0.55R, then a band from 0.55R to
   // the rim. Each ring's inner colour matches the previous ring's outer colour, so the glow fades
   // smoothly to zero at the edge.
   mesh.Clear();const int n=48;var r=GetPixelAdjustedRect();float R=Mathf.Min(r.width,r.height)*.5f;
   for(int ring=0;ring<2;ring++)for(int i=0;i<n;i++){
    float i0=ring==0?0:.55f,o=ring==0?.55f:1,a=i*Mathf.PI*2/n,b=(i+1)*Mathf.PI*2/n;
    var c0=new Vector2(Mathf.Cos(a),Mathf.Sin(a));var c1=new Vector2(Mathf.Cos(b),Mathf.Sin(b));
    // The graphic's colour alpha scales the glow, which is how Update brightens it during the
    // pulse.
    var topColor=new Color(.61f,.34f,.69f,(ring==0?.16f:.075f)*color.a);var bottomColor=new Color(.61f,.34f,.69f,(ring==0?.075f:0)*color.a);
    int v=mesh.currentVertCount;
    mesh.AddVert(r.center+c0*R*i0,topColor,Vector2.zero);
    mesh.AddVert(r.center+c1*R*i0,topColor,Vector2.zero);
    mesh.AddVert(r.center+c1*R*o,bottomColor,Vector2.zero);
    mesh.AddVert(r.center+c0*R*o,bottomColor,Vector2.zero);
    mesh.AddTriangle(v,v+1,v+2);mesh.AddTriangle(v,v+2,v+3);
   }
  }
 }
 [RequireComponent(typeof(CanvasRenderer))]
 public sealed class WheelSpinOrnament:Image{
  protected override void OnEnable(){
   base.OnEnable();
   // Tries the ornate sprite first and the plain one second. With neither found, OnPopulateMesh
   // draws the fallback.
   sprite=Resources.Load<Sprite>("WheelOrnaments/Spin_Ornament_Ornate")??Resources.Load<Sprite>("WheelOrnaments/Spin_Ornament");
   preserveAspect=true;raycastTarget=false;
  }
  protected override void OnPopulateMesh(VertexHelper h){
   if(sprite)base.OnPopulateMesh(h);else{h.Clear();
   var r=GetPixelAdjustedRect();float R=Mathf.Min(r.width,r.height)*.5f;var gold=UIBuilder.Hex("B99252");var bright=UIBuilder.Hex("DFBD7A");
   // Without a sprite, draws soft gold rings just inside the rect's inscribed circle, plus one gem
   // at the top and one at the bottom.
   Ring(h,r.center,R-1,R-1.6f,new Color(gold.r,gold.g,gold.b,0),gold);Ring(h,r.center,R-1.6f,R-2.8f,gold,bright);Ring(h,r.center,R-2.8f,R-3.4f,bright,new Color(bright.r,bright.g,bright.b,0));
   Ring(h,r.center,R-5.0f,R-5.6f,new Color(gold.r,gold.g,gold.b,.5f),new Color(gold.r,gold.g,gold.b,0));
   Gem(h,r.center+Vector2.up*(R-8),3,4);Gem(h,r.center-Vector2.up*(R-8),3,4);}
  }
  static void Ring(VertexHelper h,Vector2 c,float outer,float inner,Color a,Color b){
   // Each ring is a 96-segment strip of quads, with colour a on the outer edge and colour b on the
   // inner edge.
   const int n=96;for(int i=0;i<n;i++){float aa=i*Mathf.PI*2/n,bb=(i+1)*Mathf.PI*2/n;Vector2 p=new Vector2(Mathf.Cos(aa),Mathf.Sin(aa)),q=new Vector2(Mathf.Cos(bb),Mathf.Sin(bb));
    int v=h.currentVertCount;h.AddVert(c+p*outer,a,Vector2.zero);h.AddVert(c+q*outer,a,Vector2.zero);h.AddVert(c+q*inner,b,Vector2.zero);h.AddVert(c+p*inner,b,Vector2.zero);h.AddTriangle(v,v+1,v+2);h.AddTriangle(v,v+2,v+3);}
  }
  static void Gem(VertexHelper h,Vector2 c,float w,float ht){
   int v=h.currentVertCount;h.AddVert(c,UIBuilder.Hex("C490D2"),Vector2.zero);h.AddVert(c+Vector2.up*ht,UIBuilder.Hex("DFBD7A"),Vector2.zero);h.AddVert(c+Vector2.right*w,UIBuilder.Hex("795080"),Vector2.zero);h.AddVert(c-Vector2.up*ht,UIBuilder.Hex("38203F"),Vector2.zero);h.AddVert(c-Vector2.right*w,UIBuilder.Hex("AF789F"),Vector2.zero);
   // Fans four triangles from the centre through the top, right, bottom and left points, forming a
   // diamond w wide and ht tall on each side.
   for(int i=0;i<4;i++)h.AddTriangle(v,v+1+i,v+1+(i+1)%4);
  }
 }
 public sealed class WheelSpinFaceLighting:BaseMeshEffect{
  public override void ModifyMesh(VertexHelper mesh){
   if(!IsActive())return;var rect=((RectTransform)transform).rect;float radius=Mathf.Min(rect.width,rect.height)*.5f;UIVertex v=new UIVertex();
   for(int i=0;i<mesh.currentVertCount;i++){
    // Replaces every vertex colour with a radial blend: the distance from the rect centre divided
    // by half the shorter side, clamped to 0..1. Vertices at or past that radius get the second
    // colour.
    mesh.PopulateUIVertex(ref v,i);float t=Mathf.Clamp01(Vector2.Distance(v.position,rect.center)/radius);
    v.color=(Color32)Color.Lerp(UIBuilder.Hex("633874"),UIBuilder.Hex("21102E"),t);mesh.SetUIVertex(v,i);
   }
  }
 }
}
