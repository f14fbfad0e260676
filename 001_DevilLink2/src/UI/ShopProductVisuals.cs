/*
 * Restyles an existing shop screen's product list, coin balance and two tab buttons at runtime,
 * and keeps their layout in step with the screen's size. Install runs once per shop: it attaches
 * this component, wraps the coin label in a clipped balance container, recolours the three product
 * rows and adds a ShopCardTrim overlay to each. LateUpdate then redoes the row and balance layout
 * every frame, but each step returns early while its cached width, and for the balance its text,
 * is unchanged. Tab colours are reapplied only when the shop's current tab differs from the last
 * styled one.
 */
using UnityEngine;
using UnityEngine.UI;
namespace DevilLink2.UI
{
    public sealed class ShopProductVisuals : MonoBehaviour
    {
        /// <summary>
        /// items is the container holding the product rows; balance is the created wrapper around
        /// the coin label. balanceHeader stays null until a PopupHeader is found, and then holds
        /// it.
        /// </summary>
        private ShopScreen shop; private RectTransform items,balance; private ShopTab lastTab; private bool styled; private string lastBalanceText; private RectTransform balanceHeader;
        public static void Install(ShopScreen shop,LobbyArtCatalog shared)
        {
            // Returns early if the component is already there, so repeated calls do not stack
            // duplicate wrappers or trims.
            if(shop.GetComponent<ShopProductVisuals>())return;
            var v=shop.gameObject.AddComponent<ShopProductVisuals>(); v.shop=shop;
            v.items=(RectTransform)shop.BuyButtons[0].transform.parent.parent;
            var rect=shop.CoinsLabel.rectTransform; var pos=rect.anchoredPosition; var old=rect.sizeDelta;
            // The wrapper copies the label's old position and size, so it sits where the label was
            // until LayoutBalance moves it into the header.
            v.balance=UIBuilder.Rect("Balance",rect.parent,pos.x,-pos.y,old.x,old.y);
            shop.CoinsLabel.name="BalanceValue"; rect.SetParent(v.balance,false);
            var icon=LobbyArtView.Picture("ShopCoin",v.balance,shared?shared.CoinIcon:null,0,6,20,20);
            if(icon){var r=icon.rectTransform;r.anchorMin=r.anchorMax=r.pivot=new Vector2(1,1);r.anchoredPosition=new Vector2(-144,-3);}
            // Once inside the wrapper, the label is pinned to the wrapper's top-right corner, and
            // the coin icon is placed 144 units to its left.
            rect.anchorMin=rect.anchorMax=rect.pivot=new Vector2(1,1);rect.anchoredPosition=Vector2.zero;rect.sizeDelta=new Vector2(136,32);
            shop.CoinsLabel.fontSize=14;shop.CoinsLabel.fontStyle=FontStyle.Bold;shop.CoinsLabel.color=UIBuilder.LightGold;
            shop.CoinsLabel.alignment=TextAnchor.MiddleLeft;shop.CoinsLabel.resizeTextForBestFit=true;shop.CoinsLabel.resizeTextMinSize=8;
            shop.CoinsLabel.resizeTextMaxSize=14;shop.CoinsLabel.raycastTarget=false;if(icon)icon.raycastTarget=false;
            // RectMask2D clips the label and icon to the wrapper, so a long balance cannot spill
            // into the header.
            v.balance.gameObject.AddComponent<RectMask2D>();
            // The loop expects BuyButtons, StockLabels and PriceLabels to hold at least three
            // entries, and each row to have children named "Name" and "Description".
            for(int i=0;i<3;i++){
                var row=shop.BuyButtons[i].transform.parent;
                var rowGradient=row.GetComponent<UIGradient>();
                if(rowGradient)
                {
                    rowGradient.Top=UIBuilder.Hex("352440");
                    rowGradient.Bottom=UIBuilder.Hex("1D142C");
                    // Changing the gradient fields alone does not rebuild the mesh; marking the
                    // vertices dirty makes the new colours draw.
                    row.GetComponent<Graphic>().SetVerticesDirty();
                }
                var trimRect=UIBuilder.Rect("ShopCardTrim",row,0,0,370,140);
                trimRect.anchorMin=Vector2.zero;trimRect.anchorMax=Vector2.one;trimRect.offsetMin=trimRect.offsetMax=Vector2.zero;
                trimRect.gameObject.AddComponent<CanvasRenderer>();
                var ornaments=trimRect.gameObject.AddComponent<ShopCardTrim>();ornaments.raycastTarget=false;
                var name=row.Find("Name").GetComponent<Text>();name.fontSize=14;name.fontStyle=FontStyle.Bold;name.color=UIBuilder.LightGold;
                var desc=row.Find("Description").GetComponent<Text>();desc.fontSize=11;desc.color=UIBuilder.Hex("C6B8D4");desc.horizontalOverflow=HorizontalWrapMode.Wrap;
                shop.StockLabels[i].color=UIBuilder.Hex("AB9BB9");shop.PriceLabels[i].color=UIBuilder.Hex("F1CB85");shop.PriceLabels[i].fontStyle=FontStyle.Bold;
                // Selected and highlighted tints are set to the normal tint, so a buy button does
                // not stay tinted after it is clicked.
                var button=shop.BuyButtons[i];var colors=button.colors;colors.selectedColor=colors.highlightedColor=colors.normalColor;button.colors=colors;
            }
            foreach(var button in new[]{shop.ItemsButton,shop.RecordsButton})
            {
                // All tints are white with no fade, so the tab colours come only from the gradient
                // and label colours set in StyleTabs.
                var colors=button.colors;colors.selectedColor=colors.disabledColor=Color.white;colors.highlightedColor=colors.normalColor=Color.white;colors.fadeDuration=0;button.colors=colors;
            }
            UIBuilder.Place((RectTransform)shop.ItemsButton.transform,18,104,179,46);
            UIBuilder.Place((RectTransform)shop.RecordsButton.transform,209,104,179,46);
            v.Layout();v.LayoutBalance();v.StyleTabs();
        }
        private void LateUpdate(){if(!shop)return;Layout();LayoutBalance();if(!styled||lastTab!=shop.CurrentTab)StyleTabs();}
        /// <summary>
        /// -1 matches no real width, so the first Layout call always runs.
        /// </summary>
        private float lastWidth=-1;
        private float lastBalanceWidth=-1;
        private void Layout()
        {
            // The rows are capped at 370 wide. Widths under 250 are skipped, keeping the last good
            // layout. Example: a parent 320 wide gives Name a width of 230 and puts the buy button
            // at x 194.
            float width=Mathf.Min(370,((RectTransform)items.parent).rect.width);
            if(width<250||Mathf.Approximately(lastWidth,width))return;lastWidth=width;
            items.sizeDelta=new Vector2(width,items.sizeDelta.y);
            for(int i=0;i<3;i++)
            {
                var row=(RectTransform)shop.BuyButtons[i].transform.parent;UIBuilder.Place(row,0,i*150,width,140);
                var icon=row.Find("ProductIcon") as RectTransform;if(icon)LayoutProductIcon(icon,i);
                UIBuilder.Place((RectTransform)row.Find("Name"),76,10,width-90,28);UIBuilder.Place((RectTransform)row.Find("Description"),76,40,width-90,36);
                UIBuilder.Place(shop.StockLabels[i].rectTransform,14,80,width-154,22);UIBuilder.Place(shop.PriceLabels[i].rectTransform,14,106,width-154,24);
                UIBuilder.Place((RectTransform)shop.BuyButtons[i].transform,width-126,82,112,46);
            }
        }
        private void LayoutBalance()
        {
            if(!balanceHeader)
            {
                // The header may not exist yet at install time. The search includes inactive
                // children and is retried every frame until a header is found; the wrapper is
                // moved under it only once.
                var header=shop.GetComponentInChildren<PopupHeader>(true);if(!header)return;
                balanceHeader=(RectTransform)header.transform;balance.SetParent(balanceHeader,false);
            }
            // The wrapper takes half the header width minus 80, at least 1. Example: a 400-wide
            // header gives 120.
            float width=Mathf.Max(1,balanceHeader.rect.width*.5f-80);UIBuilder.Place(balance,32,10,width,32);
            var label=shop.CoinsLabel;if(lastBalanceText==label.text&&Mathf.Approximately(lastBalanceWidth,width))return;
            lastBalanceText=label.text;lastBalanceWidth=width;
            // The label gets its preferred text width plus 2, capped so that it fits after the
            // 26-unit icon column. Example: a 120-wide wrapper caps the label at 94.
            float textWidth=Mathf.Min(Mathf.Ceil(label.preferredWidth)+2,Mathf.Max(1,width-26));
            UIBuilder.Place(label.rectTransform,26,4,textWidth,24);
            var icon=balance.Find("ShopCoin") as RectTransform;if(icon)UIBuilder.Place(icon,0,6,20,20);
        }
        /// <summary>
        /// For each product index, the fraction of the sprite that LayoutProductIcon fits and
        /// centres, in sprite-relative coordinates.
        /// </summary>
        private static readonly Rect[] ProductBounds=
        {
            new Rect(.024f,.042056076f,.956f,.9392523f),
            new Rect(.02283105f,.028409092f,.9589041f,.9488636f),
            new Rect(.033707865f,.025104603f,.94382024f,.9539749f)
        };
        /// <summary>
        /// Target size, in layout units, of the longer side of each product's bounds.
        /// </summary>
        private static readonly float[] ProductExtent={40,42,45.5f};
        private static void LayoutProductIcon(RectTransform rect,int index)
        {
            var image=rect.GetComponent<Image>();
            // With no sprite there are no pixel sizes to scale, so the icon falls back to a fixed
            // 48 by 48 box.
            if(!image||!image.sprite){UIBuilder.Place(rect,14,12,48,48);return;}
            var bounds=ProductBounds[index];var size=image.sprite.rect.size;
            // Example for index 0 with a 100 by 100 sprite: the bounds span 95.6 by 93.9 pixels,
            // so the scale is 40/95.6, about 0.418, and the icon is about 41.8 square.
            float scale=ProductExtent[index]/Mathf.Max(bounds.width*size.x,bounds.height*size.y);
            float w=size.x*scale,h=size.y*scale;
            // Shifts the icon so the centre of its bounds lands at (38, 36). In the example the
            // centre is at about (0.502, 0.512), giving a placement of about (17.0, 14.6).
            UIBuilder.Place(rect,38-bounds.center.x*w,36-bounds.center.y*h,w,h);
            image.preserveAspect=true;
        }
        private void StyleTabs()
        {
            lastTab=shop.CurrentTab;styled=true;
            foreach(var button in new[]{shop.ItemsButton,shop.RecordsButton})
            {
                // Only ShopTab.Items and ShopTab.CoinRecords mark a tab as selected; any other
                // value styles both tabs as unselected.
                bool selected=button==shop.ItemsButton?lastTab==ShopTab.Items:lastTab==ShopTab.CoinRecords;
                var gradient=button.GetComponent<UIGradient>();
                if(gradient){gradient.Top=UIBuilder.Hex(selected?"50305C":"241C30");gradient.Bottom=UIBuilder.Hex(selected?"30203E":"191321");button.GetComponent<Graphic>().SetVerticesDirty();}
                var label=button.GetComponentInChildren<Text>(true);label.color=UIBuilder.Hex(selected?"F3D391":"AA9CB9");label.fontStyle=selected?FontStyle.Bold:FontStyle.Normal;
            }
        }
    }
    [RequireComponent(typeof(CanvasRenderer))]
    internal sealed class ShopCardTrim : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();var r=GetPixelAdjustedRect();var gold=UIBuilder.Hex("79603F");
            for(int corner=0;corner<4;corner++)
            {
                // Corners 0 to 3 are top-right, top-left, bottom-left and bottom-right. Each
                // centre sits 13 units in from both edges, so a radius-12 arc reaches one unit
                // short of the edge.
                var center=new Vector2(corner==0||corner==3?r.xMax-12-1:r.xMin+12+1,corner<2?r.yMax-12-1:r.yMin+12+1);
                for(int i=0;i<8;i++)
                {
                    // Each corner covers its own 90-degree quadrant in eight 11.25-degree steps.
                    // Each step is a thin band between radius 12 and radius 11.2.
                    float a=(corner*90+i*90/8f)*Mathf.Deg2Rad,b=(corner*90+(i+1)*90/8f)*Mathf.Deg2Rad;
                    Quad(mesh,center+new Vector2(Mathf.Cos(a),Mathf.Sin(a))*12,center+new Vector2(Mathf.Cos(b),Mathf.Sin(b))*12,center+new Vector2(Mathf.Cos(b),Mathf.Sin(b))*11.2f,center+new Vector2(Mathf.Cos(a),Mathf.Sin(a))*11.2f,gold);
                }
            }
            // The edges are inset by one unit and stop 13 units from the corners, where the arc
            // ends, so arcs and lines join.
            Line(mesh,new Vector2(r.xMin+13,r.yMax-1),new Vector2(r.xMax-13,r.yMax-1),gold);Line(mesh,new Vector2(r.xMin+13,r.yMin+1),new Vector2(r.xMax-13,r.yMin+1),gold);
            Line(mesh,new Vector2(r.xMin+1,r.yMin+13),new Vector2(r.xMin+1,r.yMax-13),gold);Line(mesh,new Vector2(r.xMax-1,r.yMin+13),new Vector2(r.xMax-1,r.yMax-13),gold);
            // Small diamonds, 4 tall and 2.4 wide, sit 8 units in from each corner.
            foreach(float x in new[]{r.xMin+8,r.xMax-8}){foreach(float y in new[]{r.yMin+8,r.yMax-8}){var center=new Vector2(x,y);Quad(mesh,center+Vector2.up*2,center+Vector2.right*1.2f,center-Vector2.up*2,center-Vector2.right*1.2f,UIBuilder.Hex("A58450"));}}
        }

        private static void Line(VertexHelper m,Vector2 a,Vector2 b,Color c)
        {
            // Offsets both ends by 0.35 along the perpendicular, giving a quad about 0.7 units
            // thick.
            var n=new Vector2(-(b-a).y,(b-a).x).normalized*.35f;Quad(m,a+n,b+n,b-n,a-n,c);
        }

        private static void Quad(VertexHelper m,Vector2 a,Vector2 b,Vector2 c,Vector2 d,Color color)
        {
            // Indices start at the current vertex count, so quads can be appended after earlier
            // geometry in the same mesh.
            int first=m.currentVertCount;m.AddVert(a,color,Vector2.zero);m.AddVert(b,color,Vector2.zero);m.AddVert(c,color,Vector2.zero);m.AddVert(d,color,Vector2.zero);
            m.AddTriangle(first,first+1,first+2);m.AddTriangle(first,first+2,first+3);
        }
    }
}
