// Stands in for the Unity engine: PlayerPrefs, kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // Each value is stored with its kind: "i:12", "f:0.5", "s:text".
        static Dictionary<string, string> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                return values;
            }
        }

        /// <summary>
        /// In this stub every Set call rewrites the whole file at once; Unity keeps changes in
        /// memory and writes them to disk on Save or when the application quits.
        /// </summary>
        static void Put(string key, string kindAndValue) { Values[key] = kindAndValue; Save(); }
        static bool TryGet(string key, char kind, out string value)
        {
            value = null;
            if (!Values.TryGetValue(key, out string stored) || stored.Length < 2 || stored[0] != kind) return false;
            value = stored.Substring(2);
            return true;
        }

        public static void SetInt(string key, int value) { Put(key, "i:" + value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Put(key, "f:" + value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Put(key, "s:" + value); }
        public static int GetInt(string key, int defaultValue = 0) { return TryGet(key, 'i', out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return TryGet(key, 'f', out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return TryGet(key, 's', out string v) ? v : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        /// <summary>Forgets the values read so far; the next call reads the file again (the data path may have changed).</summary>
        internal static void ClearCache() { values = null; }
    }
}
