/*
 * Runs downloads as coroutines on EventProxy, retrying with a delay, and can keep the bytes in
 * platform save data under a cache id. For a cacheable request, each attempt first sends a HEAD
 * request to read Last-Modified, then loads the cached item. It returns the cached bytes unless
 * their stored date is older than the server's. Otherwise it performs a GET, reports the bytes,
 * and saves them together with the response's Last-Modified text. Cache entries are JSON with
 * base64 content.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using Branevia.Util;
using Branevia.HorizonChase.Input;
using UnityEngine.Networking;

/// <summary>
/// Utility extension for creating basic downloads. 
/// </summary>
public static class DownloadHelper
{
    /// <summary>
    /// Record stored in platform save data: the server's Last-Modified text plus the bytes as
    /// base64, written as UTF-8 JSON.
    /// </summary>
    [Serializable]
    private class CacheItem
    {
        public string Timestamp;
        
        [SerializeField]
        private string _content;

        public void SetContent(byte[] bytes)
        {
            _content = Convert.ToBase64String(bytes);
        }

        public byte[] GetContent()
        {
            return Convert.FromBase64String(_content);
        }

        public static byte[] Serialize(CacheItem cacheItem)
        {
            var json = JsonUtility.ToJson(cacheItem);
            return Encoding.UTF8.GetBytes(json);
        }

        /// <summary>
        /// Returns null instead of throwing when the JSON cannot be parsed, which GetFromCache
        /// treats as a cache miss.
        /// </summary>
        public static CacheItem Deserialize(byte[] bytes)
        {
            var json = Encoding.UTF8.GetString(bytes);

            CacheItem cacheItem = null;

            try
            {
                cacheItem = JsonUtility.FromJson<CacheItem>(json);
            }
            catch (Exception)
            {
                Debug.Log("Failed to parse CacheItem");
                return null;
            }

            return cacheItem;
        }
    }

    private const string LastModifiedHeader = "Last-Modified";

    /// <summary>
    /// Returns at once, and the result arrives later through onFinish. retries counts attempts, so
    /// the default of 0 reports failure without any request. An empty inCacheItemId turns caching
    /// off.
    /// </summary>
    public static void Download(
            string url, 
            int retries = 0, 
            int delayBetweenRetries = 0, 
            Action<bool, byte[]> onFinish = null, 
            string inCacheItemId = "")
    {
        EventProxy.StartCoroutine(ActualDownload(url, retries, delayBetweenRetries, onFinish, inCacheItemId));
    }

    /// <summary>
    /// The save result is only logged, and the download has already been reported before this runs.
    /// </summary>
    private static void SaveToCache(string dateCreated, byte[] binaryData, string inCacheItemId)
    {
        var cacheItem = new CacheItem()
        {
            Timestamp = dateCreated
        };

        cacheItem.SetContent(binaryData);

        InputHandler.Instance.Platform.SaveData(
                InputHandler.Instance.Platform.DefaultUser,
                inCacheItemId,
                CacheItem.Serialize(cacheItem),
                (result) =>
                {
                    Log($"Save To Cache <b>{inCacheItemId}</b> Result:  {result}");
                });
    }

    /// <summary>
    /// Reports false when loading fails or the stored bytes do not parse, otherwise true with the
    /// item.
    /// </summary>
    private static void GetFromCache(string cacheItemId, Action<bool, CacheItem> onFinish)
    {
        Log("Load data from platform " + InputHandler.Instance.Platform.GetType());
        InputHandler.Instance.Platform.LoadData(
                InputHandler.Instance.Platform.DefaultUser,
                cacheItemId,
                (result, data) =>
                {
                    Log("Finished loading data from platform");
                    if (result == Branevia.HorizonChase.Input.Platform.ELoadDataResult.Success)
                    {
                        var cachedItem = CacheItem.Deserialize(data);
                        if (cachedItem != null)
                        {
                            onFinish.SafeCall(true, cachedItem);
                            return;
                        }
                    }
                    
                    onFinish.SafeCall(false, null);
                });
    }

    /// <summary>
    /// Reports (true, null) when the cache is empty or older than the server, and (false, item)
    /// when the cached copy is at least as new as the server's Last-Modified.
    /// </summary>
    private static IEnumerator IsCachedItemObsoleteOrNonExistent(string url, string inCacheItemId, Action<bool, CacheItem> result)
    {
        Log("Getting HEAD for: " + inCacheItemId);
        DateTime serverItemDate;

        using (var request = UnityWebRequest.Head(url))
        {
            request.method = "HEAD";
            yield return request.SendWebRequest();
            if (request.downloadHandler != null)
            {
                Debug.Log("There is a download handler, something wrong with the HEAD call");
            }

            var dateCreated = request.GetResponseHeader(LastModifiedHeader);
            // No date (the server is not reached): a cached copy counts as current.
            DateTime.TryParse(dateCreated, out serverItemDate);
            Log("Finished Getting HEAD, Date created: " + serverItemDate);
        }

        var finishedGetCall = false;
        var gotItemFromCache = false;
        CacheItem cachedItem = null;

        Log("Attemp to get from Cache");
        GetFromCache(inCacheItemId, (getFromCacheResult, item) =>
        {
            Log("Result from cache: " + getFromCacheResult);
            if (getFromCacheResult)
            {
                gotItemFromCache = true;
                cachedItem = item;
            }
            finishedGetCall = true;
        });

        Log("Waiting for GetFromCache");
        // The platform load answers through a callback, so the coroutine waits here until that
        // callback has run.
        yield return new WaitUntil(() => finishedGetCall);

        if (!gotItemFromCache)
        {
            result.SafeCall(true, null);
            yield break;
        }

        // Timestamp holds the header text saved by SaveToCache, parsed with the same DateTime
        // parsing used for the server date.
        var cachedItemDate = DateTime.Parse(cachedItem.Timestamp);

        Log($"Cached item date: {cachedItemDate} Server item date: {serverItemDate}");
        // Example: a cached date one day older than the server's sends the caller to download
        // again, while equal dates keep the cached copy.
        if (cachedItemDate < serverItemDate)
        {
            Log($"Cached <b>{inCacheItemId}</b> item is OLD");
            result.SafeCall(true, null);
        }
        else
        {
            result.SafeCall(false, cachedItem);
        }
    }

    private static IEnumerator ActualDownload(string url, int retries = 0, int delayBetweenRetries = 0, 
            Action<bool, byte[]> onFinish = null, string inCacheItemId = "")
    {
        // Each pass is one attempt. With retries 3 there are up to three cache checks and GETs.
        // Each failure waits delayBetweenRetries and decrements the count, and at 0 onFinish gets
        // (false, null).
        while (true)
        {
            // If we run out of retries, bail with failure.
            if (retries == 0)
            {
                onFinish.SafeCall(false, null);
                yield break;
            }

            // Initial setup so we can check latety whether we got the file from the cache
            var gotFromCache = false;
            var isCacheableItem = !string.IsNullOrEmpty(inCacheItemId);

            if (isCacheableItem)
            {
                // If this is a cache item we need to know if it's different from what is currently available on the server
                Log($"Is Cacheable: <b>{inCacheItemId}</b>");

                // Yielding the nested coroutine makes sure its callback has set gotFromCache
                // before the check below. The HEAD request and cache load repeat on every attempt.
                yield return EventProxy.StartCoroutine(IsCachedItemObsoleteOrNonExistent(url, inCacheItemId, (isObsolete, item) =>
                {
                    if (!isObsolete)
                    {
                        onFinish.SafeCall(true, item.GetContent());
                        gotFromCache = true;
                        Log($"Got <b>{inCacheItemId}</b> from Cache");
                    }
                    else
                    {
                        Log($"Got <b>{inCacheItemId}</b> is OLD or not Available in the cache");
                    }
                }));
            }

            if (gotFromCache)
            {
                yield break;
            }


            using (var request = UnityWebRequest.Get(url))
            {
                // If it takes more than 10 sec, fails with timeout
                request.timeout = 10;

                yield return request.SendWebRequest();

                // HTTP and network errors both fall through to the wait and the retry count below.
                if (request.isHttpError || request.isNetworkError)
                {
                    Log("Download Error, will try again for: " + url);
                }
                else
                {
                    Log("Finished Download from: " + url);
                    // Every way out of the loop calls onFinish exactly once; here it runs before
                    // the cache write.
                    onFinish.SafeCall(true, request.downloadHandler.data);


                    if (isCacheableItem)
                    {
                        Log($"Saving <b>{inCacheItemId}</b> to Cache");
                        // Stores the response's Last-Modified text as the timestamp that the next
                        // HEAD check compares against.
                        SaveToCache(request.GetResponseHeader(LastModifiedHeader), request.downloadHandler.data, inCacheItemId);
                    }

                    break;
                }
            }

            // WaitForSeconds counts scaled time, so the pause between attempts stretches when
            // Time.timeScale is lowered.
            yield return new WaitForSeconds(delayBetweenRetries);
            retries--;

            Log("Retries Left: " + retries + " for: " + url);
        }
    }

    private static void Log(string message)
    {
        Debug.Log("[DownloadHelper] " + message);
    }
}
