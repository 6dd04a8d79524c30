// Stand-in for the phone's IsolatedStorageSettings: the app's key/value settings, kept in memory
// and written to the isolated store on Save, each value with its type (string, numbers, bool,
// DateTime...), so a new process reads back what the last one saved.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (FileName)
                {
                    return applicationSettings ?? (applicationSettings = Load());
                }
            }
        }

        public object this[string key]
        {
            get
            {
                lock (values)
                {
                    return values[key];
                }
            }
            set
            {
                lock (values)
                {
                    values[key] = value;
                }
            }
        }

        public bool Contains(string key)
        {
            lock (values)
            {
                return values.ContainsKey(key);
            }
        }

        public void Add(string key, object value)
        {
            lock (values)
            {
                values.Add(key, value);
            }
        }

        public bool Remove(string key)
        {
            lock (values)
            {
                return values.Remove(key);
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            lock (values)
            {
                object stored;
                if (values.TryGetValue(key, out stored) && stored is T)
                {
                    value = (T)stored;
                    return true;
                }
                value = default(T);
                return false;
            }
        }

        public void Save()
        {
            var saved = new Dictionary<string, string[]>();
            lock (values)
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    // Entries whose value is null are left out of the file, so they are gone after
                    // the next Load; the phone's settings serialize the whole dictionary, nulls
                    // included.
                    if (pair.Value != null)
                    {
                        string text = pair.Value is DateTime ? ((DateTime)pair.Value).ToString("o") : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                        saved[pair.Key] = new[] { pair.Value.GetType().FullName, text };
                    }
                }
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream stream = store.CreateFile(FileName))
            {
                JsonSerializer.Serialize(stream, saved);
            }
        }

        internal static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return settings;
                }
                using (IsolatedStorageFileStream stream = store.OpenFile(FileName, FileMode.Open))
                {
                    foreach (KeyValuePair<string, string[]> pair in JsonSerializer.Deserialize<Dictionary<string, string[]>>(stream))
                    {
                        Type type = Type.GetType(pair.Value[0]);
                        // Only values whose type Type.GetType finds by its full name, and that
                        // Convert.ChangeType can rebuild from text, come back here; the phone
                        // serializes any data contract type with the dictionary.
                        settings.values[pair.Key] = type == typeof(DateTime)
                            ? DateTime.Parse(pair.Value[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                            : Convert.ChangeType(pair.Value[1], type, CultureInfo.InvariantCulture);
                    }
                }
            }
            return settings;
        }
    }
}
