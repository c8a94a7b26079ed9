// Plain stand-in for the Unity engine (not the engine itself): PlayerPrefs kept in a plain text file between runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the preferences in a dictionary loaded lazily from a text file of escaped key=value
    /// lines, and reloads it whenever Hosting.Engine.PlayerPrefsPath changes. Every set, and every
    /// delete that changes something, rewrites the whole file at once, whereas Unity by default
    /// writes to disk only on Save or on quitting.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                string path = Hosting.Engine.PlayerPrefsPath;
                if (values == null || loadedFrom != path)
                {
                    values = new Dictionary<string, string>();
                    loadedFrom = path;
                    if (File.Exists(path))
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int i = line.IndexOf('=');
                            if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                        }
                }
                return values;
            }
        }

        static void Set(string key, string v)
        {
            Values[key] = v;
            Save();
        }

        public static void Save()
        {
            string path = Hosting.Engine.PlayerPrefsPath;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> p in Values) lines.Add(Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value));
            File.WriteAllLines(path, lines);
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void SetInt(string key, int v) { Set(key, v.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float v) { Set(key, v.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string v) { Set(key, v ?? ""); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out string s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string s) ? s : defaultValue; }
    }
}

