/*
 * Loads track asset bundles from the metadata folder under StreamingAssets. LoadBundleForTrack
 * turns a track id into a cup and city path through GameItemContainer, then starts
 * LoadBundleRoutine and returns it so callers can yield on it. The routine loads the common bundle
 * once and keeps a single city bundle loaded, unloading the previous one first. Files are read on
 * thread-pool threads into static buffers and loaded with LoadFromMemoryAsync. Because the buffers
 * and the loaded-bundle field are shared, loads are meant to run one at a time.
 */
using System.IO;
using System.Threading;
using Branevia.Util;
using com.branevia.retroracers.model.item;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;

namespace Branevia.HorizonChase.Loading
{
    public static class AssetBundleLoader
    {
        /// <summary>
        /// Set only after the common bundle's load request finishes. A failed file read leaves it
        /// false, so the next call tries again.
        /// </summary>
        private static bool _isCommonBundleLoaded = false;
        private static byte[] _fileContentsCommon;
        private static byte[] _fileContentsCity;

        public static YieldInstruction LoadBundleForTrack(string trackId)
        {
            string bundlePath = GetFinalBundlePath(GetTrackBundleBundleName(trackId));
            return EventProxy.StartCoroutine(LoadBundleRoutine(bundlePath));
        }

        private static void Log(string format, params object[] args)
        {
        }

        /// <summary>
        /// Only the city bundle is tracked. Its name is compared to skip a reload, and the bundle
        /// is unloaded before another is read.
        /// </summary>
        static AssetBundle _currentLoadedCityBundle = null;

        private static System.Collections.IEnumerator LoadBundleRoutine(string bundlePath)
        {
            if (!_isCommonBundleLoaded)
            {
                var commonBundlePath = GetFinalBundlePath("common_assets.dat");

                _fileContentsCommon = null;
                bool commonReadFailed = false;
                // The file is read on a worker thread so the main thread does not block. If the
                // read throws, the contents stay null and the routine stops after the WaitUntil below.
                ThreadPool.QueueUserWorkItem((obj) =>
                {
                    try
                    {
                        _fileContentsCommon = File.ReadAllBytes(commonBundlePath);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e);
                        commonReadFailed = true;
                    }
                });

                yield return new WaitUntil(() => _fileContentsCommon != null || commonReadFailed);
                if (_fileContentsCommon == null)
                    yield break;

                var bundleReq = AssetBundle.LoadFromMemoryAsync(_fileContentsCommon);
                yield return bundleReq;

                _isCommonBundleLoaded = true;
            }

            yield return null;

            if (_currentLoadedCityBundle != null)
            {
                Log("Current loaded bundle:{0} toLoad:{1}", _currentLoadedCityBundle.name, bundlePath);

                // A requested path that ends in the loaded bundle's name counts as the same
                // bundle, and the routine ends without reading anything.
                if (bundlePath.EndsWith(_currentLoadedCityBundle.name))
                {
                    Log("- City bundle already loaded!");
                    yield break;
                }

                Log("Unloading old bundle...");
                // Unload(true) also destroys objects already loaded from the old bundle, so
                // nothing from the previous city may still be in use.
                _currentLoadedCityBundle.Unload(true);
            }

            yield return null;

            Log("Reading file contents: {0}", bundlePath);

            _fileContentsCity = null;
            bool cityReadFailed = false;
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                try
                {
                    _fileContentsCity = File.ReadAllBytes(bundlePath);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                    cityReadFailed = true;
                }
            });

            // The failure flag ends the wait if the read throws. By this point the old bundle has
            // already been unloaded.
            yield return new WaitUntil(() => _fileContentsCity != null || cityReadFailed);
            if (_fileContentsCity == null)
                yield break;

            Log("Loading bundle...");

            var cityBundleReq = AssetBundle.LoadFromMemoryAsync(_fileContentsCity);
            yield return cityBundleReq;

            Log("Bundle loaded.");

            yield return null;

            // Recorded only after the async load completes, so the next call compares against this
            // bundle.
            _currentLoadedCityBundle = cityBundleReq.assetBundle;
        }

        public static string GetBaseBundlesPath()
        {
            return string.Format("{0}/{1}", Application.streamingAssetsPath, "metadata");
        }

        public static string GetFinalBundlePath(string bundleName)
        {
            return Path.Combine(GetBaseBundlesPath(), bundleName);
        }

        private static void GetTrackInfo(string trackId, out string cupId, out string cityId)
        {
            // Both outputs stay null when the track is unknown, and cupId stays null when the city
            // is unknown.
            cupId = cityId = null;

            var track = GameItemContainer.Instance.GetGameItem<Race>(trackId);
            if (track == null)
                return;

            cityId = track.CityId;

            var city = GameItemContainer.Instance.GetGameItem<City>(track.CityId);
            if (city == null)
                return;

            cupId = city.CupId;
        }

        public static string GetTrackIconBundleName(string trackId)
        {
            string cupId, cityId;
            GetTrackInfo(trackId, out cupId, out cityId);

            // string.Format writes null as empty, so an unknown track gives icons//<trackId>.dat.
            return string.Format("icons/{0}/{1}.dat", cupId, trackId);
        }

        public static string GetTrackBundleBundleName(string trackId)
        {
            string cupId, cityId;
            GetTrackInfo(trackId, out cupId, out cityId);

            // A track in city c1 of cup cup1 gives tracks/resources/cup1/c1.dat, and an unknown
            // track gives tracks/resources//.dat.
            return string.Format("tracks/resources/{0}/{1}.dat", cupId, cityId);
        }
        public static string GetSeasonBundleName(Branevia.HorizonChase.LiveTrials.LiveTrialsSeason season, bool includeUnityPath = true)
        {
            // The version folder is argument 1 and the zero-padded id is argument 0. An integer
            // SeasonId of 7 gives seasons/<unityVersion>/season_data_007.dat, or
            // seasons/season_data_007.dat when the version is left out.
            return includeUnityPath ? string.Format("seasons/{1}/season_data_{0:000}.dat", season.SeasonId, UnityEngine.Application.unityVersion) : string.Format("seasons/season_data_{0:000}.dat", season.SeasonId);

        }
    }
}
