// Stand-in for Unity's player platform (UnityEngine): Application, PlayerPrefs kept in one file
// under Application.persistentDataPath, and AndroidJavaClass/AndroidJavaObject as a device
// stand-in that remembers the objects made and the calls made on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Set by the host to the save folder.
        /// </summary>
        public static string persistentDataPath { get; set; } = ".";
        public static string version { get; set; } = "1.0";
        public static bool isEditor => false;
    }

    /// <summary>
    /// Read from persistentDataPath/PlayerPrefs.json on first use and written there on Save().
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return _values;
            }
        }

        internal static void Unload()
        {
            _values = null;
        }

        private static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    /// <summary>
    /// A Java object on the device stand-in: it keeps its class, its constructor arguments and the
    /// calls made on it. Builder calls return the object itself.
    /// </summary>
    public class AndroidJavaObject
    {
        private static readonly Dictionary<string, AndroidJavaObject> _statics = new Dictionary<string, AndroidJavaObject>();

        public readonly string ClassName;
        public readonly object[] Arguments;
        public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

        /// <summary>
        /// The intents started on the current activity, oldest first.
        /// </summary>
        public static readonly List<AndroidJavaObject> StartedActivities = new List<AndroidJavaObject>();

        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
            Arguments = args;
        }

        public void Call(string methodName, params object[] args)
        {
            Calls.Add(new KeyValuePair<string, object[]>(methodName, args));
            if (methodName == "startActivity") StartedActivities.Add((AndroidJavaObject)args[0]);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Calls.Add(new KeyValuePair<string, object[]>(methodName, args));
            if (ClassName == "java.io.File" && methodName == "exists")
            {
                var path = (string)Arguments[0];
                return (T)(object)(File.Exists(path) || Directory.Exists(path));
            }
            return this is T self ? self : default(T);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Calls.Add(new KeyValuePair<string, object[]>(methodName, args));
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(ClassName, args) : default(T);
        }

        /// <summary>
        /// A string field reads as its qualified name; an object field is one object per class and
        /// field, such as the current activity.
        /// </summary>
        public T GetStatic<T>(string fieldName)
        {
            var key = ClassName + "." + fieldName;
            if (typeof(T) == typeof(string)) return (T)(object)key;
            if (!_statics.TryGetValue(key, out var value)) _statics[key] = value = new AndroidJavaObject(key);
            return (T)(object)value;
        }

        public string Describe() =>
            ClassName + ": " + string.Join("; ", Calls.Select(c => c.Key + "(" + string.Join(", ", c.Value.Select(Describe)) + ")"));

        /// <summary>
        /// An object argument reads as its class with the arguments it was made from, so a
        /// shared file's Uri names its path.
        /// </summary>
        private static string Describe(object argument) =>
            argument is AndroidJavaObject o
                ? o.ClassName + (o.Arguments.Length > 0 ? "(" + string.Join(", ", o.Arguments.Select(Describe)) + ")" : string.Empty)
                : Convert.ToString(argument);
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
