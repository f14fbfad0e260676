/*
 * Reads native app settings through NativeApi.AppInfo: a logging flag, where any nonzero int means
 * true, and a string that arrives as an unmanaged pointer.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public static class NativeAppInfo
{
    public static bool GetEnableUnityLog()
    {
        return AppRuntimes_GetEnableUnityLog() != 0;
    }

    public static string GetTestUrl()
    {
        IntPtr ptr = AppRuntimes_GetTestUserID();
        if (ptr == IntPtr.Zero) return string.Empty;

        try
        {
            return Marshal.PtrToStringAnsi(ptr) ?? string.Empty;
        }
        finally
        {
            // The pointer is freed after the copy, even if the copy throws; a null pointer returns
            // earlier and is never freed.
            AppRuntimes_FreeString(ptr);
        }
    }

    private static IntPtr AppRuntimes_GetTestUserID() => NativeApi.AppInfo.AppRuntimes_GetTestUserID();

    private static int AppRuntimes_GetEnableUnityLog() => NativeApi.AppInfo.AppRuntimes_GetEnableUnityLog();

    private static void AppRuntimes_FreeString(IntPtr value) => NativeApi.AppInfo.AppRuntimes_FreeString(value);
}
