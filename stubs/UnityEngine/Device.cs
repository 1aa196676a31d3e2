// Stand-in for Unity's device side: Screen, Application, Time, Input and PlayerPrefs. The example
// sets the screen and the player settings; the language comes from the current UI culture; the
// prefs are kept in one file (PLAYERPREFS_FILE) written on each change, so they last from run to run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed fields here, set by the example; in Unity, width, height and dpi are read-only
        /// properties that report the device's screen.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
        public static float dpi = 420;
    }

    // The languages the scripts compare; any other is Unknown.
    public enum SystemLanguage
    {
        Arabic, Bulgarian, Chinese, Czech, Dutch, French, German, Greek, Hebrew, Hungarian, Indonesian, Italian,
        Japanese, Korean, Polish, Portuguese, Romanian, Russian, SerboCroatian, Spanish, Thai, Turkish, Vietnamese,
        ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        /// <summary>
        /// Fields set in this stub; in Unity, identifier and version are read-only and come from
        /// the player settings.
        /// </summary>
        public static string identifier = "com.studio.domino";
        public static string version = "1.0";

        const string Languages = "ar:Arabic bg:Bulgarian cs:Czech nl:Dutch fr:French de:German el:Greek he:Hebrew hu:Hungarian id:Indonesian it:Italian ja:Japanese ko:Korean pl:Polish pt:Portuguese ro:Romanian ru:Russian sr:SerboCroatian hr:SerboCroatian bs:SerboCroatian es:Spanish th:Thai tr:Turkish vi:Vietnamese";

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                string code = culture.TwoLetterISOLanguageName;
                if (code == "zh")
                {
                    string name = culture.Name;
                    bool traditional = name.Contains("Hant") || name.EndsWith("TW") || name.EndsWith("HK") || name.EndsWith("MO");
                    return traditional ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                }
                foreach (string pair in Languages.Split(' '))
                {
                    if (pair.StartsWith(code + ":"))
                    {
                        return (SystemLanguage)Enum.Parse(typeof(SystemLanguage), pair.Substring(code.Length + 1));
                    }
                }
                return SystemLanguage.Unknown;
            }
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        // This device has no advertising id: no request is started.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            return false;
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            get { return Engine.FrameTime; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)Engine.now; }
        }
    }

    public enum TouchPhase
    {
        Began, Moved, Ended
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        // Set by the example before each frame.
        public static Touch[] touches = new Touch[0];

        public static int touchCount
        {
            get { return touches.Length; }
        }
    }

    public static class PlayerPrefs
    {
        internal static string loadedFrom;
        static Dictionary<string, object> values = new Dictionary<string, object>();

        static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Application.identifier, "playerprefs.json");
                }
                return path;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (loadedFrom != path)
                {
                    loadedFrom = path;
                    values = new Dictionary<string, object>();
                    if (File.Exists(path))
                    {
                        foreach (KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
                        {
                            values[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? (object)pair.Value.GetInt32() : pair.Value.GetString();
                        }
                    }
                }
                return values;
            }
        }

        static void Save()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(loadedFrom));
            Directory.CreateDirectory(dir);
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return Values.TryGetValue(key, out object v) && v is int i ? i : 0;
        }

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out object v) && v is string s ? s : "";
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Written to the file at once; Unity keeps changes in memory until PlayerPrefs.Save is
            // called or the application quits.
            Save();
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }
    }
}
