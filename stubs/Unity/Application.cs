// Stands in for the Unity engine: Application, Screen, SystemInfo, Input and their enums.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Environment variable naming the folder for saved data and PlayerPrefs.</summary>
        public const string DataPathVariable = "PEX_DATA_PATH";

        /// <summary>$PEX_DATA_PATH, else a PotionExplosion folder under the user's local application data (or the temp folder).</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(DataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    path = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "PotionExplosion");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static bool isPlaying { get { return true; } }
        /// <summary>The device language; English unless the host or a test sets it.</summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>Asks the host to stop (EngineLoop.QuitRequested).</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.QuitRequested = true;
        }
        /// <summary>Opens nothing: writes the address to the log.</summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>The screen: 1920 x 1080 unless the host or a test sets other values.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
    }

    public static class SystemInfo
    {
        /// <summary>$PEX_DEVICE_ID, else an id made from the machine and user names.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("PEX_DEVICE_ID");
                if (!string.IsNullOrEmpty(env)) return env;
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    /// <summary>No keyboard or touch: a key is down only in the frame after the host or a test presses it (PressKey); the
    /// pointer position is a value the host or a test sets.</summary>
    public static class Input
    {
        static KeyCode pressedKey;
        internal static int pressedFrame = -1;

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; set; }
        public static bool GetKeyDown(KeyCode key) { return key == pressedKey && Time.frameCount == pressedFrame; }
        /// <summary>The stand-in's own member for the host and the tests: the key is down during the next frame only.</summary>
        public static void PressKey(KeyCode key) { pressedKey = key; pressedFrame = Time.frameCount + 1; }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }
}
