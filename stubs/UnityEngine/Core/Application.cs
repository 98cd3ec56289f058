// Stand-in for Unity's UnityEngine.Application, PlayerPrefs, SystemInfo and Cursor (engine host; not rebuilt):
// paths under the data folder, quit request, a file-backed key/value store, OS family, no-op cursor.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using UnityStandIn;

namespace UnityEngine
{
    public sealed class Application
    {
        private Application()
        {
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static string productName
        {
            // A fixed name here, and a fixed version below; Unity reads both from the player
            // settings.
            get { return "FastVSL"; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static string streamingAssetsPath
        {
            get { return Folder("Data/StreamingAssets"); }
        }

        public static string persistentDataPath
        {
            get { return Folder("Persistent"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("Temp"); }
        }

        private static string Folder(string relative)
        {
            string path = Path.Combine(Engine.DataFolder, relative).Replace('\\', '/');
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenURL(string url)
        {
            // Only logs the address; Unity opens it with the system's default handler.
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            if (Engine.QuitRequested)
            {
                return;
            }
            Engine.QuitRequested = true;
            Runtime.Broadcast(Msg.OnApplicationQuit, false);
            PlayerPrefs.Save();
        }
    }

    // Kept in <data folder>/PlayerPrefs.json: strings as JSON strings, ints as one-element arrays, floats as numbers.
    public class PlayerPrefs
    {
        private static readonly object s_Lock = new object();
        private static Dictionary<string, JsonElement> s_Values;

        private static string FilePath
        {
            get { return Path.Combine(Engine.DataFolder, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, JsonElement>();
                    if (File.Exists(FilePath))
                    {
                        try
                        {
                            s_Values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? s_Values;
                        }
                        catch (JsonException e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
                return s_Values;
            }
        }

        internal static void Reload()
        {
            lock (s_Lock)
            {
                s_Values = null;
            }
        }

        /// <summary>
        /// Each change rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// Save or quitting writes them.
        /// </summary>
        private static void Set(string key, JsonElement value)
        {
            lock (s_Lock)
            {
                Values[key] = value;
                Write();
            }
        }

        private static bool TryGet(string key, JsonValueKind kind, out JsonElement value)
        {
            lock (s_Lock)
            {
                return Values.TryGetValue(key, out value) && value.ValueKind == kind;
            }
        }

        public static void SetString(string key, string value)
        {
            Set(key, JsonSerializer.SerializeToElement(value ?? string.Empty));
        }

        public static void SetInt(string key, int value)
        {
            Set(key, JsonSerializer.SerializeToElement(new[] { value }));
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            return TryGet(key, JsonValueKind.String, out JsonElement v) ? v.GetString() : defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            return TryGet(key, JsonValueKind.Array, out JsonElement v) ? v[0].GetInt32() : defaultValue;
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                Write();
            }
        }

        private static void Write()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    public enum OperatingSystemFamily
    {
        Other = 0,
        MacOSX = 1,
        Windows = 2,
        Linux = 3
    }

    public sealed class SystemInfo
    {
        private SystemInfo()
        {
        }

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return OperatingSystemFamily.Windows;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return OperatingSystemFamily.MacOSX;
                }
                return RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
            }
        }
    }

    public enum CursorMode
    {
        Auto = 0
    }

    public class Cursor
    {
        /// <summary>
        /// Empty in this stub, so the texture and hotspot are ignored; Unity swaps the mouse cursor
        /// image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
