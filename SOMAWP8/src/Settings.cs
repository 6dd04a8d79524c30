/*
 * Loads two string values from the application's isolated-storage settings, or creates and stores
 * them on first run: an id from a new GUID and a hex string from a SHA-256 hash of 16 random
 * bytes. The constructor puts both in public fields and saves the store, and a static lock keeps
 * concurrent constructions from creating the values twice. Any exception is reported through
 * ErrorLog against the given SomaAd, so a failed load can leave a field null.
 */
using System;
using System.Text;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;

namespace SOMAWP8
{
    class Settings
    {
        private const string ownIDName = "ownID";
        private const string phoneNumberHashName = "phoneNumberHash";

        /// <summary>
        /// Static, so every instance shares it, and the reads and first-time writes of the stored
        /// values happen one construction at a time.
        /// </summary>
        private static Object SettingsLock = new Object();
        public String ownId;
        public String phoneNumberHash;

        IsolatedStorageSettings mySettings;
        byte[] DeviceUniqueId = new byte[20];

        public Settings(SomaAd somaAd)
        {
            // Load Settings into Memory
            lock (SettingsLock)
            {
                try
                {
                    mySettings = IsolatedStorageSettings.ApplicationSettings;

                    // Get ownId from Settings or create if it isn't there yet
                    if (mySettings.TryGetValue<string>(ownIDName, out ownId))
                    {
                        ownId = (string)mySettings[ownIDName];
                    }
                    else
                    {
                        // Only reached when no id is stored, so the GUID string is created once
                        // and read back on every later start.
                        Guid guid = Guid.NewGuid();
                        ownId = guid.ToString();
                        mySettings.Add(ownIDName, ownId);
                    }

                    // Get phoneNumberHash from Settings or create if it isn't there yet
                    if (mySettings.TryGetValue<string>(phoneNumberHashName, out phoneNumberHash))
                    {
                        phoneNumberHash = (string)mySettings[phoneNumberHashName];
                    }
                    else
                    {
                        // Create a random phoneNumberHash that we'll store. This is used just for reporting in the app.
                        byte[] randomBytes = new byte[16];
                        RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                        rng.GetBytes(randomBytes);

                        var sha256 = new SHA256Managed();
                        var phoneNumberHashBytes = sha256.ComputeHash(randomBytes);
                        StringBuilder sb = new StringBuilder();
                        foreach (var packed in phoneNumberHashBytes)
                        {
                            // Each byte becomes uppercase hex without zero padding, so 10 gives
                            // "A" and 171 gives "AB", and the stored string is 32 to 64 characters
                            // long.
                            sb.Append(String.Format("{0:X}", packed));
                        }
                        phoneNumberHash = sb.ToString();
                        mySettings.Add(phoneNumberHashName, phoneNumberHash);
                    }

                    // Writes the new entries out so that later runs find them and reuse the same
                    // values.
                    mySettings.Save();
                }
                catch (IsolatedStorageException ex)
                {
                    String iCode = "";
                    if (ex.Data != null)
                    {
                        iCode = ex.Data.ToString();
                    }
                    ErrorLog.PutError("Error processing settings.", ex.Message, iCode, ex.StackTrace, somaAd);
                }
                catch (Exception ex)
                {
                    String iCode = "";
                    if (ex.Data != null)
                    {
                        iCode = ex.Data.ToString();
                    }
                    ErrorLog.PutError("Error processing settings.", ex.Message, iCode, ex.StackTrace, somaAd);
                }
            }
        }

        public void Close()
        {
        }
    }

}
