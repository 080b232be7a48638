namespace TelraTia.JsonUtilities
{
    /// <summary>
    /// JSON text to objects (public fields and properties by name; enums by name).
    /// </summary>
    public static class JsonConvert
    {
        public static T Deserialize<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}
