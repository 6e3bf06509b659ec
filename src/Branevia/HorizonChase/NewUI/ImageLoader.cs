/*
 * Loads textures by path from loose JPEG files, asset bundles or Resources, and keeps one
 * ImageLoadData per path. Callers can yield on that ImageLoadData in a coroutine until IsLoaded is
 * set. For JPEGs, a single background thread reads the file bytes and a main-thread coroutine
 * turns them into textures at one per frame, since Unity objects may only be created on the main
 * thread. Bundle and Resources requests each go through their own main-thread coroutine. Every
 * source has its own deque, where priority requests go to the front and preloads to the back. The
 * thread and coroutines start on first use and then loop without end.
 */
using Branevia.DataStructures;
using Branevia.HorizonChase.Loading;
using Branevia.Util;
using System;
using System.Collections;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI
{
    public static class ImageLoader
    {
        public class ImageLoadData : CustomYieldInstruction
        {
            public string ImageName;
            public string ImagePath;
            public Texture2D Texture;
            public bool HasPriority;
            public ELoadingMode LoadingMode;
            /// <summary>
            /// Raw file contents written by the worker thread; null when the read failed.
            /// </summary>
            public byte[] FileBytes;
            public bool IsLoading;
            /// <summary>
            /// Set by the worker after the read attempt, whether it succeeded or not, so the same
            /// request is never read from disk twice.
            /// </summary>
            public bool FileLoaded;
            public bool IsLoaded;

            private bool _keepWaiting;
            /// <summary>
            /// The waiter resumes once IsLoaded is set, even when no texture was found or read.
            /// Texture may then be null.
            /// </summary>
            public override bool keepWaiting => !IsLoaded;
        }

        public enum ELoadingMode
        {
            Jpeg,
            AssetBundle,
            Resources
        }

        /// <summary>
        /// Holds the ImageLoadData for each path passed to LoadImage. Repeat requests for that path
        /// get back the entry found here.
        /// </summary>
        private static readonly AutoDictionary<string, ImageLoadData> _textureCache = new AutoDictionary<string, ImageLoadData>();
        /// <summary>
        /// Each of these stays null until the first request of its kind, and that null check keeps
        /// a second thread or coroutine from being started.
        /// </summary>
        private static Thread _workerThread = null;
        private static Coroutine _integrationRoutine = null;
        private static Coroutine _bundleLoadRoutine = null;
        private static Coroutine _resourcesLoadRoutine = null;

        /// <summary>
        /// Shared between the main thread, which adds requests, and the worker thread, which
        /// removes them, so every access takes a lock on it.
        /// </summary>
        private static readonly Deque<ImageLoadData> _fileLoadQueue = new Deque<ImageLoadData>();
        /// <summary>
        /// The worker thread adds to this queue and the integration step on the main thread removes
        /// from it, both under a lock.
        /// </summary>
        private static readonly Deque<ImageLoadData> _integrationQueue = new Deque<ImageLoadData>();
        private static readonly Deque<ImageLoadData> _bundleLoadingQueue = new Deque<ImageLoadData>();
        private static readonly Deque<ImageLoadData> _resourcesLoadingQueue = new Deque<ImageLoadData>();

        /// <summary>
        /// Number of JPEG textures IntegrationRoutine creates per frame.
        /// </summary>
        private const int _texturesToLoadEachFrame = 1;

        private static string _baseImagePath;
        /// <summary>
        /// JPEG requests queued but not yet turned into textures: it rises in LoadImageFromJpeg and
        /// falls in IntegrateImages. For example, three queued preloads with one already integrated
        /// leave 2, so BlockLoadAll waits for two more.
        /// </summary>
        private static int _imagesToIntegrate = 0;

        public static ImageLoadData GetImageData(string imageName) => _textureCache.Get(imageName);

        /// <summary>
        /// After a reset to zero, BlockLoadAll does nothing until further JPEG loads are queued.
        /// </summary>
        public static void ResetBlockState() => _imagesToIntegrate = 0;
        public static void BlockLoadAll() => IntegrateImages(_imagesToIntegrate, true);
        
        /// <summary>
        /// A preload has no priority, so it goes to the back of its queue behind every priority
        /// request.
        /// </summary>
        public static void PreloadImage(string imageName, ELoadingMode loadingMode) => LoadImage(imageName, false, loadingMode);
        /// <summary>
        /// A priority request goes to the front of its queue, ahead of pending preloads.
        /// </summary>
        public static ImageLoadData LoadImage(string imagePath, ELoadingMode loadingMode) => LoadImage(imagePath, true, loadingMode);

        public static ImageLoadData LoadTrackIcon(string trackId)
        {
            // The bundle name serves as the image path. BundleLoadRoutine turns it into a file
            // path and loads the asset named after its file-name part.
            var bundleName = AssetBundleLoader.GetTrackIconBundleName(trackId);
            return LoadImage(bundleName, ELoadingMode.AssetBundle);
        }

        public static ImageLoadData LoadCarIcon(string carId) => LoadImage($"Cars/{carId}", ELoadingMode.Resources);

        private static void LoadImageFromJpeg(ImageLoadData imageData)
        {
            if (_workerThread == null)
            {
                _workerThread = new Thread(WorkerThread);
                // Being a background thread, it does not keep the process alive at exit. Its lower
                // priority gives the main thread precedence over file reads.
                _workerThread.IsBackground = true;
                _workerThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                _workerThread.Start();
            }

            if (_integrationRoutine == null)
            {
                _integrationRoutine = EventProxy.StartCoroutine(IntegrationRoutine());
            }

            // Counted before it is queued, so BlockLoadAll also waits for this request.
            _imagesToIntegrate++;
            AddToQueue(imageData, _fileLoadQueue);
        }

        private static void LoadImageFromBundle(ImageLoadData imageData)
        {
            if (_bundleLoadRoutine == null)
            {
                _bundleLoadRoutine = EventProxy.StartCoroutine(BundleLoadRoutine());
            }

            AddToQueue(imageData, _bundleLoadingQueue);
        }

        private static void LoadImageFromResources(ImageLoadData imageData)
        {
            if (_resourcesLoadRoutine == null)
            {
                _resourcesLoadRoutine = EventProxy.StartCoroutine(ResourceLoadRoutine());
            }

            AddToQueue(imageData, _resourcesLoadingQueue);
        }

        private static ImageLoadData LoadImage(string imagePath, bool priority, ELoadingMode loadingMode)
        {
            ImageLoadData imageData = GetImageData(imagePath);
            // Loaded and in-flight entries are returned as they are, so a path is never queued
            // twice. A later priority call also does not move an already queued preload to the
            // front.
            if (imageData.IsLoaded)
            {
                // already loaded
                return imageData;
            }
            else if (imageData.IsLoading)
            {
                // already loading
                return imageData;
            }

            // The base path is read here on the main thread because the worker thread uses it but
            // may not call Unity APIs.
            if (string.IsNullOrEmpty(_baseImagePath))
            {
                _baseImagePath = Application.streamingAssetsPath;
            }

            imageData.ImagePath = imagePath;
            // For example, "Icons/track_01" gives ImageName "track_01", the asset name looked up
            // inside an asset bundle.
            imageData.ImageName = Path.GetFileNameWithoutExtension(imagePath);
            imageData.HasPriority = priority;
            imageData.LoadingMode = loadingMode;
            imageData.IsLoading = true;

            // As it's impossible to call Unity3D classes outside the main thread
            // we can't use this worker thread to write back to a dictionary content
            // and we instead, we need to move the dictionary loaded images contents
            // to an integration routine in the main thread, such that we minimize
            // the data copying and avoid dictionary concurrent access.
            switch (loadingMode)
            {
                case ELoadingMode.Jpeg:
                    LoadImageFromJpeg(imageData);
                    break;

                case ELoadingMode.AssetBundle:
                    LoadImageFromBundle(imageData);
                    break;

                case ELoadingMode.Resources:
                    LoadImageFromResources(imageData);
                    break;
            }

            return imageData;
        }

        private static void WorkerThread()
        {
            while (true)
            {
                int count;
                lock (_fileLoadQueue)
                {
                    count = _fileLoadQueue.Count;
                }

                // When the queue is empty, the thread polls every 10 ms instead of blocking.
                if (count <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }

                ImageLoadData imageData;
                // The count and the removal use separate locks. This is sound because this thread
                // is the only one that removes from _fileLoadQueue, so a positive count cannot
                // drop to zero in between.
                lock (_fileLoadQueue)
                {
                    imageData = _fileLoadQueue.RemoveFromFront();
                }

                if (!imageData.FileLoaded)
                {
                    // The ".jpg" extension is appended to the path relative to streaming assets,
                    // for example <streamingAssets>/Icons/track_01.jpg.
                    var finalPath = Path.Combine(_baseImagePath, imageData.ImagePath + ".jpg");
                    try
                    {
                        imageData.FileBytes = File.ReadAllBytes(finalPath);
                    }
                    catch (Exception)
                    {
                        imageData.FileBytes = null;
                    }
                    imageData.FileLoaded = true;
                }

                // Goes through AddToQueue again, so priority requests also jump ahead in the
                // integration queue.
                AddToQueue(imageData, _integrationQueue);
            }
        }

        private static IEnumerator IntegrationRoutine()
        {
            while (true)
            {
                IntegrateImages(_texturesToLoadEachFrame);
                yield return null;
            }
        }

        private static void IntegrateImages(int count, bool blockWait = false)
        {
            for (int i = 0; i < count; i++)
            {
                ImageLoadData imageData = null;
                // With blockWait set, this spins until the worker delivers an entry. Otherwise it
                // gives up at once when the queue is empty.
                do
                {
                    lock (_integrationQueue)
                    {
                        if (_integrationQueue.Count > 0)
                        {
                            imageData = _integrationQueue.RemoveFromFront();
                        }
                    }
                } while (imageData == null && blockWait);

                // Nothing is ready yet, so the rest of this call's budget is dropped.
                if (imageData == null)
                    break;

                if (imageData.IsLoaded)
                    continue;

                if (imageData.FileBytes != null)
                {
                    // The 1×1 RGB24 texture is only a starting point: LoadImage replaces its size
                    // and contents with the decoded JPEG. Apply(false, true) then uploads it
                    // without mipmaps and drops the CPU-side copy.
                    var imageTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);

                    imageTexture.LoadImage(imageData.FileBytes, false);
                    imageTexture.Apply(false, true);

                    imageData.Texture = imageTexture;
                }
                // Both flags are set even when FileBytes is null, so waiters always resume.
                imageData.IsLoading = false;
                imageData.IsLoaded = true;

                _imagesToIntegrate--;
            }
        }

        private static IEnumerator BundleLoadRoutine()
        {
            while (true)
            {
                // Waits one frame at a time until a request arrives.
                while (_bundleLoadingQueue.Count == 0)
                {
                    yield return null;
                }

                var imageData = _bundleLoadingQueue.RemoveFromFront();
                var filePath = AssetBundleLoader.GetFinalBundlePath(imageData.ImagePath);

                var loadRequest = AssetBundle.LoadFromFileAsync(filePath);
                yield return loadRequest;

                if (loadRequest.assetBundle != null)
                {
                    var loadAssetRequest = loadRequest.assetBundle.LoadAssetAsync<Texture2D>(imageData.ImageName);
                    yield return loadAssetRequest;
                    imageData.Texture = loadAssetRequest.asset as Texture2D;
                    // Unload(false) releases the bundle but keeps the texture just loaded from it
                    // alive.
                    loadRequest.assetBundle.Unload(false);
                }

                // Reached even when the bundle failed to open, in which case Texture stays null.
                imageData.IsLoading = false;
                imageData.IsLoaded = true;
            }
        }

        private static IEnumerator ResourceLoadRoutine()
        {
            while (true)
            {
                while (_resourcesLoadingQueue.Count == 0)
                {
                    yield return null;
                }

                var imageData = _resourcesLoadingQueue.RemoveFromFront();
                var loadRequest = Resources.LoadAsync<Texture2D>(imageData.ImagePath);
                yield return loadRequest;

                // A missing Resources asset leaves Texture null, but the request is still marked
                // as loaded below.
                if (loadRequest.asset != null)
                {
                    imageData.Texture = loadRequest.asset as Texture2D;
                }

                imageData.IsLoading = false;
                imageData.IsLoaded = true;
            }
        }

        private static void AddToQueue(ImageLoadData imageData, Deque<ImageLoadData> queue)
        {
            lock (queue)
            {
                if (imageData.HasPriority)
                {
                    queue.AddToFront(imageData);
                }
                else
                {
                    queue.AddToBack(imageData);
                }
            }
        }

        public static void ClearCache()
        {
            // Destroys the textures from every source, not only JPEGs. Emptying the cache
            // afterwards makes later requests load again from scratch.
            foreach (var tex in _textureCache.Values)
            {
                UnityEngine.Object.Destroy(tex.Texture);
            }
            _textureCache.Clear();
            // Unloading unused assets and running a collection frees the memory of the textures
            // just released.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }
}
