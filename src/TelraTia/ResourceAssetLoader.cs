namespace TelraTia
{
    /// <summary>
    /// Loads assets by key; its list entries pair a key with an asset path.
    /// </summary>
    public class ResourceAssetLoader
    {
        [System.Serializable]
        public struct sAssetKeyValuePair
        {
            public string key;
            public string AssetPath;
        }
    }
}
