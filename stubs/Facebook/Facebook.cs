// Stand-in for the Facebook SDK (a sign-in and analytics service) and its native bridge: Init
// completes and calls back; each app event or purchase it receives is written to the log.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static string AppId { get; private set; } = "";
        static string Describe(Dictionary<string, object> parameters) => parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
        /// <summary>
        /// This overload passes an empty app id and drops onHideUnity, unlike the SDK, which reads
        /// the app id from the project's Facebook settings.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null) => Init("", null, onInitComplete: onInitComplete);
        public static void Init(string appId, string clientToken = null, bool cookie = true, bool logging = true, bool status = true, bool xfbml = false, bool frictionlessRequests = true,
            string authResponse = null, string javascriptSDKLocale = "en_US", HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
        {
            AppId = appId ?? ""; IsInitialized = true;
            Debug.Log("[Facebook] initialized" + (AppId.Length > 0 ? " app " + AppId : ""));
            // The callback runs before Init returns in this stub; in the SDK, initialization
            // finishes later and the callback comes then.
            onInitComplete?.Invoke();
        }
        public static void ActivateApp() => Debug.Log("[Facebook] app activated");
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
            => Debug.Log("[Facebook] event " + logEvent + " value=" + (valueToSum?.ToString(CultureInfo.InvariantCulture) ?? "") + " " + Describe(parameters));
        public static void LogPurchase(decimal logPurchase, string currency = null, Dictionary<string, object> parameters = null)
            => Debug.Log("[Facebook] purchase " + logPurchase.ToString(CultureInfo.InvariantCulture) + " " + currency + " " + Describe(parameters));
        public static class Mobile
        {
            public static void SetAdvertiserTrackingEnabled(bool enabled) => Debug.Log("[Facebook] advertiser tracking " + enabled);
            public static void SetAdvertiserIDCollectionEnabled(bool enabled) => Debug.Log("[Facebook] advertiser id collection " + enabled);
        }
    }
}

/// <summary>Stand-in for the native bridge that hands the SDK its credentials at run time.</summary>
public static class FacebookNativeBridge
{
    public static void IOS_FBSetDynamicCredentials(string appId, string clientToken) => Debug.Log("[Facebook] dynamic credentials for app " + appId);
}
