/*
 * Replaces a shop's plain coin summary label with a structured record view: an income and spent
 * summary block above a scrolling list of ledger rows. Install reuses the existing records panel,
 * viewport and ScrollRect, hides their old content and points the ScrollRect at a new content
 * rectangle. Refresh fills pooled rows from a CoinLedger, creating rows only when the pool is too
 * small and hiding the extras. LateUpdate keeps the outer page scroll tied to the current tab and
 * relays everything out only when the pages area changes size.
 */
using System.Collections.Generic;
using System.Globalization;
using DevilLink2.Gameplay;
using UnityEngine;
using UnityEngine.UI;
namespace DevilLink2.UI
{
    public sealed class ShopRecordsView : MonoBehaviour
    {
        private sealed class Row{public RectTransform Root;public Text Type,Amount,Source,Note,Time;}
        private readonly List<Row> rows=new List<Row>();
        /// <summary>
        /// width and height start at -1, so the first Layout call always does a full layout.
        /// </summary>
        private ShopScreen shop;private RectTransform pages,records,viewport,content,summary;private ScrollRect list,products;private Text income,spent,empty;private float width=-1,height=-1;private ShopTab lastTab;
        public static void Install(ShopScreen shop)
        {
            if(shop.GetComponent<ShopRecordsView>())return;var v=shop.gameObject.AddComponent<ShopRecordsView>();v.shop=shop;
            v.records=(RectTransform)shop.SummaryLabel.transform.parent;v.pages=(RectTransform)v.records.parent;v.products=v.pages.GetComponent<ScrollRect>();shop.SummaryLabel.enabled=false;
            // The old list content is deactivated rather than destroyed, and the ScrollRect is
            // pointed at the new content rectangle.
            v.viewport=(RectTransform)v.records.Find("Viewport");v.list=v.viewport.GetComponent<ScrollRect>();v.list.content.gameObject.SetActive(false);
            v.content=UIBuilder.Rect("StructuredRecords",v.viewport,0,0,370,300);v.list.content=v.content;
            v.summary=UIBuilder.Rect("RetainedSummary",v.records,0,0,370,90);
            var background=UIBuilder.Fill("SummaryBackground",v.summary,UIBuilder.Hex("2D203A"),UIBuilder.Hex("1F162A"),0,0,370,84,10);background.raycastTarget=false;
            UIBuilder.Label("IncomeTitle",v.summary,"INCOME",10,UIBuilder.Hex("ADA0B9"),8,4,169,18,TextAnchor.MiddleCenter);
            UIBuilder.Label("SpentTitle",v.summary,"SPENT",10,UIBuilder.Hex("ADA0B9"),193,4,169,18,TextAnchor.MiddleCenter);
            v.income=UIBuilder.Label("IncomeValue",v.summary,"",17,UIBuilder.Hex("A3C7A4"),8,24,169,24,TextAnchor.MiddleCenter);
            v.spent=UIBuilder.Label("SpentValue",v.summary,"",17,UIBuilder.Hex("D59CA8"),193,24,169,24,TextAnchor.MiddleCenter);
            UIBuilder.Label("RetainedRule",v.summary,"Retained records only (max "+200+")",10,UIBuilder.Muted,8,58,354,20,TextAnchor.MiddleCenter);
            v.empty=UIBuilder.Label("EmptyRecords",v.content,"NO COIN RECORDS YET",12,UIBuilder.Muted,12,20,346,48,TextAnchor.MiddleCenter);
            foreach(var amount in new[]{v.income,v.spent}){amount.resizeTextForBestFit=true;amount.resizeTextMinSize=10;amount.resizeTextMaxSize=17;}
            v.Layout();
        }
        /// <summary>
        /// Uses invariant-culture grouping with no decimals, so 1234 becomes "1,234" whatever the
        /// device locale.
        /// </summary>
        private static string Number(decimal x)=>x.ToString("N0",CultureInfo.InvariantCulture);
        public void Refresh(CoinLedger ledger)
        {
            // Both totals get a fixed sign prefix before formatting.
            income.text="+"+Number(ledger.Income);spent.text="-"+Number(ledger.Expenses);int i=0;
            foreach(var e in ledger.Entries)
            {
                // Rows are reused by position; a new one is built only when entries outnumber the
                // pool. A zero delta counts as SPENT.
                if(i==rows.Count)rows.Add(CreateRow());var row=rows[i++];row.Root.gameObject.SetActive(true);row.Note.supportRichText=false;bool gain=e.Delta>0;var color=UIBuilder.Hex(gain?"A3C7A4":"D59CA8");
                row.Type.text=gain?"INCOME":"SPENT";row.Type.color=color;row.Amount.text=(gain?"+":"")+Number(e.Delta);row.Amount.color=color;row.Source.text=e.Category.ToString();
                // Rich text is off for descriptions, so any tags in them are shown literally.
                row.Note.text=e.Description;row.Time.text=e.TimestampUtc.ToString("yyyy-MM-dd HH:mm:ss 'UTC'",CultureInfo.InvariantCulture);
            }
            // Leftover rows from a longer earlier ledger are hidden, not destroyed; the empty
            // message shows only when no entries were read.
            for(int p=i;p<rows.Count;p++)rows[p].Root.gameObject.SetActive(false);empty.gameObject.SetActive(i==0);LayoutRows();
        }
        private Row CreateRow()
        {
            // The row's index at creation time makes each GameObject name unique within the
            // content rectangle.
            var panel=UIBuilder.Fill("LedgerRow"+rows.Count,content,UIBuilder.Hex("2A2036"),UIBuilder.Hex("1B1426"),0,0,370,100,8);
            return new Row{Root=panel.rectTransform,Type=UIBuilder.Label("Type",panel.transform,"",10,UIBuilder.Muted,12,8,108,20,TextAnchor.MiddleLeft),
                Amount=UIBuilder.Label("Amount",panel.transform,"",15,UIBuilder.LightGold,140,8,218,20,TextAnchor.MiddleRight),
                Source=UIBuilder.Label("Source",panel.transform,"",12,UIBuilder.TextColor,12,28,346,20,TextAnchor.MiddleLeft),
                Note=UIBuilder.Label("Description",panel.transform,"",11,UIBuilder.Hex("B5A6C1"),12,48,346,26,TextAnchor.UpperLeft),
                Time=UIBuilder.Label("UtcTime",panel.transform,"",11,UIBuilder.Muted,12,76,346,18,TextAnchor.MiddleLeft)};
        }
        private void LateUpdate(){Layout();}
        private void Layout()
        {
            if(!shop)return;
            // On each tab switch, the outer product scroll is stopped and reset to the top.
            if(lastTab!=shop.CurrentTab){lastTab=shop.CurrentTab;products.StopMovement();products.verticalNormalizedPosition=1;}
            // The outer scroll works only on the Items tab, and scrolls vertically only when the
            // pages area is under 440 tall.
            products.enabled=shop.CurrentTab==ShopTab.Items;products.vertical=pages.rect.height<440;
            float w=pages.rect.width,h=pages.rect.height;if(Mathf.Approximately(width,w)&&Mathf.Approximately(height,h))return;width=w;height=h;
            UIBuilder.Place(records,0,0,w,h);UIBuilder.Place(summary,0,0,w,90);
            UIBuilder.Place((RectTransform)summary.Find("SummaryBackground"),0,0,w,84);
            // Two columns with a 24-unit total margin: a 370-wide area gives columns 173 wide,
            // starting at x 8 and 189.
            float half=(w-24)*.5f;
            foreach(var n in new[]{"IncomeTitle","IncomeValue"}){
                var r=(RectTransform)summary.Find(n);UIBuilder.Place(r,8,n.EndsWith("Title")?4:24,half,r.rect.height);
            }
            foreach(var n in new[]{"SpentTitle","SpentValue"}){
                var r=(RectTransform)summary.Find(n);UIBuilder.Place(r,w*.5f+4,n.EndsWith("Title")?4:24,half,r.rect.height);
            }
            UIBuilder.Place((RectTransform)summary.Find("RetainedRule"),8,58,w-16,20);
            // The list starts 98 units down, below the summary, and is kept at least 24 tall.
            UIBuilder.Place(viewport,0,98,w,Mathf.Max(24,h-98));
            LayoutRows();
        }
        private void LayoutRows()
        {
            // Rows are laid out against the pages width, not the viewport width.
            float w=pages.rect.width,y=6,rowH=100;
            foreach(var row in rows)
            {
                if(!row.Root.gameObject.activeSelf)continue;
                UIBuilder.Place(row.Root,0,y,w,rowH);UIBuilder.Place(row.Amount.rectTransform,120,8,w-132,20);
                foreach(var text in new[]{row.Source,row.Note,row.Time})text.rectTransform.sizeDelta=new Vector2(w-24,text.rectTransform.sizeDelta.y);
                row.Note.horizontalOverflow=HorizontalWrapMode.Wrap;row.Note.verticalOverflow=VerticalWrapMode.Truncate;row.Amount.horizontalOverflow=HorizontalWrapMode.Wrap;
                row.Amount.resizeTextForBestFit=true;row.Amount.resizeTextMinSize=10;row.Amount.resizeTextMaxSize=15;
                // Each row is 100 tall with an 8-unit gap. Three visible rows end at y 330, so the
                // content is 338 tall unless the viewport is taller.
                y+=108;
            }
            content.sizeDelta=new Vector2(w,Mathf.Max(viewport.rect.height,y+8));UIBuilder.Place(empty.rectTransform,12,20,w-24,48);
        }
    }
}
