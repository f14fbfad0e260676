/*
 * Sends the body as JSON in a POST through UnityWebRequest and turns the response text into T with
 * Json.NET. A non-success result or a caught exception is logged and yields default(T), which is
 * null for reference types. The optional callback gets the request's error text on a non-success
 * result, or "request error!" when a UnityWebRequestException is caught.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System;
using System.Text;

public static class Https
{
    public static async UniTask<T> POST<T>(string url, string body, Action<string> onRequestError = null)
    {
        // The empty form only yields a POST request; the real body comes from the raw upload
        // handler set below.
        using var request = UnityWebRequest.PostWwwForm(url, string.Empty);
        try
        {
            request.disposeUploadHandlerOnDispose = true;
            request.downloadHandler = new DownloadHandlerBuffer();
            AppRuntimes.Log("request url:"+url +"  body:" + body +"  ");
            request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(body));
            request.SetRequestHeader("Content-Type", "application/json");
            var webRequest = await request.SendWebRequest();
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.LogError($"POST request failed. url:" + url +" error:"+ webRequest.error + " " +$"responseCode:{webRequest.responseCode}");
                onRequestError?.Invoke(webRequest.error);
                return default;
            }
            var data = JsonConvert.DeserializeObject<T>(webRequest.downloadHandler.text);
            AppRuntimes.Log("request url:"+url +"  response:" + webRequest.downloadHandler.text);
            return data;
        }
        catch (Exception e)
        {
            //所有资源时释放代码应在finally释放，这正好利用了using语句  
            if (e.GetType() == typeof(UnityWebRequestException))
            {
                onRequestError?.Invoke("request error!");
            }
            UnityEngine.Debug.LogError(e);
            return default;
        }
    }
}
