using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Xamarin.Essentials;

namespace BRADETO.XamarinFormsUtils.Settings
{
    /// <summary>
    /// Settings kept as text in a JSON file (by default settings.json in the app data folder), so every
    /// instance and every later run of the app reads what was last written.
    /// </summary>
    public abstract class SettingsBase
    {
        private static readonly object fileLock = new object();
        private readonly string filePath;

        protected SettingsBase() : this(Path.Combine(FileSystem.AppDataDirectory, "settings.json"))
        {
        }

        protected SettingsBase(string filePath)
        {
            this.filePath = filePath;
        }

        protected T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (fileLock)
            {
                if (!Load().TryGetValue(key, out var text))
                    return defaultValue;
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
        }

        protected void SetValue<T>(T value, string key)
        {
            AddOrUpdateValue(key, value);
        }

        /// <summary>
        /// Stores the value under the key; null removes the key, so the default comes back.
        /// </summary>
        protected void AddOrUpdateValue<T>(string key, T value)
        {
            lock (fileLock)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                File.WriteAllText(filePath, JsonSerializer.Serialize(values));
            }
        }

        private Dictionary<string, string> Load()
        {
            return File.Exists(filePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath))
                : new Dictionary<string, string>();
        }
    }
}
