/*
 * Draws a round wheel as a UI graphic. OnEnable tries to load an anti-aliasing material and keeps
 * it only if its shader is supported. OnPopulateMesh then takes one of two paths. With that
 * material it emits a single square quad whose texture coordinates let the shader shade the
 * circle's edge. Otherwise it builds the wheel from many quads through Arc: alternating coloured
 * sectors with radial bands, a divider on each sector edge, then six concentric rim rings.
 */
using DevilLink2.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class WheelGraphic : MaskableGraphic
    {
        /// <summary>
        /// Non-null only while the loaded material's shader is supported; OnPopulateMesh uses this
        /// to choose between the shader quad and the full mesh.
        /// </summary>
        Material aaMaterial;
        protected override void OnEnable()
        {
            aaMaterial = Resources.Load<Material>("DevilLink2WheelAA");
            if (aaMaterial && aaMaterial.shader && aaMaterial.shader.isSupported) material = aaMaterial;
            else { aaMaterial = null; material = null; Debug.LogWarning("Wheel AA material unavailable: using original mesh fallback."); }
            // Called after the material is chosen, so the graphic is enabled with its final
            // material already set.
            base.OnEnable();
        }
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            Rect r = GetPixelAdjustedRect();
            // Half the smaller side, so the circle always fits inside the rect.
            float radius = Mathf.Min(r.width, r.height) * 0.5f;
            if (radius <= 0.0001f) return;
            if (aaMaterial)
            {
                // A screen-space overlay canvas needs a null camera for WorldToScreenPoint.
                Camera cam = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
                Vector2 c = RectTransformUtility.WorldToScreenPoint(cam, transform.TransformPoint(Vector3.zero));
                // Screen pixels covered by one local unit along x and along y; the smaller one is
                // used so the fringe is at least 1.5 pixels in both directions.
                float pixelsPerUnit = Mathf.Min(Vector2.Distance(c, RectTransformUtility.WorldToScreenPoint(cam, transform.TransformPoint(Vector3.right))),
                    Vector2.Distance(c, RectTransformUtility.WorldToScreenPoint(cam, transform.TransformPoint(Vector3.up))));
                // Example: if one unit covers 2 pixels, aaUnits is 0.75; the 0.01 floor avoids
                // dividing by zero.
                float aaUnits = 1.5f / Mathf.Max(.01f, pixelsPerUnit);
                // With radius 100 and aaUnits 0.75, outer is 100.75 and e is 1.0075, so a texture
                // coordinate of length 1 falls exactly on the circle's edge.
                float outer = radius + aaUnits, e = outer / radius;
                Vector2 k = r.center;
                mesh.AddVert(k + new Vector2(-outer, -outer), color, new Vector4(-e, -e, 0, 0));
                mesh.AddVert(k + new Vector2(-outer, outer), color, new Vector4(-e, e, 0, 0));
                mesh.AddVert(k + new Vector2(outer, outer), color, new Vector4(e, e, 0, 0));
                mesh.AddVert(k + new Vector2(outer, -outer), color, new Vector4(e, -e, 0, 0));
                mesh.AddTriangle(0, 1, 2); mesh.AddTriangle(0, 2, 3); return;
            }
            // Each sector spans 45 degrees, starting at the top (90 degrees) and moving clockwise,
            // so group 0 covers 90 down to 45 degrees.
            for (int group = 0; group < RewardCatalog.WheelSectorCount; group++)
            {
                Color shade = UIBuilder.Hex(group % 2 == 0 ? "60305D" : "38244F");
                // Band edges as fractions of the radius, giving five bands from the centre out to
                // 0.925.
                float[] radii = { 0, .28f, .48f, .68f, .82f, .925f };
                for (int band = 0; band < radii.Length - 1; band++) Arc(mesh, r.center, radius * radii[band], radius * radii[band + 1], 90 - group * 45, 45, 24, SectorColor(shade, radii[band]), SectorColor(shade, radii[band + 1]), true);
                // A thin divider between neighbouring sectors.
                float t = (90 - group * 45) * Mathf.Deg2Rad;
                // u points along the sector's starting edge, and n is perpendicular to it, making
                // the divider 0.9 units wide from 0.28 to 0.925 of the radius.
                Vector2 u = new Vector2(Mathf.Cos(t), Mathf.Sin(t)), n = new Vector2(-u.y, u.x) * 0.45f;
                int i = mesh.currentVertCount;
                mesh.AddVert(r.center + u * radius * .28f - n, UIBuilder.Hex("796071"), Vector4.zero); mesh.AddVert(r.center + u * radius * .925f - n, UIBuilder.Hex("D5BA82"), Vector4.zero);
                mesh.AddVert(r.center + u * radius * .925f + n, UIBuilder.Hex("D5BA82"), Vector4.zero); mesh.AddVert(r.center + u * radius * .28f + n, UIBuilder.Hex("796071"), Vector4.zero);
                mesh.AddTriangle(i, i + 1, i + 2); mesh.AddTriangle(i, i + 2, i + 3);
            }
            // Six rings fill 0.925 to 1.0 of the radius, each with 128 steps so the rim looks
            // round.
            Arc(mesh, r.center, radius * .925f, radius * .932f, 90, 360, 128, UIBuilder.Hex("E8D4AA"), UIBuilder.Hex("AC9061"), true); Arc(mesh, r.center, radius * .932f, radius * .95f, 90, 360, 128, UIBuilder.Hex("24152F"), UIBuilder.Hex("453047"));
            Arc(mesh, r.center, radius * .95f, radius * .975f, 90, 360, 128, UIBuilder.Hex("7D6A60"), UIBuilder.Hex("C4AB80"), true); Arc(mesh, r.center, radius * .975f, radius * .982f, 90, 360, 128, UIBuilder.Hex("F7E8C7"), UIBuilder.Hex("D8BD8D"), true);
            Arc(mesh, r.center, radius * .982f, radius * .992f, 90, 360, 128, UIBuilder.Hex("8D7967"), UIBuilder.Hex("3B283B")); Arc(mesh, r.center, radius * .992f, radius, 90, 360, 128, UIBuilder.Hex("271A32"), UIBuilder.Hex("130D1C"));
        }
        static Color SectorColor(Color shade, float radius)
        {
            // Example: light is 0.4 at the centre, about 0.87 near the middle of the bands and
            // about 0.47 at 0.925, so bands are darkest at the centre and at the rim.
            float light = 0.4f + 0.43f * Mathf.Sin(radius / 0.925f * Mathf.PI) + 0.08f * radius;
            return Color.Lerp(UIBuilder.Hex("140F23"), shade, light);
        }
        static Color Lit(Color color, float angle, bool light)
        {
            if (!light) return color;
            // The light is brightest toward the upper left.
            float highlight = 0.84f + 0.16f * (.5f + .5f * Mathf.Cos(angle - Mathf.PI * 0.75f));
            return new Color(color.r * highlight, color.g * highlight, color.b * highlight, color.a);
        }
        /// <summary>
        /// Each step is a separate quad with its own four vertices, so edge colours never blend
        /// across steps; inside colours the inner edge and outside the outer edge.
        /// </summary>
        static void Arc(VertexHelper mesh, Vector2 center, float inner, float outer, float start, float span, int steps, Color inside, Color outside, bool light = false)
        {
            for (int i = 0; i < steps; i++)
            {
                // Angles decrease from start, so the arc runs clockwise for span degrees.
                float a = (start - span * i / steps) * Mathf.Deg2Rad, b = (start - span * (i + 1) / steps) * Mathf.Deg2Rad;
                Vector2 u = new Vector2(Mathf.Cos(a), Mathf.Sin(a)), v = new Vector2(Mathf.Cos(b), Mathf.Sin(b)); int j = mesh.currentVertCount;
                mesh.AddVert(center + u * inner, Lit(inside, a, light), Vector4.zero); mesh.AddVert(center + u * outer, Lit(outside, a, light), Vector4.zero); mesh.AddVert(center + v * outer, Lit(outside, b, light), Vector4.zero); mesh.AddVert(center + v * inner, Lit(inside, b, light), Vector4.zero);
                mesh.AddTriangle(j, j + 1, j + 2); mesh.AddTriangle(j, j + 2, j + 3);
            }
        }
    }
}
