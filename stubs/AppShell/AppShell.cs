// Stand-in for the app shell that hosts the game (AppRuntimes, AppRuntimesEvents, NativeApi.AppInfo,
// HotPatch) and for the iOS tracking prompt (a device): Log writes to the log; OnPlatformOpen is
// raised by the host; AppInfo answers from the environment variables DEVILLINK2_ENABLE_UNITY_LOG
// and DEVILLINK2_TEST_URL; the prompt answers AUTHORIZED from another thread, as a device does.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnityEngine;

public static class AppRuntimes
{
    public static void Log(string message) => Debug.Log("[AppRuntimes] " + message);
}

public static class AppRuntimesEvents
{
    public static event Action OnPlatformOpen;
    /// <summary>The host's call when the app shell opens its platform page.</summary>
    public static void RaisePlatformOpen() => OnPlatformOpen?.Invoke();
}

namespace NativeApi
{
    public static class AppInfo
    {
        static readonly HashSet<IntPtr> handedOut = new HashSet<IntPtr>();
        /// <summary>Strings handed out and not yet freed.</summary>
        public static int Outstanding { get { lock (handedOut) return handedOut.Count; } }
        public static int AppRuntimes_GetEnableUnityLog() => Environment.GetEnvironmentVariable("DEVILLINK2_ENABLE_UNITY_LOG") == "1" ? 1 : 0;
        public static IntPtr AppRuntimes_GetTestUserID()
        {
            string value = Environment.GetEnvironmentVariable("DEVILLINK2_TEST_URL");
            if (value == null) return IntPtr.Zero;
            IntPtr p = Marshal.StringToHGlobalAnsi(value); lock (handedOut) handedOut.Add(p); return p;
        }
        public static void AppRuntimes_FreeString(IntPtr value)
        {
            lock (handedOut) if (!handedOut.Remove(value)) throw new InvalidOperationException("Freed a string the app did not hand out.");
            Marshal.FreeHGlobal(value);
        }
    }
}

namespace HotPatch
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HotPatchInitializer : Attribute { public int Order { get; } public HotPatchInitializer(int order) { Order = order; } }
}

namespace Unity.Advertisement.IosSupport
{
    public static class ATTrackingStatusBinding
    {
        public enum AuthorizationTrackingStatus { NOT_DETERMINED = 0, RESTRICTED = 1, DENIED = 2, AUTHORIZED = 3 }
        public static void RequestAuthorizationTracking(Action<int> callback) => Task.Run(() => callback((int)AuthorizationTrackingStatus.AUTHORIZED));
    }
}
