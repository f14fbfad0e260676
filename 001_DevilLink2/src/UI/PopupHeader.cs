/*
 * Builds a popup's header from child objects that already exist under it: TitleText, TitleOrnament
 * with its gem and two gold lines, and CloseButtonRoot. Bind adopts a caller's title Text and
 * optional close Button. It restyles them to match the header, then lays everything out once from
 * the parent's width. Resize can be called again with a new width to reposition every piece.
 */
using UnityEngine;using UnityEngine.UI;using TMPro;
namespace DevilLink2.UI
{
    public sealed class PopupHeader:MonoBehaviour
    {
        Text title;Button close;bool bound;
        /// <summary>
        /// Only the first call does anything; later calls return before touching the passed text or
        /// button.
        /// </summary>
        public void Bind(Text source,Button button){if(bound)return;bound=true;title=source;close=button;
            // Reparenting with worldPositionStays false drops the text's old placement, so Resize
            // alone decides where it sits.
            var text=(RectTransform)transform.Find("TitleText");var template=text.GetComponent<Text>();source.transform.SetParent(text,false);
            // Style comes from the Text already on TitleText, falling back to the built-in font,
            // size 20 and LightGold when that template is missing.
            source.font=template&&template.font?template.font:Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");source.fontSize=template?template.fontSize:20;
            source.fontStyle=FontStyle.Bold;source.color=template?template.color:UIBuilder.LightGold;source.alignment=TextAnchor.MiddleCenter;
            // The template is hidden so only the adopted text draws, and raycasts are off so
            // clicks pass through the title.
            if(template)template.enabled=false;source.resizeTextForBestFit=false;source.raycastTarget=false;
            var ornament=transform.Find("TitleOrnament");var art=UIArtResources.Catalog;
            var gem=ornament.Find("CenterGem").GetComponent<Image>();if(!gem)gem=ornament.Find("CenterGem").gameObject.AddComponent<Image>();
            // Without a catalog sprite, the gem shows as a plain tinted shape.
            gem.sprite=art?art.PointerGem:null;gem.preserveAspect=true;gem.raycastTarget=false;if(!gem.sprite)gem.color=UIBuilder.Hex("B67CD3");
            foreach(var n in new[]{"GoldLine_Left","GoldLine_Right"}){var g=ornament.Find(n).GetComponent<Image>();if(!g)g=ornament.Find(n).gameObject.AddComponent<Image>();g.color=new Color(.72f,.56f,.3f,.65f);g.raycastTarget=false;}
            // With no button, the close slot is hidden and the styling branch below is skipped.
            var closeRoot=(RectTransform)transform.Find("CloseButtonRoot");closeRoot.gameObject.SetActive(button);
            if(button){button.transform.SetParent(closeRoot,false);
                // Every graphic, inactive children included, is turned off to hide the button's
                // old look. The outer Image is then re-enabled as a clear hit area.
                foreach(var g in button.GetComponentsInChildren<Graphic>(true))g.enabled=false;
                var outer=button.GetComponent<Image>();outer.enabled=true;outer.color=Color.clear;outer.raycastTarget=true;
                var gradient=button.GetComponent<UIGradient>();if(gradient)gradient.enabled=false;var shadow=button.GetComponent<Shadow>();if(shadow)shadow.enabled=false;
                var ring=UIBuilder.Fill("CommonCloseRim",button.transform,UIBuilder.Hex("8E7449"),UIBuilder.Hex("5B442E"),6,6,32,32,16);
                // The face is created after the rim, so it draws on top and serves as the tint
                // target.
                var face=UIBuilder.Fill("CommonCloseFace",button.transform,UIBuilder.Hex("392443"),UIBuilder.Hex("21142F"),7,7,30,30,15);
                ring.raycastTarget=face.raycastTarget=false;button.targetGraphic=face;button.transition=Selectable.Transition.ColorTint;
                var c=button.colors;c.normalColor=Color.white;c.highlightedColor=new Color(1f,.93f,.8f);c.pressedColor=new Color(.63f,.52f,.72f);c.disabledColor=new Color(.42f,.4f,.46f,.7f);c.fadeDuration=.08f;button.colors=c;
                var x=UIBuilder.Rect("CommonCloseX",button.transform,0,0,44,44).gameObject.AddComponent<TextMeshProUGUI>();x.font=Resources.Load<TMP_FontAsset>("Fonts & Materials/LiberationSans SDF");x.text="X";x.fontSize=18;x.fontStyle=FontStyles.Bold;x.color=UIBuilder.LightGold;x.alignment=TextAlignmentOptions.Center;x.raycastTarget=false;}
            // The parent must be a RectTransform, because its width drives the first layout.
            Resize(((RectTransform)transform.parent).rect.width);}
        public void Resize(float width)
        {
            // For width 400, the title starts at 68 and is 264 wide, leaving a 68 margin on each
            // side.
            UIBuilder.Place((RectTransform)transform,0,44,width,64);var text=(RectTransform)transform.Find("TitleText");UIBuilder.Place(text,68,-4,width-136,48);if(title)UIBuilder.Place(title.rectTransform,0,0,width-136,48);
            // The 116-wide ornament is centred: (400-116)/2 = 142.
            var ornament=(RectTransform)transform.Find("TitleOrnament");UIBuilder.Place(ornament,(width-116)*.5f,46,116,11);
            // The lines span 0–48 and 68–116, so the 8-wide gem at 54 sits midway with 6 units
            // either side.
            UIBuilder.Place((RectTransform)ornament.Find("GoldLine_Left"),0,5,48,1);UIBuilder.Place((RectTransform)ornament.Find("CenterGem"),54,0,8,11);UIBuilder.Place((RectTransform)ornament.Find("GoldLine_Right"),68,5,48,1);
            // The close slot starts 68 from the right edge and is 44 wide, leaving a 24 margin.
            UIBuilder.Place((RectTransform)transform.Find("CloseButtonRoot"),width-68,4,44,44);if(close)UIBuilder.Place((RectTransform)close.transform,0,0,44,44);
        }
    }
}
