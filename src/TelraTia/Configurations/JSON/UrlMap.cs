/*
 * Maps keys to URLs loaded from a table and resolves Url through a key that each subclass supplies
 * in GetKey. Url is recomputed on every access, so a key that changes at runtime, such as a
 * language, is picked up without reloading.
 */
namespace TelraTia.Configurations.JSON
{
    using System.Collections;
    using System.Collections.Generic;

    public abstract class UrlMap
    {
        protected const string DEFAULT_KEY = "DEFAULT";
        protected const string DEFAULT_URL = "";

        protected IDictionary<string, string> m_UrlMap = new Dictionary<string, string>();

        public UrlMap()
        {
            Load(null);
        }

        public UrlMap(Hashtable hashtable)
        {
            Load(hashtable);
        }

        public string Url
        {
            get { return GetUrl(); }
        }

        /// <summary>
        /// Returns null for a key that is not present. A null key throws, as Dictionary.ContainsKey
        /// does.
        /// </summary>
        public string GetValue(string key)
        {
            string value = null;

            if (m_UrlMap.ContainsKey(key))
            {
                value = m_UrlMap[key];
            }

            return value;
        }

        protected abstract string GetKey();
        
        /// <summary>
        /// Replaces all current entries and skips pairs whose key or value is not a non-empty
        /// string. Hashtable keys are unique, so Add never meets a duplicate.
        /// </summary>
        public void Load(Hashtable hashtable)
        {
            m_UrlMap.Clear();

            if (hashtable != null)
            {
                foreach (DictionaryEntry entry in hashtable)
                {
                    string platform = entry.Key as string;
                    string url = entry.Value as string;

                    if (!string.IsNullOrEmpty(platform) && !string.IsNullOrEmpty(url))
                    {
                        m_UrlMap.Add(platform, url);
                    }
                }
            }
        }

        /// <summary>
        /// Lookup goes to the subclass key first, then DEFAULT, then an empty string. Example: with
        /// {DEFAULT:a, IOS:b}, key IOS gives b, key TVOS gives a, and an empty map gives "".
        /// </summary>
        private string GetUrl()
        {
            string url = string.Empty;

            // Determine key to use for this platform
            string platformKey = GetKey();
            
            // Attempt to get URL corresponding to the specified platformKey
            if (m_UrlMap.ContainsKey(platformKey))
            {
                url = m_UrlMap[platformKey];
            }
            // Otherwise use default value if found
            else if (m_UrlMap.ContainsKey(DEFAULT_KEY))
            {
                url = m_UrlMap[DEFAULT_KEY];
            }
            
            return url;
        }
    }
}
