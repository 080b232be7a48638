// Stand-in for UnityEngine.AssetBundle and AssetBundleRequest (Unity engine): no bundles ship here, so a bundle exists only where its file does or assets were registered for its file name.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public sealed class AssetBundle : Object
    {
        // Bundle file name -> asset name -> asset; filled by the stand-in's own entry for tests (see Register).
        private static readonly Dictionary<string, Dictionary<string, Object>> s_Registered = new Dictionary<string, Dictionary<string, Object>>(StringComparer.OrdinalIgnoreCase);

        private string m_FileName;

        private AssetBundle() { }

        /// <summary>Not a Unity API: makes an asset loadable from the bundle of that file name (for a StandIn entry).</summary>
        internal static void Register(string bundleFileName, string assetName, Object asset)
        {
            if (!s_Registered.TryGetValue(bundleFileName, out Dictionary<string, Object> assets))
            {
                assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
                s_Registered[bundleFileName] = assets;
            }
            assets[assetName] = asset;
        }

        internal static void ClearRegistered()
        {
            s_Registered.Clear();
        }

        /// <summary>Null where no file exists at the path and no assets were registered for its file name.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string fileName = Path.GetFileName(path);
            if (!File.Exists(path) && !s_Registered.ContainsKey(fileName)) return null;
            return new AssetBundle { m_FileName = fileName, name = fileName };
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            if (IsNull(this)) return null;
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            if (!s_Registered.TryGetValue(m_FileName, out Dictionary<string, Object> assets)) return null;
            if (!assets.TryGetValue(name, out Object asset) && !assets.TryGetValue(Path.GetFileNameWithoutExtension(name), out asset)) return null;
            return !IsNull(asset) && type.IsInstanceOfType(asset) ? asset : null;
        }

        /// <summary>Done at once.</summary>
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequest { asset = LoadAsset(name, typeof(T)) };

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_IsDestroyed = true;
        }
    }
}
