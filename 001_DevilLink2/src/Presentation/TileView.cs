/*
 * Displays one clickable board tile. Bind resets any earlier state and shows the tile's symbol as
 * a sprite, or as text when no sprite is set, with colours set by the selected and hinted flags
 * and tweened by DOTween on unscaled time. PlayRemoval fades and shrinks the tile, then
 * CompleteRemoval runs the caller's callback once and destroys the object. FinishVisuals and
 * OnDisable cut animations short so no tween or shake outlives the tile. Clicks arrive through the
 * border image, whose raycast target SetInteractive toggles.
 */
#nullable disable
using System;
using System.Collections;
using DevilLink2.Core;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DevilLink2.Presentation
{
    [DisallowMultipleComponent]
    public sealed class TileView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image face;
        [SerializeField] private Image border;
        [SerializeField] private Text label;
        [SerializeField] private Sprite impArt;
        [SerializeField] private Sprite tridentArt;
        [SerializeField] private Sprite potionArt;
        [SerializeField] private Sprite piggyArt;
        [SerializeField] private Sprite ringArt;
        [SerializeField] private Sprite candleArt;
        [SerializeField] private Sprite starArt;
        [SerializeField] private Sprite aArt;
        [SerializeField] private Sprite qArt;
        [SerializeField] private Sprite jArt;
        [SerializeField] private Sprite tenArt;
        [SerializeField] private Sprite nineArt;
        private Tween stateTween;
        private Tween removalTween;
        private Action removalCompleted;
        /// <summary>
        /// Guards CompleteRemoval so the callback and destruction happen once, even if both the
        /// tween completion and FinishVisuals reach it.
        /// </summary>
        private bool removalNotified;
        private Image artwork;
        private bool interactive, removing;
        private Coroutine shake;
        /// <summary>
        /// Resting position restored whenever a shake stops or restarts.
        /// </summary>
        private Vector2 shakeOrigin;
        private bool selected, hinted;

        public event Action<TileView> Clicked;
        public Image Artwork => artwork;
        public void SetInteractive(bool enabled)
        {
            interactive = enabled;
            // The border is the hit target; it stays off while removing even when enabled is true.
            if (border) border.raycastTarget = enabled && !removing;
        }
        public void OnPointerClick(PointerEventData data) { if (interactive && !removing && data.button == PointerEventData.InputButton.Left) Clicked?.Invoke(this); }
        /// <summary>
        /// Restarting mid-shake first restores the old origin, so the new shake does not drift from
        /// an offset position.
        /// </summary>
        public void Shake()
        { if (removing || !Application.isPlaying) return; if (shake != null) { StopCoroutine(shake); ((RectTransform)transform).anchoredPosition = shakeOrigin; } shakeOrigin = ((RectTransform)transform).anchoredPosition; shake = StartCoroutine(ShakeRoutine()); }
        /// <summary>
        /// Lasts 0.32 s of unscaled time: three sine cycles of 4 units decaying linearly to zero;
        /// e.g. at 0.16 s the amplitude is 4 × 0.5 = 2.
        /// </summary>
        private IEnumerator ShakeRoutine() { float end = .32f, elapsed = 0; while (elapsed < end) { elapsed += Time.unscaledDeltaTime; ((RectTransform)transform).anchoredPosition = shakeOrigin + (Vector2.right * Mathf.Sin(elapsed / end * Mathf.PI * 6) * 4 * (1 - elapsed / end)); yield return null; } ((RectTransform)transform).anchoredPosition = shakeOrigin; shake = null; }
        public void PlayRemoval(Action completed)
        {
            // A second call while removing is ignored and keeps the first callback.
            if (removing) return;
            removing = true;
            removalNotified = false;
            removalCompleted = completed;
            SetInteractive(false);
            KillStateAndShake();
            // Outside play mode or on an inactive object no tween can run, so removal completes at
            // once.
            if (!Application.isPlaying || !isActiveAndEnabled) { CompleteRemoval(); return; }
            var group = GetComponent<CanvasGroup>(); if (!group) group = gameObject.AddComponent<CanvasGroup>();
            float progress = 0;
            // Over 0.22 s alpha goes from 1 to 0 and scale from 1 to 0.86; SetUpdate(true) ignores
            // Time.timeScale.
            removalTween = DOTween.To(() => progress, value => { progress = value; group.alpha = 1 - value; transform.localScale = Vector3.one * Mathf.Lerp(1, .86f, value); }, 1, .22f)
                .SetEase(Ease.OutQuad).SetUpdate(true).OnComplete(CompleteRemoval);
        }
        private void CompleteRemoval()
        {
            if (removalNotified) return;
            removalNotified = true;
            removalTween?.Kill(false);
            removalTween = null;
            // The field is cleared before invoking, so a re-entrant call cannot run the callback
            // twice.
            var completed = removalCompleted;
            removalCompleted = null;
            try { completed?.Invoke(); }
            finally
            {
                // The callback may already have destroyed this object, so the object is only
                // hidden and destroyed if it still exists.
                if (this)
                {
                    gameObject.SetActive(false);
                    if (Application.isPlaying) Destroy(gameObject); else DestroyImmediate(gameObject);
                }
            }
        }
        private void KillStateAndShake()
        {
            stateTween?.Kill(false); stateTween = null;
            if (shake != null) { StopCoroutine(shake); shake = null; ((RectTransform)transform).anchoredPosition = shakeOrigin; }
        }
        public void FinishVisuals()
        {
            KillStateAndShake();
            if (removing)
            {
                // If removal was already notified, or OnDisable suppressed it, only destruction is
                // left.
                if (!removalNotified) CompleteRemoval();
                else if (Application.isPlaying) Destroy(gameObject); else DestroyImmediate(gameObject);
            }
            else
            {
                // The hint is dropped but selection kept, and colours snap without a tween.
                hinted = false;
                ApplyVisualState(false);
            }
        }
        private void OnDisable()
        {
            KillStateAndShake();
            // Drops any pending removal callback and marks it notified, so a later FinishVisuals
            // destroys the object without calling back.
            removalTween?.Kill(false); removalTween = null; removalCompleted = null; removalNotified = true;
            // Undoes scale and alpha left mid-animation.
            transform.localScale = Vector3.one; transform.localRotation = Quaternion.identity;
            var group = GetComponent<CanvasGroup>(); if (group) group.alpha = 1;
        }

        public int TileId { get; private set; }
        public Tile Data { get; private set; }
        public string DisplayText => label.text;

        public void Configure(Image background, Image outline, Text text)
        {
            face = background;
            border = outline;
            label = text;
        }

        public void Bind(Tile tile)
        {
            if (tile == null) throw new ArgumentNullException(nameof(tile));
            if (!face || !border || !label) throw new InvalidOperationException("TileView prefab is missing visual references.");
            // Rebinding a reused view cancels in-flight animation and removal and restores full
            // scale and opacity.
            KillStateAndShake();
            removalTween?.Kill(false);
            removalTween = null;
            removalCompleted = null;
            removing = false;
            removalNotified = false;
            transform.localScale = Vector3.one;
            transform.localRotation = Quaternion.identity;
            var group = GetComponent<CanvasGroup>();
            if (group) group.alpha = 1;
            Data = tile;
            TileId = tile.Id;
            label.text = SymbolText(tile.Symbol);
            ApplyArtwork(tile.Symbol);
            // All graphics start non-raycast; SetInteractive turns the border back on.
            border.raycastTarget = label.raycastTarget = face.raycastTarget = false;
            hinted = selected = false;
            ApplyVisualState(false);
        }

        public void SetHighlighted(bool on)
        {
            // An unchanged flag returns early, so a redundant call does not restart the colour
            // tween.
            if (selected == on) return;
            selected = on;
            ApplyVisualState();
        }
        public bool IsHinted => hinted;
        public bool IsRemoving => removing;
        public void SetHinted(bool on)
        {
            if (hinted == on) return;
            hinted = on;
            ApplyVisualState();
        }

        private void ApplyArtwork(TileSymbol symbol)
        {
            Sprite sprite = null;
            switch (symbol)
            {
                case TileSymbol.imp: sprite = impArt; break;
                case TileSymbol.trident: sprite = tridentArt; break;
                case TileSymbol.potion: sprite = potionArt; break;
                case TileSymbol.piggy: sprite = piggyArt; break;
                case TileSymbol.ring: sprite = ringArt; break;
                case TileSymbol.candle: sprite = candleArt; break;
                case TileSymbol.star: sprite = starArt; break;
                case TileSymbol.A: sprite = aArt; break;
                case TileSymbol.Q: sprite = qArt; break;
                case TileSymbol.J: sprite = jArt; break;
                case TileSymbol.T10: sprite = tenArt; break;
                case TileSymbol.N9: sprite = nineArt; break;
            }
            // The artwork child is created on the first symbol that has a sprite, inset one unit
            // inside the face, then reused.
            if (sprite && !artwork)
            {
                var rect = new GameObject("Artwork", typeof(RectTransform)).GetComponent<RectTransform>();
                rect.SetParent(face.transform, false);
                rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.one; rect.offsetMax = -Vector2.one;
                artwork = rect.gameObject.AddComponent<Image>();
                artwork.type = Image.Type.Simple;
                artwork.preserveAspect = true;
                artwork.raycastTarget = false;
                artwork.color = Color.white;
            }
            if (artwork) { artwork.sprite = sprite; artwork.enabled = sprite != null; }
            // The label shows only when no sprite is assigned, so unset sprite fields fall back to
            // text.
            label.enabled = !sprite;
        }

        private void ApplyVisualState(bool animate = true)
        {
            // The previous colour tween is killed first so two tweens never write the same
            // colours.
            stateTween?.Kill(false); stateTween = null;
            if (!face || !border || !label) return;
            // Selected wins over hinted, which wins over the default colours.
            var targetFace = selected ? new Color32(43,40,64,255) : hinted ? new Color32(35,30,55,255) : new Color32(24,24,40,255);
            var targetBorder = selected ? new Color32(225,190,100,255) : hinted ? new Color32(52,224,255,255) : new Color32(55,56,77,255);
            Color targetText = selected || hinted ? Color.white : (Color)new Color32(220,230,247,255);
            // Colours snap when animation is not requested, outside play mode, on an inactive
            // object or while removing.
            if (!animate || !Application.isPlaying || !isActiveAndEnabled || removing)
            {
                face.color = targetFace;
                border.color = targetBorder;
                label.color = targetText;
                return;
            }

            var fromFace = face.color; var fromBorder = border.color; var fromText = label.color;
            var progress = 0f;
            // Blends from the current colours over 0.12 s on unscaled time.
            stateTween = DOTween.To(() => progress, value =>
            {
                progress = value;
                face.color = Color.Lerp(fromFace, targetFace, value);
                border.color = Color.Lerp(fromBorder, targetBorder, value);
                label.color = Color.Lerp(fromText, targetText, value);
            }, 1, .12f).SetEase(Ease.OutQuad).SetUpdate(true);
        }

        /// <summary>
        /// Throws for any symbol not listed; Bind calls this before ApplyArtwork, so such a tile
        /// fails to bind.
        /// </summary>
        public static string SymbolText(TileSymbol symbol)
        {
            switch (symbol)
            {
                case TileSymbol.imp: return "IMP";
                case TileSymbol.trident: return "TRI";
                case TileSymbol.ring: return "RNG";
                case TileSymbol.potion: return "POT";
                case TileSymbol.candle: return "CND";
                case TileSymbol.star: return "STR";
                case TileSymbol.piggy: return "PIG";
                case TileSymbol.A: return "A";
                case TileSymbol.Q: return "Q";
                case TileSymbol.J: return "J";
                case TileSymbol.T10: return "10";
                case TileSymbol.N9: return "9";
                default: throw new ArgumentOutOfRangeException(nameof(symbol));
            }
        }
    }
}
