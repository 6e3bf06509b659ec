/*
 * Downloads avatar images by URL on one shared coroutine, in priority order, and caches both
 * full-size and 96x96 copies. LoadAvatar answers from the matching cache at once. Otherwise it
 * adds the callback to a pending entry for that URL, so several requests for one URL, small or
 * large, share a single download. The routine takes the lowest priority value first, decodes the
 * image, fills the caches and calls every waiting callback, handing null when the request fails.
 * Each cache is bounded and drops its oldest insertion when full.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.Util;
using Priority_Queue;
using UnityEngine;
using UnityEngine.Networking;

#pragma warning disable IDE1006

namespace Branevia.HorizonChase.Replay.Util
{
    public static class AvatarDownloader
    {
        /// <summary>
        /// Pending callbacks for one URL; entries are pooled and cleared after each download.
        /// </summary>
        private class LoadAvatarEntry
        {
            public Action<Texture2D> OnLoad;
            public Action<Texture2D> OnLoadSmall;
        }

        private const int _smallAvatarSize = 96;

        private const int _smallAvatarCacheSize = 1024;
        private const int _bigAvatarCacheSize = 16;
        
        private static readonly Dictionary<string, Texture2D> _smallAvatarCache = new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, Texture2D> _bigAvatarCache = new Dictionary<string, Texture2D>();
        
        /// <summary>
        /// Recency queues for the caches, keyed by an ever-increasing counter, so the smallest
        /// priority is the oldest insertion.
        /// </summary>
        private static readonly SimplePriorityQueue<string, long> _loadedSmallAvatars = new SimplePriorityQueue<string, long>();
        private static readonly SimplePriorityQueue<string, long> _loadedBigAvatars = new SimplePriorityQueue<string, long>();

        private static readonly Dictionary<string, LoadAvatarEntry> _loadQueue = new Dictionary<string, LoadAvatarEntry>();
        private static readonly SimplePriorityQueue<string, int> _loadPriority = new SimplePriorityQueue<string, int>();
        private static readonly Stack<LoadAvatarEntry> _entryPool = new Stack<LoadAvatarEntry>();

        private static long _nextLruPriority = 0;
        
        private static bool _isInitialized;

        public static void LoadAvatar(string url, int priority, Action<Texture2D> onLoad, bool isSmall)
        {
            // The first call starts the single loading coroutine; later calls only queue work.
            if (!_isInitialized)
            {
                _isInitialized = true;
                EventProxy.StartCoroutine(LoadAvatarRoutine);
            }

            Dictionary<string, Texture2D> dictionary = isSmall ? _smallAvatarCache : _bigAvatarCache;
            if (dictionary.TryGetValue(url, out Texture2D cachedTexture))
            {
                onLoad.SafeCall(cachedTexture);
                return;
            }

            // A repeated request for a pending URL can only make it more urgent: the lower of the
            // two priority values is kept.
            if (_loadQueue.TryGetValue(url, out LoadAvatarEntry newEntry))
            {
                int curPriority = _loadPriority.GetPriority(url);
                if (priority < curPriority)
                {
                    _loadPriority.UpdatePriority(url, priority);
                }
            }
            else
            {
                // The entry is keyed by URL alone, so a small and a big request for the same image
                // join one download.
                newEntry = (_entryPool.Count > 0) ? _entryPool.Pop() : new LoadAvatarEntry();
                _loadQueue[url] = newEntry;
                _loadPriority.Enqueue(url, priority);
            }

            if (isSmall)
            {
                newEntry.OnLoadSmall += onLoad;
            }
            else
            {
                newEntry.OnLoad += onLoad;
            }
        }

        private static IEnumerator LoadAvatarRoutine()
        {
            while (true)
            {
                yield return new WaitUntil(() => _loadPriority.Count > 0);
                string url = _loadPriority.Dequeue();
                LoadAvatarEntry entry = _loadQueue[url];
                // Removed before downloading, so requests made in the meantime create a new entry
                // and another download rather than joining this one.
                _loadQueue.Remove(url);
                
                using (UnityWebRequest request = UnityWebRequest.Get(url))
                {
                    yield return request.SendWebRequest();

                    // Network errors and HTTP error responses lead to null callbacks.
                    if (request.isNetworkError || request.isHttpError)
                    {
                        Debug.LogErrorFormat("[AvatarDownloader::LoadAvatarRoutine] Error: {0}", request.error);
                        entry.OnLoad.SafeCall(null);
                        entry.OnLoadSmall.SafeCall(null);
                    }
                    else
                    {
                        Texture2D texture = new Texture2D(1, 1);
                        // The texture is marked non-readable only when no small copy is wanted,
                        // because when only a small copy is wanted this same texture is rescaled
                        // below.
                        texture.LoadImage(request.downloadHandler.data, entry.OnLoadSmall == null);
                        texture.wrapMode = TextureWrapMode.Clamp;

                        if (entry.OnLoad != null)
                        {
                            AddToCache(url, texture, _bigAvatarCache, _loadedBigAvatars, _bigAvatarCacheSize);
                            entry.OnLoad(texture);
                        }

                        if (entry.OnLoadSmall != null)
                        {
                            Texture2D smallTexture = texture;
                            // When the full-size texture was also delivered, the small copy is
                            // decoded again from the downloaded bytes, so scaling does not change
                            // the texture already handed out.
                            if (entry.OnLoad != null)
                            {
                                //In order to avoid a spike, we wait until next frame to scale a texture down
                                yield return null;
                                smallTexture = new Texture2D(1, 1);
                                smallTexture.LoadImage(request.downloadHandler.data);
                            }

                            bool finishedScale = false;
                            TextureScale.Bilinear(smallTexture, _smallAvatarSize, _smallAvatarSize, (t) =>
                            {
                                finishedScale = true;
                            });
                            smallTexture.wrapMode = TextureWrapMode.Clamp;
                            // Scaling reports completion through its callback, and the routine
                            // waits for that before caching and delivering.
                            yield return new WaitUntil(() => finishedScale);
                            
                            AddToCache(url, smallTexture, _smallAvatarCache, _loadedSmallAvatars, _smallAvatarCacheSize);
                            entry.OnLoadSmall(smallTexture);
                        }
                    }
                }

                // Callbacks are cleared before the entry is pooled, so a reused entry does not
                // call old listeners.
                entry.OnLoad = null;
                entry.OnLoadSmall = null;
                _entryPool.Push(entry);
            }
        }
        
        /// <summary>
        /// Only insertions refresh recency; cache hits in LoadAvatar do not, so eviction follows
        /// insertion order. Example: with the big cache at 16, adding a 17th URL evicts the first
        /// one added.
        /// </summary>
        private static void AddToCache(string url, Texture2D texture, Dictionary<string, Texture2D> dictionary, SimplePriorityQueue<string, long> lruQueue, int maxCount)
        {
            dictionary[url] = texture;
            long lruPriority = _nextLruPriority++;
            if (lruQueue.Contains(url))
            {
                lruQueue.UpdatePriority(url, lruPriority);
            }
            else
            {
                lruQueue.Enqueue(url, lruPriority);
            }

            while (dictionary.Count > maxCount)
            {
                dictionary.Remove(lruQueue.Dequeue());
            }
        }
    }
}
