/*
 * Turns a PlayerActivity into JSON with LitJson and posts it from a coroutine started through
 * EventProxy, so callers return without waiting for the network. The post is skipped while the
 * platform reports being offline. The outcome only goes to the analytics log, and nothing is
 * retried or queued.
 */
using System.Collections;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Analytics;
using Branevia.Util;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

public static class AwsAnalytics
{
    public static void SendToServer(PlayerActivity playerActivity)
    {
        var json = JsonMapper.ToJson(playerActivity);
        EventProxy.StartCoroutine(InternalSendToServer(json));
    }

    static IEnumerator InternalSendToServer(string json)
    {
        // When the platform is offline the activity is dropped, not kept for later.
        if (!InputHandler.Instance.Platform.IsOnline)
        {
            yield break;
        }

        // The using block disposes the request only after the response has been checked and
        // logged.
        using (UnityWebRequest w =
            new UnityWebRequest(
                "https://analytics-api.example/Prod/log",
                "POST",
                new DownloadHandlerBuffer(),
                new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json))))
        {
            w.SetRequestHeader("x-api-key", "YOUR_API_KEY");
            w.SetRequestHeader("Content-Type", "application/json");
            w.uploadHandler.contentType = "application/json";

            // Wait until the request is done
            yield return w.SendWebRequest();

            // Network failures and HTTP error statuses are handled alike: the error text is logged
            // and the activity is lost.
            if (w.isNetworkError || w.isHttpError)
            {
                AnalyticsManager.Log(w.error);
            }
            else
            {
                AnalyticsManager.Log("Finished Uploading Analytics");
            }
        }
    }
}
