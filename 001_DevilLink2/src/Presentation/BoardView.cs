/*
 * Builds and lays out a grid of tile views for a Board inside a scrolling viewport. Show clears
 * the old views, creates one TileView per non-null pile and routes each view's Clicked event
 * through ForwardClick to the handler given to SetInteraction. ApplyLayout then sizes, scales and
 * places everything from a fixed or viewport-responsive BoardLayout. A generation counter stops
 * removal callbacks from views cleared by a later Show or Clear from editing the new tile list.
 * All four references must be set, serialized or through Configure, before Show.
 */
#nullable disable
using System;
using System.Collections.Generic;
using DevilLink2.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.Presentation
{
    [DisallowMultipleComponent]
    public sealed class BoardView : MonoBehaviour
    {
        [SerializeField] private TileView tilePrefab;
        [SerializeField] private RectTransform viewport;
        [SerializeField] private RectTransform content;
        [SerializeField] private RectTransform boardRoot;

        private readonly List<TileView> tiles = new List<TileView>();
        private Board board;
        private Action<TileView> clickHandler;
        /// <summary>
        /// Incremented by ClearViews; AnimateRemoval captures it so a removal finishing after the
        /// views were rebuilt leaves the current list alone.
        /// </summary>
        private int visualGeneration;
        /// <summary>
        /// Set only by EnableResponsiveLayout; picks the viewport-dependent layout and lets
        /// ApplyLayout pass the grid to BoardSurface.
        /// </summary>
        private bool responsiveLayout;

        public RectTransform BoardRoot => boardRoot;
        public Board Data => board;
        public BoardLayout CurrentLayout { get; private set; }

        public void EnableResponsiveLayout()
        {
            responsiveLayout = true;
            ApplyLayout();
        }

        /// <summary>
        /// Reads board unguarded, so callers must have a board set first: Show assigns it before
        /// calling, ApplyLayout checks it.
        /// </summary>
        private BoardLayout DisplayLayout() => responsiveLayout
            ? BoardLayoutCalculator.CalculateResponsive(board.Columns, board.Rows, viewport.rect.size)
            : BoardLayoutCalculator.Calculate(board.Columns, board.Rows);
        public int VisibleTileCount => tiles.Count;

        public void Configure(TileView prefab, RectTransform view, RectTransform scrollContent, RectTransform root)
        {
            tilePrefab = prefab;
            viewport = view;
            content = scrollContent;
            boardRoot = root;
        }

        public void Show(Board data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (!tilePrefab || !viewport || !content || !boardRoot) throw new InvalidOperationException("BoardView references are not configured.");
            // Clearing bumps visualGeneration before the new board is assigned, so pending
            // removals of old views cannot touch the new list.
            ClearViews();
            board = data;

            var background = boardRoot.GetComponent<Image>();
            if (!background) background = boardRoot.gameObject.AddComponent<Image>();
            // The background is not a raycast target, so clicks reach the tiles rather than the
            // board.
            background.raycastTarget = false;
            if (!boardRoot.GetComponent<BoardSurface>()) boardRoot.gameObject.AddComponent<BoardSurface>();

            var layout = DisplayLayout();
            for (var row = 0; row < data.Rows; row++)
            {
                for (var column = 0; column < data.Columns; column++)
                {
                    var pile = data.GetTile(row, column);
                    if (pile == null) continue;
                    var view = Instantiate(tilePrefab, boardRoot, false);
                    view.name = $"Tile_{pile.Id}_{row}_{column}";
                    view.Bind(pile);
                    var rect = (RectTransform)view.transform;
                    // Top-left anchor and pivot so TilePosition offsets count from the board's
                    // top-left corner.
                    rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0, 1);
                    rect.sizeDelta = Vector2.one * layout.TileSize;
                    rect.anchoredPosition = layout.TilePosition(row, column);
                    // Font is about 27% of tile size with a floor of 7; e.g. a 40-unit tile gives
                    // floor(10.8) = 10.
                    view.GetComponentInChildren<Text>(true).fontSize = Mathf.Max(7, Mathf.FloorToInt(layout.TileSize * 0.27f));
                    view.Clicked += ForwardClick;
                    // Tiles start clickable only if a handler was already set; SetInteraction
                    // updates them later.
                    view.SetInteractive(clickHandler != null);
                    tiles.Add(view);
                }
            }
            ApplyLayout();
        }

        private void ForwardClick(TileView tile)
        {
            clickHandler?.Invoke(tile);
        }

        public void SetInteraction(Action<TileView> handler)
        {
            clickHandler = handler;
            foreach (var tile in tiles) if (tile) tile.SetInteractive(handler != null);
        }
        public TileView FindTile(int id) => tiles.Find(t => t && t.TileId == id);

        public void Highlight(int id)
        {
            foreach (var tile in tiles) if (tile) tile.SetHighlighted(tile.TileId == id);
        }

        public void AnimateRemoval(int id)
        {
            var tile = FindTile(id);
            if (!tile) return;
            var generation = visualGeneration;
            // The callback removes the view only if no ClearViews ran since the removal started.
            tile.PlayRemoval(() => { if (generation == visualGeneration) tiles.Remove(tile); });
        }

        public void FinishVisuals()
        {
            // Iterates a copy because finishing a removal runs the callback above, which removes
            // the tile from this list.
            foreach (var tile in tiles.ToArray()) if (tile) tile.FinishVisuals();
            // Drops destroyed views and views still marked as removing whose callbacks were
            // suppressed.
            tiles.RemoveAll(tile => !tile || tile.IsRemoving);
        }

        private void OnDisable()
        {
            FinishVisuals();
        }

        public void Refresh()
        {
            if (board != null) Show(board);
        }

        public void Clear()
        {
            ClearViews();
            board = null;
        }

        private void ClearViews()
        {
            visualGeneration++;
            foreach (var tile in tiles) if (tile)
            {
                tile.gameObject.SetActive(false);
                // Destroy is deferred to the end of the frame, so the object is hidden first;
                // outside play mode DestroyImmediate is used instead.
                if (Application.isPlaying) Destroy(tile.gameObject); else DestroyImmediate(tile.gameObject);
            }
            tiles.Clear();
        }

        private void OnRectTransformDimensionsChange()
        {
            ApplyLayout();
        }

        private void ApplyLayout()
        {
            // Dimension changes can arrive before Show or Configure; nothing happens until a board
            // and all references exist.
            if (board == null || !viewport || !content || !boardRoot) return;
            var layout = DisplayLayout();
            CurrentLayout = layout;
            // The whole board is scaled to the viewport width, while tile positions stay in
            // unscaled layout units.
            var scale = BoardLayoutCalculator.FitWidth(layout, viewport.rect.width);
            boardRoot.sizeDelta = layout.Size;
            boardRoot.localScale = Vector3.one * scale;
            foreach (var tile in tiles)
            {
                // Tiles being removed keep their place while they fade.
                if (!tile || tile.IsRemoving) continue;
                var rect = (RectTransform)tile.transform;
                rect.sizeDelta = Vector2.one * layout.TileSize;
                rect.anchoredPosition = layout.TilePosition(tile.Data.Row, tile.Data.Column);
                tile.GetComponentInChildren<Text>(true).fontSize = Mathf.Max(7, Mathf.FloorToInt(layout.TileSize * .27f));
            }
            var surface = boardRoot.GetComponent<BoardSurface>();
            if (surface && responsiveLayout) surface.SetGrid(layout, board.Columns, board.Rows);
            // Content is at least viewport height; e.g. layout height 900 at scale 0.8 gives 720,
            // so an 800-high viewport keeps 800 and vertical scrolling stays off.
            content.sizeDelta = new Vector2(0, Mathf.Max(viewport.rect.height, layout.Size.y * scale));
            boardRoot.anchorMin = boardRoot.anchorMax = boardRoot.pivot = new Vector2(0.5f, 0.5f);
            boardRoot.anchoredPosition = Vector2.zero;
            var scroll = viewport.GetComponent<ScrollRect>();
            if (scroll)
            {
                scroll.horizontal = false;
                scroll.vertical = layout.Size.y * scale > viewport.rect.height;
            }
        }
    }
}
