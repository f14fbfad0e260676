/*
 * Builds the wheel pointer as a procedural UI mesh. Pointer traces a closed outline from five
 * quadratic curves. For each outline edge it adds two gold rim bands and one shaded facet
 * triangle, all aimed at a fixed inner centre at (0, .55). Point maps the shape's unit coordinates
 * into the target rect.
 */
using System.Collections.Generic; using System.Linq; using UnityEngine; using UnityEngine.UI;
namespace DevilLink2.UI
{internal static class WheelDecorationMesh{
 public static void Pointer(VertexHelper m,Rect r){m.Clear();var outer=new List<Vector2>();
  Curve(outer,new Vector2(0,.96f),new Vector2(.47f,1),new Vector2(.47f,.76f));
  Curve(outer,new Vector2(.47f,.76f),new Vector2(.47f,.44f),new Vector2(.14f,.08f));
  Curve(outer,new Vector2(.14f,.08f),new Vector2(0,-.08f),new Vector2(-.14f,.08f));
  Curve(outer,new Vector2(-.14f,.08f),new Vector2(-.47f,.44f),new Vector2(-.47f,.76f));
  Curve(outer,new Vector2(-.47f,.76f),new Vector2(-.47f,1),new Vector2(0,.96f));
  Vector2 center=new Vector2(0,.55f);Color gold=UIBuilder.Hex("B99252"),bright=UIBuilder.Hex("DEBC7A");
  // The modulo joins the last outline point back to the first, which closes the shape. Because
  // each curve leaves out its end point, no joint is doubled.
  for(int i=0;i<outer.Count;i++){var a=outer[i];var b=outer[(i+1)%outer.Count];
   Band(m,r,a,b,center,1,.96f,new Color(gold.r,gold.g,gold.b,0),bright);Band(m,r,a,b,center,.96f,.82f,bright,gold);
   // The facet fan stops at 0.82 of the way out, which is exactly where the inner rim band ends,
   // so the two meet without a gap.
   Vector2 a2=Vector2.Lerp(center,a,.82f),b2=Vector2.Lerp(center,b,.82f);int v=m.currentVertCount;
   m.AddVert(Point(r,center),UIBuilder.Hex("885091"),Vector2.zero);m.AddVert(Point(r,a2),Facet(a2),Vector2.zero);m.AddVert(Point(r,b2),Facet(b2),Vector2.zero);m.AddTriangle(v,v+1,v+2);
  }
 }
 /// <summary>
 /// Shading darkens toward the bottom (y clamped to 0..1), and the left and right halves get
 /// different tints so the pointer looks bevelled.
 /// </summary>
 static Color Facet(Vector2 p)=>Color.Lerp(UIBuilder.Hex("281331"),p.x<0?UIBuilder.Hex("B37AAF"):UIBuilder.Hex("613466"),Mathf.Clamp01(p.y));
 /// <summary>
 /// x is centred on the rect and y rises from its bottom. For example, (.47, 1) in a 100×200 rect
 /// centred at x=50 with yMin 0 lands at (97, 200).
 /// </summary>
 static Vector2 Point(Rect r,Vector2 p)=>new Vector2(r.center.x+p.x*r.width,r.yMin+p.y*r.height);
 /// <summary>
 /// Samples t = 0, 1/12 … 11/12 of a quadratic Bézier, so the five curves give 60 outline points.
 /// </summary>
 static void Curve(List<Vector2> points,Vector2 a,Vector2 control,Vector2 b){const int n=12;for(int i=0;i<n;i++){float t=i/(float)n;points.Add((1-t)*(1-t)*a+2*(1-t)*t*control+t*t*b);}}
 static void Band(VertexHelper m,Rect r,Vector2 a,Vector2 b,Vector2 center,float outer,float inner,Color x,Color y){
  int v=m.currentVertCount;m.AddVert(Point(r,Vector2.Lerp(center,a,outer)),x,Vector2.zero);m.AddVert(Point(r,Vector2.Lerp(center,b,outer)),x,Vector2.zero);m.AddVert(Point(r,Vector2.Lerp(center,b,inner)),y,Vector2.zero);m.AddVert(Point(r,Vector2.Lerp(center,a,inner)),y,Vector2.zero);m.AddTriangle(v,v+1,v+2);m.AddTriangle(v,v+2,v+3);
 }
}}
