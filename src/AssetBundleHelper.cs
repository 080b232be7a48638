/*
 * Opens asset bundles from StreamingAssets/Bundles/ios or StreamingAssets/Bundles/android, keeps
 * each opened bundle in a static dictionary, and loads named assets from them either at once or in
 * a coroutine. Both load paths first try the requested type, then a GameObject of the same name
 * and its component of type T. A found asset then goes through OnAssetLoaded, which links AlriLix
 * sprites and atlas data back to their bundle and looks material shaders up again by name.
 * Instance creates its host GameObject on first access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TelraTia.BBDrift.Utilities;

public class AssetBundleHelper : MonoBehaviour {
    public const string BUMBLEBEE_RESOURCES_BUNDLE = "bumblebee_resources";

    protected static AssetBundleHelper m_Instance = null;
    private const string DEBUDGE_TAG = "AssetBundleHelper";
    private const string FAILED_MSG_FORMAT = "Get asset {0} failed!";
    private const string BUNDLE_EXTENSION = ".unity3d" ;
    private const string BUNDLE_PATH = "Bundles";
    private const string IOS_PATH = "ios";
    private const string ANDROID_PATH = "android";
    
    /// <summary>
    /// Static, so the cache is shared by every instance; keys always carry the ".unity3d"
    /// extension, so "ui" and "ui.unity3d" resolve to one entry.
    /// </summary>
    private static Dictionary<string, AssetBundle> m_CachedBundles = new Dictionary<string, AssetBundle>();
    
    public static AssetBundleHelper Instance
    {
        get
        {
            if(m_Instance == null)
            {
                // Created lazily on first access; IsInstanceNull lets callers check for an
                // instance without creating one.
                m_Instance = (new GameObject(DEBUDGE_TAG)).AddComponent<AssetBundleHelper>();
            }

            return m_Instance;
        }
    }

    public static bool IsInstanceNull
    {
        get { return (m_Instance == null); }
    }

    /// <summary>
    /// Returns null without logging when assetName is empty, and logs an error and returns null
    /// when neither lookup finds the asset.
    /// </summary>
    public T GetAssetFromBundle<T> (string bundleRelativePath, string assetName, bool testingForLocalization = false) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(assetName)) return null;
        // Only the bare file name is used as the asset name, e.g. "Atlases/Main.prefab" becomes
        // "Main".
        string path = TrimFilePath(assetName);
        
        T obj = null;
        
        AssetBundle bundle = GetAndCacheBundle(bundleRelativePath);
        
        if(bundle != null)
        {
            obj = bundle.LoadAsset<T>(path);
            
            if (obj == null) {
                // Fallback for components stored in prefabs: T is taken from the GameObject's root
                // only, not from its children.
                GameObject goObj = bundle.LoadAsset<GameObject>(path);
                if (goObj != null)
                {
                    obj = goObj.GetComponent<T>();
                }
            }
        }
        
        if (obj != null)
        {
            // Runs only on success, so sprites and atlases inside the asset know their source
            // bundle before the caller uses it.
            OnAssetLoaded(obj, bundle);
            return obj;
        }

        Debudge.LogErrorFormat(DEBUDGE_TAG, FAILED_MSG_FORMAT, assetName);

        return null;
    }
    
    public static string TrimFilePath (string path)
    {
        return Path.GetFileNameWithoutExtension(path);
    }
        
    private AssetBundle GetAndCacheBundle(string bundleRelativePath)
    {
        if (string.IsNullOrEmpty(bundleRelativePath)) return null;
        if(!bundleRelativePath.EndsWith(BUNDLE_EXTENSION))
        {
            // Appends the extension, e.g. "bumblebee_resources" becomes
            // "bumblebee_resources.unity3d".
            bundleRelativePath = bundleRelativePath.Insert(bundleRelativePath.Length, BUNDLE_EXTENSION);
        }
            
        AssetBundle bundle = null;
        if (m_CachedBundles.ContainsKey(bundleRelativePath))
        {
            bundle = m_CachedBundles[bundleRelativePath];
        }
        else
        {
            string localPath = Path.Combine(Application.streamingAssetsPath, BUNDLE_PATH);
            // Every platform other than IPhonePlayer, the editor included, reads from the android
            // folder.
            localPath = Path.Combine(localPath, Application.platform == RuntimePlatform.IPhonePlayer ? IOS_PATH : ANDROID_PATH);
            bundle = AssetBundle.LoadFromFile(Path.Combine(localPath, bundleRelativePath));
            // A failed load is not cached, so the next request for that bundle tries the file
            // again.
            if (bundle != null)
            {
                m_CachedBundles.Add(bundleRelativePath, bundle);
            }
        }
        
        return bundle;
    }
    
    /// <summary>
    /// Reports through onAssetLoaded with the caller's original assetPath, passing null when
    /// neither lookup found the asset.
    /// </summary>
    public IEnumerator GetAssetFromBundleAsyncCoroutine<T> (Action<string, T> onAssetLoaded, string bundleRelativePath, string assetPath) 
        where T : UnityEngine.Object
    {
        T obj = null;
        string assetName = TrimFilePath(assetPath);
        AssetBundle bundle = GetAndCacheBundle(bundleRelativePath);
        
        AssetBundleRequest request = bundle.LoadAssetAsync<T>(assetName);
        // Yielding the request suspends the coroutine until the asynchronous load has finished.
        yield return request;
        
        if (request.asset == null) {
            request = bundle.LoadAssetAsync<GameObject>(assetName);
            yield return request;
            if (request.asset != null)
            {
                obj = (request.asset as GameObject).GetComponent<T>();
            }
        }
        else
        {
            obj = request.asset as T;
        }
        
        if(obj != null)
        {
            OnAssetLoaded(obj, bundle);
            onAssetLoaded(assetPath, obj);
        }
        else 
        {
            onAssetLoaded(assetPath, null);
        }
    }

    public void SetAlriLixBundle(GameObject parent)
    {
        // Includes inactive children. Only the first sprite's AtlasData receives the bundle; every
        // sprite gets SourceBundle set and is refreshed.
        AlriLix[] sprites = parent.GetComponentsInChildren<AlriLix>(true);

        AssetBundle bundle = GetAndCacheBundle("bumblebee_resources");

        for (int i = 0; i < sprites.Length; i++)
        {
            if (i == 0)
            {
                sprites[i].AtlasData.SourceBundle = bundle;
            }

            sprites[i].SourceBundle = bundle;
            sprites[i].Refresh(true);
        }
    }

    private void TryReapplyShader(Renderer renderer, string defaultShader = "AlriLix/UnlitBlendColor")
    {
        if(renderer != null && renderer.sharedMaterial != null)
        {
            Shader shader = Shader.Find(renderer.sharedMaterial.shader.name);
            renderer.sharedMaterial.shader = shader != null ? shader : Shader.Find(defaultShader);
        }
    }

    private void OnAssetLoaded(UnityEngine.Object obj, AssetBundle bundle)
    {
        if (obj is AlriLixAtlasData)
        {
            (obj as AlriLixAtlasData).SourceBundle = bundle;
        }else if(obj is Material)
        {
            Material mat = obj as Material;
            if(mat.shader != null)
            {
                // Replaces the material's shader with whatever Shader.Find returns for the same
                // name.
                mat.shader = Shader.Find(mat.shader.name);
            }
        }else if(obj is MonoBehaviour || obj is GameObject)
        {
            // A GameObject asset is used directly and a component asset resolves to its
            // GameObject, so the whole hierarchy, inactive children included, is walked.
            GameObject camObj = obj as GameObject;

            if(camObj == null)
            {
                camObj = (obj as MonoBehaviour).gameObject;
            }

            AlriLix[] sprites = camObj.GetComponentsInChildren<AlriLix>(true);

            if(sprites != null && sprites.Length > 0)
            {
                foreach (var s in sprites)
                {
                    s.SourceBundle = bundle;
                    s.Refresh(true);
                }
            }

            AlriLixAtlasData[] atlases = camObj.GetComponentsInChildren<AlriLixAtlasData>(true);
            foreach (var a in atlases)
            {
                a.SourceBundle = bundle;
            }
        }
    }

    private void CreateInstance()
    {
        if(m_Instance == null) 
        {
            m_Instance = this;
            DontDestroyOnLoad(m_Instance.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
