using DNA.IO;
using Newtonsoft.Json.Linq;
using System.IO;

namespace DNA
{
    /// <summary>
    /// Reads config.json, one JSON object beside the running binary whose top-level names are the
    /// setting keys. Callers cache what they get.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The value under key turned into T, or default(T) when there is no file or no key.
        /// </summary>
        public static T GetConfigValue<T>(string key)
        {
            var file = Disk.MapPath("config.json", true);
            if (!File.Exists(file))
                return default(T);
            var token = JObject.Parse(File.ReadAllText(file))[key];
            return token == null ? default(T) : token.ToObject<T>();
        }
    }
}
