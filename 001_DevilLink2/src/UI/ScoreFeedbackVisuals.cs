/*
 * Keeps two kinds of transient feedback. Scale pulses run on existing labels and are tracked per
 * label with the original scale, so they can be undone. Small rising "+points" texts are created
 * on demand. Pulses run on DOTween with unscaled time, while popups only move when the owner calls
 * Advance with the elapsed seconds. Clear, which Dispose also uses, restores every pulsed scale
 * and destroys every popup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>
    /// Score-label pulses and short-lived match point popups.
    /// </summary>
    public sealed class ScoreFeedbackVisuals : IDisposable
    {
        sealed class Pulse
        {
            public Text Label;
            public Vector3 Scale;
            public Tween Tween;
        }

        sealed class Popup
        {
            public Text Label;
            public Vector2 Start;
            public float Age;
            public float Rise;
        }

        public const int MaxPopups = 4;
        public const float PopupSeconds = .55f;
        readonly Dictionary<Text, Pulse> pulses = new Dictionary<Text, Pulse>();
        readonly List<Popup> popups = new List<Popup>();

        public int PopupCount => popups.Count;
        public int LastPopupPoints { get; private set; }
        public int PulseRequests { get; private set; }

        public void Emphasize( Text label, float amount = .045f )
        {
            if( !label ) return;
            // Resetting first restores the original scale, so a new pulse starts from it instead
            // of compounding on a half-grown label. PulseRequests counts even when no animation
            // runs, in edit mode or on inactive labels.
            ResetPulse( label );
            PulseRequests++;
            if( !Application.isPlaying || !label.isActiveAndEnabled ) return;
            Pulse pulse = new Pulse { Label = label, Scale = label.transform.localScale };
            pulses[label] = pulse;
            float progress = 0f;
            // Progress goes from 0 to 1 over 0.24 s with unscaled time, so it also runs when
            // Time.timeScale is zero. Scale is the base times 1 + sin(progress·π)·amount; with
            // 0.045 it peaks at 1.045 at 0.12 s. The ReferenceEquals checks keep a superseded
            // tween from touching the label.
            pulse.Tween = DOTween.To( () => progress, value => {
                progress = value;
                if( label && pulses.TryGetValue( label, out Pulse active ) &&
                    ReferenceEquals( active, pulse ) )
                    label.transform.localScale = pulse.Scale *
                        ( 1f + Mathf.Sin( value * Mathf.PI ) * amount );
            }, 1f, .24f ).SetEase( Ease.Linear ).SetUpdate( true )
              .SetRecyclable( false ).OnComplete( () => {
                  if( pulses.TryGetValue( label, out Pulse active ) &&
                      ReferenceEquals( active, pulse ) )
                      ResetPulse( label );
              } );
        }

        public void ResetPulse( Text label )
        {
            // ReferenceEquals, rather than Unity's null test, lets the entry for an already
            // destroyed label still be removed and its tween killed.
            if( ReferenceEquals( label, null ) || !pulses.TryGetValue( label, out Pulse pulse ) ) return;
            pulses.Remove( label );
            pulse.Tween?.Kill();
            if( pulse.Label ) pulse.Label.transform.localScale = pulse.Scale;
        }

        public void ShowPoints( Text template, RectTransform parent,
                                Vector3 position, float cellSize,
                                int actualPoints )
        {
            // Nothing is shown without a font, a parent or a positive score. At MaxPopups the
            // oldest popups are destroyed first to make room.
            if( !template || !template.font || !parent || actualPoints <= 0 ) return;
            while( popups.Count >= MaxPopups ) RemovePopup( 0 );
            RectTransform rect = new GameObject( "MatchScorePopup",
                typeof( RectTransform ) ).transform as RectTransform;
            rect.SetParent( parent, false );
            rect.position = position;
            // A 40-unit cell gives a 36 x 20 box, a font size of 12 (the floor of 12.8, clamped to
            // 6..14) and a rise of 6.
            rect.sizeDelta = new Vector2( Mathf.Max( 12f, cellSize - 4f ),
                cellSize * .5f );
            Text text = rect.gameObject.AddComponent<Text>();
            text.font = template.font;
            text.fontSize = Mathf.Clamp( Mathf.FloorToInt( cellSize * .32f ), 6, 14 );
            text.resizeTextForBestFit = true;
            text.resizeTextMinSize = 6;
            text.resizeTextMaxSize = text.fontSize;
            text.fontStyle = FontStyle.Bold;
            text.alignment = TextAnchor.MiddleCenter;
            text.color = new Color32( 239, 214, 157, 255 );
            text.raycastTarget = false;
            text.supportRichText = false;
            text.text = "+" + actualPoints.ToString( CultureInfo.InvariantCulture );
            // Start is read after the world position is set, so Advance offsets from where the
            // popup was placed.
            popups.Add( new Popup {
                Label = text, Start = rect.anchoredPosition,
                Rise = cellSize * .15f
            } );
            LastPopupPoints = actualPoints;
        }

        public void Advance( float seconds )
        {
            // Negative, NaN or infinite steps are ignored. The loop runs backwards so that
            // RemoveAt does not skip the next popup.
            if( seconds < 0f || float.IsNaN( seconds ) || float.IsInfinity( seconds ) )
                return;
            for( int index = popups.Count - 1; index >= 0; index-- )
            {
                Popup popup = popups[index];
                popup.Age += seconds;
                if( !popup.Label || popup.Age >= PopupSeconds )
                {
                    RemovePopup( index );
                    continue;
                }
                // At an Age of 0.275, progress is 0.5, so the popup has risen half its Rise and
                // its alpha is 0.5. At 0.55 it is removed.
                float progress = popup.Age / PopupSeconds;
                popup.Label.rectTransform.anchoredPosition = popup.Start +
                    Vector2.up * ( popup.Rise * progress );
                Color color = popup.Label.color;
                color.a = 1f - progress;
                popup.Label.color = color;
            }
        }

        void RemovePopup( int index )
        {
            Popup popup = popups[index];
            popups.RemoveAt( index );
            if( !popup.Label ) return;
            // The popup is deactivated first so it vanishes at once, since Destroy is deferred.
            // Edit mode needs DestroyImmediate.
            popup.Label.gameObject.SetActive( false );
            if( Application.isPlaying )
                UnityEngine.Object.Destroy( popup.Label.gameObject );
            else UnityEngine.Object.DestroyImmediate( popup.Label.gameObject );
        }

        public void Clear()
        {
            // The keys are copied because ResetPulse removes entries from the dictionary being
            // walked.
            foreach( Text label in new List<Text>( pulses.Keys ) ) ResetPulse( label );
            while( popups.Count > 0 ) RemovePopup( popups.Count - 1 );
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
