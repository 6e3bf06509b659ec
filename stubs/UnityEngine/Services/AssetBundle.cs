// Stand-in for UnityEngine's AssetBundle and its requests (engine API): bundles open from any file; they hold only art placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : ResourceRequest { }

    /// <summary>
    /// No bundle built by the engine exists here: a bundle file's bytes are not read for content, and LoadAssetAsync answers a blank
    /// placeholder for art types (textures, clips...) and null for anything else.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly List<Object> _loaded = new List<Object>();

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            if (File.Exists(path)) return new AssetBundleCreateRequest { assetBundle = new AssetBundle { name = Path.GetFileName(path) } };
            Debug.LogError("Unable to open archive file: " + path);
            return new AssetBundleCreateRequest();
        }

        /// <summary>A bundle read from memory is named after a hash of its bytes.</summary>
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) =>
            new AssetBundleCreateRequest { assetBundle = new AssetBundle { name = "bundle-" + string.Concat(SHA1.HashData(binary).Take(8).Select(b => b.ToString("x2"))) } };

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest();
            if (Resources.IsArt(typeof(T)) && !string.IsNullOrEmpty(name))
            {
                request.loaded = Resources.Placeholder(typeof(T));
                request.loaded.name = name;
                _loaded.Add(request.loaded);
            }
            return request;
        }

        /// <summary>Destroys the bundle object and, if asked, every asset loaded from it.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var asset in _loaded) DestroyImmediate(asset);
            _loaded.Clear();
            DestroyImmediate(this);
        }
    }
}
