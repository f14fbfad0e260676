/*
 * Shows a tappable save-status strip for a SavedPlayer and drives its save recovery. Bind builds
 * the strip, wires taps to RequestSaveRecovery and subscribes to status changes and failures, and
 * Update polls recovery every frame. Pausing and quitting flush pending saves, while resuming or
 * regaining focus asks for recovery. OnDestroy unsubscribes and removes the strip.
 */
using System;
using DevilLink2.Persistence;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public sealed class SaveRecoveryController : MonoBehaviour
    {
        SavedPlayer player;
        Button statusButton;
        Text caption;

        public void Bind( SavedPlayer source, RectTransform frame )
        {
            player = source;
            RectTransform status = UIBuilder.Rect( "SaveStatus", frame, 15f, 904f, 400f, 26f );
            Image image = status.gameObject.AddComponent<Image>();
            image.color = new Color( .10f, .035f, .15f, .97f );
            statusButton = status.gameObject.AddComponent<Button>();
            statusButton.targetGraphic = image;
            statusButton.transition = Selectable.Transition.None;
            statusButton.navigation = new Navigation { mode = Navigation.Mode.None };
            caption = UIBuilder.Label( "Status", status, "", 11,
                UIBuilder.LightGold, 4f, 0f, 392f, 26f );
            statusButton.onClick.AddListener( () => player.RequestSaveRecovery() );
            player.SaveStatusChanged += Refresh;
            player.SaveFailed += LogFailure;
            Refresh( player.SaveStatus );
        }

        void Refresh( PlayerSaveStatus status )
        {
            // Destroyed Unity objects test false, so a status change that arrives after the strip
            // is gone is ignored.
            if( !statusButton ) return;
            // The strip is hidden once saved. Taps and raycasts are only accepted for Failed or
            // WaitingRetry, so a strip that cannot act does not block touches beneath it.
            statusButton.gameObject.SetActive( status != PlayerSaveStatus.Saved );
            statusButton.interactable =
                status == PlayerSaveStatus.Failed ||
                status == PlayerSaveStatus.WaitingRetry;
            statusButton.GetComponent<Image>().raycastTarget =
                statusButton.interactable;
            // Any status other than MemoryOnly or Failed shows the retrying caption.
            caption.text = status == PlayerSaveStatus.MemoryOnly ?
                "TEMPORARY PLAY · PROGRESS WILL NOT BE SAVED" :
                status == PlayerSaveStatus.Failed ?
                "NOT SAVED · TAP TO RETRY" : "NOT SAVED · RETRYING";
        }

        void LogFailure( Exception error )
        {
            Debug.LogWarning( "DevilLink2 progress not saved: " + error.Message );
        }

        void Update()
        {
            if( player == null ) return;
            player.PollSaveRecovery();
            // Raised to the top again every frame, so screens added later under the same parent do
            // not cover the strip.
            if( statusButton && statusButton.gameObject.activeSelf )
                statusButton.transform.SetAsLastSibling();
        }

        void OnApplicationPause( bool paused )
        {
            if( player == null ) return;
            if( paused ) player.FlushPendingSave();
            else player.RequestSaveRecovery();
        }

        void OnApplicationFocus( bool focused )
        {
            if( focused ) player?.RequestSaveRecovery();
        }

        void OnApplicationQuit()
        {
            player?.FlushPendingSave();
        }

        void OnDestroy()
        {
            // Unsubscribing keeps the player's events from calling into this destroyed component.
            if( player != null )
            {
                player.SaveStatusChanged -= Refresh;
                player.SaveFailed -= LogFailure;
            }
            if( statusButton )
                UnityEngine.Object.Destroy( statusButton.gameObject );
            player = null;
        }
    }
}
