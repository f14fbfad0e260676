/*
 * Two UI mesh components draw the board's decorations. BoardPathRenderer keeps a list of strokes,
 * each holding a copied path, its board rect, a layout and an age. Every frame it ages the strokes
 * on unscaled time, drops those that have faded out or whose board is gone, and rebuilds a mesh
 * that draws each path in progressively and then fades it. BoardSurface replaces its graphic's
 * mesh with a framed panel when no grid is set, or with one shaded, framed square per cell.
 */
using System.Collections.Generic;
using DevilLink2.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.Presentation
{
    /// <summary>Event-only transient connector renderer over a non-blocking UI mesh.</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class BoardPathRenderer : MaskableGraphic
    {
        /// <summary>The path draws in over DrawSeconds, then fades out from FadeStartsAt over FadeSeconds.</summary>
        public const float DrawSeconds = 0.18f, FadeStartsAt = 0.22f, FadeSeconds = 0.26f, LineWidth = 3.5f;
        public int ActivePathCount => strokes.Count;
        /// <summary>
        /// Not a raycast target and not maskable, so strokes never intercept tile clicks.
        /// </summary>
        protected override void Awake() { base.Awake(); raycastTarget = false; maskable = false; }
        public void Show(IReadOnlyList<GridPosition> path, RectTransform board, BoardLayout layout)
        {
            // A path needs at least two points to draw a line; shorter paths, or a missing board,
            // are ignored.
            if (path == null || path.Count < 2 || !board) return;
            // The points are copied, so later changes to the caller's list do not alter a stroke
            // already shown.
            GridPosition[] copy = new GridPosition[path.Count]; for (int i = 0; i < copy.Length; i++) copy[i] = path[i];
            strokes.Add(new Stroke { Points = copy, Board = board, Layout = layout });
            SetVerticesDirty();
        }
        public void Clear() { strokes.Clear(); SetVerticesDirty(); }
        // Visuals advance on unscaled time.
        private void Update() { AdvanceVisuals(Time.unscaledDeltaTime); }
        protected override void OnDisable() { Clear(); base.OnDisable(); }
        public void AdvanceVisuals(float seconds)
        {
            // NaN, infinite or negative steps are ignored and strokes keep their age.
            if (float.IsNaN(seconds) || float.IsInfinity(seconds) || seconds < 0f) return;
            if (strokes.Count == 0) return;
            for (int i = strokes.Count - 1; i >= 0; i--)
            {
                strokes[i].Age = strokes[i].Age + seconds; // strokes of destroyed boards are dropped too
                // Each stroke lives 0.22 + 0.26 = 0.48 seconds.
                if (!strokes[i].Board || strokes[i].Age >= FadeStartsAt + FadeSeconds) strokes.RemoveAt(i);
            }
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            foreach (Stroke stroke in strokes)
            {
                if (!stroke.Board) continue;
                Vector2[] local = new Vector2[stroke.Points.Length]; float total = 0f;
                for (int point = 0; point < local.Length; point++)
                {
                    GridPosition position = stroke.Points[point];
                    Vector2 tile = stroke.Layout.TilePosition(position.Row, position.Column);
                    // The top-left layout position is moved to the centre of the tile, relative to
                    // the board rect's centre, then carried through world space into this
                    // renderer's local space.
                    Vector3 tileLocal = new Vector3(-stroke.Board.rect.width / 2f + tile.x + stroke.Layout.TileSize / 2f,
                        stroke.Board.rect.height / 2f + tile.y - stroke.Layout.TileSize / 2f, 0f);
                    local[point] = (Vector2)transform.InverseTransformPoint(stroke.Board.TransformPoint(tileLocal));
                }
                // Half a tile, converted by the ratio of the two lossy scales, so each end of the
                // line stops at the edge of its tile instead of the centre.
                float inset = (stroke.Layout.TileSize / 2f) * stroke.Board.lossyScale.x / Mathf.Max(0.0001f, transform.lossyScale.x);
                local[0] = Vector2.MoveTowards(local[0], local[1], inset);
                int end = local.Length - 1; local[end] = Vector2.MoveTowards(local[end], local[end - 1], inset);
                for (int i = 1; i < local.Length; i++) total += Vector2.Distance(local[i - 1], local[i]);
                // At age 0.09, half of the path's total length is drawn; from 0.18 on, all of it.
                float remaining = total * Mathf.Clamp01(stroke.Age / DrawSeconds);
                // Alpha stays 1 until 0.22 and then falls linearly; at age 0.35 it is 1 - 0.13 /
                // 0.26 = 0.5.
                Color tint = new Color(239f / 255f, 214f / 255f, 157f / 255f, 1f - Mathf.Clamp01((stroke.Age - FadeStartsAt) / FadeSeconds));
                for (int i = 1; i < local.Length && remaining > 0f; i++)
                {
                    float length = Vector2.Distance(local[i - 1], local[i]); if (length <= 0f) continue;
                    Vector2 next = Vector2.Lerp(local[i - 1], local[i], Mathf.Min(1f, remaining / length));
                    AddSegment(vh, local[i - 1], next, tint); remaining -= length;
                    // At each inner point the line fully reaches, a short 3.5-wide horizontal bar
                    // is added to fill the corner.
                    if (i < local.Length - 1 && remaining > 0f)
                    {
                        const float corner = 1.75f;
                        AddSegment(vh, local[i] - Vector2.right * corner, local[i] + Vector2.right * corner, tint);
                    }
                }
            }
        }
        // Adds one 3.5 px wide quad centred on the segment.
        private static void AddSegment(VertexHelper vh, Vector2 a, Vector2 b, Color tint)
        {
            Vector2 normal = new Vector2(-(b - a).y, (b - a).x).normalized * 1.75f;
            int i = vh.currentVertCount;
            vh.AddVert(a - normal, tint, Vector2.zero); vh.AddVert(a + normal, tint, Vector2.zero);
            vh.AddVert(b + normal, tint, Vector2.zero); vh.AddVert(b - normal, tint, Vector2.zero);
            vh.AddTriangle(i, i + 1, i + 2); vh.AddTriangle(i, i + 2, i + 3);
        }
        private readonly List<Stroke> strokes = new List<Stroke>();
        private sealed class Stroke { public GridPosition[] Points; public RectTransform Board; public BoardLayout Layout; public float Age; }
    }
    /// <summary>Draws the board background and the empty cell grid beneath the tiles.</summary>
    [DisallowMultipleComponent]
    public sealed class BoardSurface : BaseMeshEffect
    {
        private BoardLayout layout; private int columns, rows;
        public void SetGrid(BoardLayout value, int columnCount, int rowCount)
        {
            // The mesh is rebuilt only when the counts, board size or tile size differ from the
            // stored ones.
            if (columns == columnCount && rows == rowCount && layout.Size == value.Size && layout.TileSize == value.TileSize) return;
            layout = value; columns = columnCount; rows = rowCount; graphic.SetVerticesDirty();
        }
        public override void ModifyMesh(VertexHelper mesh)
        {
            if (!IsActive()) return;
            Rect rect = ((RectTransform)transform).rect;
            mesh.Clear();
            Color32 border = new Color32(110, 94, 62, 255);
            // With no grid set, a dark gradient panel is drawn with an outer frame and a second
            // frame inset by 4 on every side.
            if (columns <= 0 || rows <= 0)
            {
                Quad(mesh, rect, new Color32(18, 20, 37, 255), new Color32(11, 14, 27, 255));
                Frame(mesh, rect, border);
                Rect inner = new Rect(rect.x + 4f, rect.y + 4f, rect.width - 8f, rect.height - 8f);
                if (inner.width > 2f && inner.height > 2f) Frame(mesh, inner, new Color32(37, 40, 62, 255));
                return;
            }
            for (int r = 0; r < rows; r++)
            for (int c = 0; c < columns; c++)
            {
                Vector2 p = layout.TilePosition(r, c);
                // TilePosition's y is negative downward from the top, so the cell's bottom edge is
                // yMax + p.y - TileSize in rect space.
                Rect cell = new Rect(rect.xMin + p.x, rect.yMax + p.y - layout.TileSize, layout.TileSize, layout.TileSize);
                Quad(mesh, cell, new Color32(32, 25, 46, 255), new Color32(23, 19, 35, 255));
                Frame(mesh, cell, new Color32(48, 39, 59, 255));
            }
        }
        private static void Frame(VertexHelper mesh, Rect rect, Color32 color)
        {
            // Rects under 2 units are skipped; the side strips are shortened by 2 so they do not
            // overlap the top and bottom strips.
            if (rect.width < 2f || rect.height < 2f) return;
            Quad(mesh, new Rect(rect.x, rect.y, rect.width, 1f), color, color);
            Quad(mesh, new Rect(rect.x, rect.yMax - 1f, rect.width, 1f), color, color);
            Quad(mesh, new Rect(rect.x, rect.y + 1f, 1f, rect.height - 2f), color, color);
            Quad(mesh, new Rect(rect.xMax - 1f, rect.y + 1f, 1f, rect.height - 2f), color, color);
        }
        private static void Quad(VertexHelper mesh, Rect rect, Color32 top, Color32 bottom)
        {
            int i = mesh.currentVertCount;
            // The two vertices at yMin take the bottom colour and the two at yMax the top one,
            // giving a vertical gradient.
            mesh.AddVert(new Vector3(rect.xMin, rect.yMin), bottom, Vector2.zero);
            mesh.AddVert(new Vector3(rect.xMin, rect.yMax), top, Vector2.zero);
            mesh.AddVert(new Vector3(rect.xMax, rect.yMax), top, Vector2.zero);
            mesh.AddVert(new Vector3(rect.xMax, rect.yMin), bottom, Vector2.zero);
            mesh.AddTriangle(i, i + 1, i + 2); mesh.AddTriangle(i + 2, i + 3, i);
        }
    }
}
