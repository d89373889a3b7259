// Stand-in for the Xam.Plugins.Settings package: a key/value store kept in a JSON file (settings.json) in StandIns.Phone.DataFolder.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;
using StandIns;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        double GetValueOrDefault(string key, double defaultValue, string fileName = null);
        decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        bool AddOrUpdateValue(string key, double value, string fileName = null);
        bool AddOrUpdateValue(string key, decimal value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);

        void Remove(string key, string fileName = null);
        void Clear(string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        /// <summary>
        /// Values live in a JSON file under Phone.DataFolder and not in the platform preference
        /// store (SharedPreferences on Android, NSUserDefaults on iOS) that the plugin writes to.
        /// </summary>
        public static ISettings Current { get; } = new JsonFileSettings();
    }

    /// <summary>
    /// Keeps the values of one settings file in memory, read from disk when first used (and again
    /// whenever StandIns.Phone.DataFolder or the file name points elsewhere), written on every change.
    /// A null fileName means settings.json; any other name means "{fileName}.json" in the same folder.
    /// </summary>
    internal sealed class JsonFileSettings : ISettings
    {
        private readonly object _gate = new object();
        private string _loadedPath;
        private JObject _values;

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) =>
            Get(key, defaultValue, fileName, t =>
                t.Type == JTokenType.Null ? null :
                t.Type == JTokenType.String ? (string)t :
                throw new InvalidCastException());

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) =>
            Get(key, defaultValue, fileName, t => t.Type == JTokenType.Boolean ? (bool)t : throw new InvalidCastException());

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) =>
            Get(key, defaultValue, fileName, t => t.Type == JTokenType.Integer ? checked((int)(long)t) : throw new InvalidCastException());

        public long GetValueOrDefault(string key, long defaultValue, string fileName = null) =>
            Get(key, defaultValue, fileName, t => t.Type == JTokenType.Integer ? (long)t : throw new InvalidCastException());

        public double GetValueOrDefault(string key, double defaultValue, string fileName = null) =>
            Get(key, defaultValue, fileName, t =>
                t.Type == JTokenType.Float || t.Type == JTokenType.Integer ? (double)t :
                // NaN and the infinities are written as strings.
                t.Type == JTokenType.String ? double.Parse((string)t, NumberStyles.Float, CultureInfo.InvariantCulture) :
                throw new InvalidCastException());

        public decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null) =>
            Get(key, defaultValue, fileName, t =>
                t.Type == JTokenType.String ? decimal.Parse((string)t, NumberStyles.Number, CultureInfo.InvariantCulture) :
                t.Type == JTokenType.Integer ? (decimal)(long)t :
                throw new InvalidCastException());

        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) =>
            Get(key, defaultValue, fileName, t =>
                t.Type == JTokenType.String ? DateTime.Parse((string)t, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) :
                throw new InvalidCastException());

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value == null ? JValue.CreateNull() : new JValue(value), fileName);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, new JValue(value), fileName);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, new JValue(value), fileName);
        public bool AddOrUpdateValue(string key, long value, string fileName = null) => Set(key, new JValue(value), fileName);
        public bool AddOrUpdateValue(string key, double value, string fileName = null) => Set(key, new JValue(value), fileName);
        // Decimals and dates are kept as invariant strings so no precision or kind is lost.
        public bool AddOrUpdateValue(string key, decimal value, string fileName = null) => Set(key, new JValue(value.ToString(CultureInfo.InvariantCulture)), fileName);
        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => Set(key, new JValue(value.ToString("o", CultureInfo.InvariantCulture)), fileName);

        public void Remove(string key, string fileName = null)
        {
            CheckKey(key);
            lock (_gate)
            {
                var values = Load(fileName);
                if (values.Remove(key))
                    Save();
            }
        }

        public void Clear(string fileName = null)
        {
            lock (_gate)
            {
                var values = Load(fileName);
                if (values.Count == 0)
                    return;
                values.RemoveAll();
                Save();
            }
        }

        public bool Contains(string key, string fileName = null)
        {
            CheckKey(key);
            lock (_gate)
                return Load(fileName).ContainsKey(key);
        }

        private T Get<T>(string key, T defaultValue, string fileName, Func<JToken, T> read)
        {
            CheckKey(key);
            lock (_gate)
            {
                if (!Load(fileName).TryGetValue(key, out var token))
                    return defaultValue;
                try
                {
                    return read(token);
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                    // The key holds a value of another type: the caller gets its default.
                    return defaultValue;
                }
            }
        }

        private bool Set(string key, JToken value, string fileName)
        {
            CheckKey(key);
            lock (_gate)
            {
                var values = Load(fileName);
                if (values.TryGetValue(key, out var old) && JToken.DeepEquals(old, value))
                    return true;
                values[key] = value;
                Save();
                return true;
            }
        }

        private static void CheckKey(string key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
        }

        /// <summary>
        /// Here fileName names a JSON file in DataFolder, "{fileName}.json"; for the plugin on
        /// Android it names a shared preferences file instead.
        /// </summary>
        private static string PathOf(string fileName) =>
            Path.GetFullPath(Path.Combine(Phone.DataFolder, (fileName ?? "settings") + ".json"));

        // Caller holds _gate.
        private JObject Load(string fileName)
        {
            var path = PathOf(fileName);
            // Only one file is cached at a time, so switching between fileName values, or changing
            // DataFolder, rereads the file from disk on the next call.
            if (_values != null && path == _loadedPath)
                return _values;

            JObject values;
            if (File.Exists(path) && new FileInfo(path).Length > 0)
            {
                using (var reader = new JsonTextReader(new StreamReader(path)))
                {
                    // Strings stay strings (no date guessing); numbers with a fraction are doubles.
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    try
                    {
                        values = JObject.Load(reader);
                    }
                    catch (JsonReaderException e)
                    {
                        // A settings file that is not valid JSON makes every call on that file
                        // throw, a failure that the plugin's preference store does not have.
                        throw new InvalidDataException($"The settings file {path} is not a JSON object: {e.Message}", e);
                    }
                }
            }
            else
            {
                values = new JObject();
            }
            _loadedPath = path;
            _values = values;
            return values;
        }

        // Caller holds _gate and has loaded _values from _loadedPath.
        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_loadedPath));
            var temp = _loadedPath + ".tmp";
            // Each change rewrites the whole file at once through a .tmp file that then replaces
            // the old one, where the plugin hands the value to the platform store.
            File.WriteAllText(temp, _values.ToString(Formatting.Indented));
            if (File.Exists(_loadedPath))
                File.Replace(temp, _loadedPath, null);
            else
                File.Move(temp, _loadedPath);
        }
    }
}
