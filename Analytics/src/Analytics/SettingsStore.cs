/*
 * Stores named settings in the application's isolated storage settings and keeps a lock-guarded
 * in-memory copy of each value read or written. SaveSetting writes storage, saves it and refreshes
 * the copy only when it counts the value as changed. GetSetting serves from the copy and, on a
 * miss, reads storage and caches whatever it returns.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace Analytics
{
    internal class SettingsStore
    {
        private static readonly IsolatedStorageSettings IsoStore = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Once a key is here, GetSetting never reads storage for it again.
        /// </summary>
        private static readonly Dictionary<string, object> TalvivikStore = new Dictionary<string, object>();

        protected internal SettingsStore(System.UIntPtr dummy)
        {
        }
        
        public static void SaveSetting(string Key, object Value)
        {
            bool ValueChanged = false;

            try
            {
                if (IsoStore.Contains(Key))
                {
                    if (IsoStore[Key] != Value)
                    {
                        IsoStore[Key] = Value;

                        ValueChanged = true;
                    }
                }
                else
                {
                    IsoStore.Add(Key, Value);

                    ValueChanged = true;
                }
            }
            catch (KeyNotFoundException) 
            { 
                IsoStore.Add(Key, Value); 
                
                ValueChanged = true; 
            }
            catch (System.ArgumentException) 
            { 
                IsoStore.Add(Key, Value); 
                
                ValueChanged = true; 
            }

            if (ValueChanged)
            {
                // Save writes the settings to storage; if it throws, the cache keeps its old
                // value.
                SaveChanges();

                SafeSet(Key, Value);
            }
        }

        public static T GetSetting<T>(string Key, T NotFoundValue)
        {
            T Value;
            object ObjectValue;

            bool Cached;
            lock (TalvivikStore)
            {
                Cached = TalvivikStore.TryGetValue(Key, out ObjectValue);
            }

            if (!Cached)
            {
                try
                {
                    if (IsoStore.Contains(Key))
                    {
                        // A stored value of another type makes this cast throw
                        // InvalidCastException, which neither handler catches.
                        Value = (T)IsoStore[Key];
                    }
                    else
                    {
                        Value = NotFoundValue;
                    }
                }
                catch (KeyNotFoundException)
                {
                    Value = NotFoundValue;
                }
                catch (System.ArgumentException)
                {
                    Value = NotFoundValue;
                }

                // The fallback is cached too. For a missing key, later calls get the first
                // caller's NotFoundValue, whatever default they pass, until SaveSetting stores the
                // key.
                SafeSet(Key, Value);

                return Value;
            }

            // A cached value of a type other than T throws InvalidCastException here.
            return (T)ObjectValue;
        }

        private static void SafeSet(string Key, object Value)
        {
            // Cache writes take the same lock as the read in GetSetting.
            lock (TalvivikStore)
            {
                if (TalvivikStore.ContainsKey(Key))
                {
                    TalvivikStore[Key] = Value;

                }
                else
                {
                    TalvivikStore.Add(Key, Value);
                }
            }
        }

        private static void SaveChanges()
        {
            IsoStore.Save();
        }
    }
}
