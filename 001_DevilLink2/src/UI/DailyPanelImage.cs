/*
 * Keeps a panel sprite in a ScriptableObject asset and draws sliced sprites as a mesh of three
 * rows and five columns. Only the second and fourth columns and the middle row stretch. Sprites
 * that are missing or not sliced are drawn by the stock Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public sealed class DailyPanelArt : ScriptableObject { public Sprite Panel; }

    // Runtime sliced panel with a fixed-width center strip; the borders keep their source size
    // and are scaled down only when the target rect is too small to hold them.
    public sealed class DailyPanelImage : Image
    {
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            if (!sprite || type != Type.Sliced) { base.OnPopulateMesh(mesh); return; }
            mesh.Clear();
            Rect r = GetPixelAdjustedRect();
            Vector4 b = sprite.border;           // border order is x=left,y=bottom,z=right,w=top
            float w = sprite.rect.width, h = sprite.rect.height;
            // Converts sprite pixels to rect units. Sprite borders and the center width are
            // divided by this value, and the rect size is multiplied by it.
            float unit = pixelsPerUnit * pixelsPerUnitMultiplier;
            float centerW = 160f;
            // Example: with borders of 40 left and right, 30 top and bottom, and unit 1, a 200x50
            // rect gives min(1, 200/240, 50/60) ≈ 0.833. A 400x100 rect stays at 1.
            float scale = Mathf.Min(1f, Mathf.Min(r.width * unit / (b.x + b.z + centerW), r.height * unit / (b.y + b.w)));
            float l = b.x / unit * scale, rr = b.z / unit * scale, bo = b.y / unit * scale, t = b.w / unit * scale;
            float half = centerW / unit * scale * .5f;
            float[] x = { r.xMin, r.xMin + l, r.center.x - half, r.center.x + half, r.xMax - rr, r.xMax };
            float[] y = { r.yMin, r.yMin + bo, r.yMax - t, r.yMax };
            // Horizontal cuts in sprite pixels; the center column samples the sprite's middle 160
            // pixels. These values are divided by the sprite width for the UV lerp.
            float[] u = { 0, b.x, w * .5f - centerW * .5f, w * .5f + centerW * .5f, w - b.z, w };
            float[] v = { 0, b.y, h - b.w, h };
            Vector4 uv = UnityEngine.Sprites.DataUtility.GetOuterUV(sprite);
            for (int row = 0; row < 3; row++) for (int col = 0; col < 5; col++)
            {
                // When fillCenter is off, only the three inner cells of the middle row are
                // skipped. The side cells and the full top and bottom rows are still drawn.
                if (!fillCenter && row == 1 && col > 0 && col < 4) continue;
                int start = mesh.currentVertCount;
                mesh.AddVert(new Vector3(x[col], y[row]), color, new Vector2(Mathf.Lerp(uv.x, uv.z, u[col] / w), Mathf.Lerp(uv.y, uv.w, v[row] / h)));
                mesh.AddVert(new Vector3(x[col], y[row + 1]), color, new Vector2(Mathf.Lerp(uv.x, uv.z, u[col] / w), Mathf.Lerp(uv.y, uv.w, v[row + 1] / h)));
                mesh.AddVert(new Vector3(x[col + 1], y[row + 1]), color, new Vector2(Mathf.Lerp(uv.x, uv.z, u[col + 1] / w), Mathf.Lerp(uv.y, uv.w, v[row + 1] / h)));
                mesh.AddVert(new Vector3(x[col + 1], y[row]), color, new Vector2(Mathf.Lerp(uv.x, uv.z, u[col + 1] / w), Mathf.Lerp(uv.y, uv.w, v[row] / h)));
                mesh.AddTriangle(start, start + 1, start + 2);
                mesh.AddTriangle(start, start + 2, start + 3);
            }
        }
    }
}
