using System.Collections.Generic;
using System;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Unity.Advertisement.IosSupport;

public class FBHandler
{
    #region 
    private static readonly Queue<EventData> pendingFBEvents = new Queue<EventData>();
    private struct EventData
    {
        public string eventName;

        public string data;
    }
    #endregion
    #region
    private const string EVENT_REGISTER = "completeregistration";

    private const string EVENT_ADDTOWISHLIST = "addtowishlist";

    private const string EVENT_PURCHASED = "purchased";

    private const string EVENT_ADDTOCART = "addtocart";
    private const string LOCAL_ATT_STATUS = "LOCAL_ATT_STATUS";
    #endregion


    public static void Init(string appID = "", string token = "")
    {
        appID = appID?.Trim();
        token = token?.Trim();
        if (FB.IsInitialized) return;
        try
        {
            int attStatus = PlayerPrefs.GetInt(LOCAL_ATT_STATUS, 0);
            bool att = attStatus == 3;
            OnInit(appID, token, () => {
#if UNITY_IOS
                FB.Mobile.SetAdvertiserTrackingEnabled(att);
                FB.Mobile.SetAdvertiserIDCollectionEnabled(att);
#endif
            });
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"FBHandler Init Error: {e}");
        }
    }
    
    public static async void RequestAtt()
    {
        int att = await GetATT();
        await UniTask.SwitchToMainThread();
        PlayerPrefs.SetInt(LOCAL_ATT_STATUS, att);
    }
    
    static UniTask<int> GetATT()
    {
        var completionSource = new UniTaskCompletionSource<int>();
        try
        {
            ATTrackingStatusBinding.RequestAuthorizationTracking(status =>
            {
                completionSource.TrySetResult(status);
            });
        }
        catch
        {
            completionSource.TrySetResult(0);
        }
        return completionSource.Task;
    }
    
    private static void OnInit(string appID = "", string token = "", System.Action callback = null)
    {
        InitDelegate onInitFinish = delegate {
            if (!FB.IsInitialized)
            {
                pendingFBEvents.Clear();
                Debug.LogError("Facebook SDK initialization failed; pending WebView events were discarded.");
                return;
            }

            callback?.Invoke();
            FB.ActivateApp();
            while (pendingFBEvents.Count > 0)
            {
                EventData eventData = pendingFBEvents.Dequeue();
                OnLogEvent(eventData.eventName, eventData.data);
            }
        };
        if (!string.IsNullOrEmpty(appID) && !string.IsNullOrEmpty(token))
        {
            IOS_FBSetDynamicCredentials(appID, token);
            FB.Init(appID, token, true, true, true, false, true, null, "en_US", null, onInitFinish);
        }
        else
        {
            FB.Init(onInitFinish, null, null);
        }
    }

    private static void IOS_FBSetDynamicCredentials(string appId, string clientToken)
    {
        FacebookNativeBridge.IOS_FBSetDynamicCredentials(appId, clientToken);
    }
    
    public static void LogEvent(string eventName, string data)
    {
        if (string.IsNullOrWhiteSpace(eventName))
        {
            Debug.LogWarning("Ignored FB event with an empty event name.");
            return;
        }

        if (!FB.IsInitialized)
        {
            AppRuntimes.Log("Fb not initialized!!");
            pendingFBEvents.Enqueue(new EventData
            {
                eventName = eventName,
                data = data
            });
            return;
        }

        AppRuntimes.Log("Fb log event: " + eventName);
        OnLogEvent(eventName, data);
    }

    private static void OnLogEvent(string eventName, string data)
    {
        // Empty or non-JSON data is skipped like data that is not an object, so it cannot end
        // the flush of queued events.
        JObject obj;
        try { obj = string.IsNullOrWhiteSpace(data) ? null : JToken.Parse(data) as JObject; }
        catch (Newtonsoft.Json.JsonReaderException) { obj = null; }
        if (obj == null)
        {
            return;
        }

        float value = 0f;
        string currency = string.Empty;
        if (obj.TryGetValue("value", out var valueToken))
        {
            value = valueToken.Value<float>();
        }

        if (obj.TryGetValue("currency", out var currencyToken))
        {
            currency = currencyToken.Value<string>();
        }
        var parameters = new Dictionary<string, object>()
        {
            {
                "fb_currency",
                currency
            }
        };
        eventName = eventName.Trim();
        switch (eventName)
        {
            case EVENT_REGISTER:
                FB.LogAppEvent("fb_mobile_complete_registration", value, parameters);
                return;
            case EVENT_ADDTOWISHLIST:
                FB.LogAppEvent("fb_mobile_add_to_wishlist", value, parameters);
                return;
            case EVENT_PURCHASED:
                FB.LogPurchase((decimal)value, currency, parameters);
                return;
            case EVENT_ADDTOCART:
                FB.LogAppEvent("fb_mobile_add_to_cart", value, parameters);
                return;
        }

        FB.LogAppEvent(eventName, value, parameters);
    }
}
