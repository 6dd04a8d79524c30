/*
 * Holds process-wide static state for the SDK. InitializeGlobals fills it once: it creates the
 * settings object, derives a short version from the assembly name, makes sure the storage folder
 * exists, and builds the user-agent and client strings from device properties. DataAccess reads
 * these on every request. Dispose closes the settings and needs InitializeGlobals to have run
 * first.
 */
using Microsoft.Phone.Info;
using System;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows;

namespace SOMAWP8
{
    public class Globals
    {
        public static string HttpUrl = "http://adserver.example/oapi/reqAd.jsp";
        public static string MyFullName;
        internal static Settings mySettings;
        /// <summary>
        /// Name of the folder in the app's isolated storage that InitializeGlobals creates if it is
        /// missing.
        /// </summary>
        public static string appPath = "SOMA";
        public static int adImageCount = 0;
        public static int htmlFileCount = 0;
        public static string DeviceManufacturer;
        public static string DeviceName;
        public static string DeviceFirmwareVersion;
        public static string DeviceHardwareVersion;
        public static string AnonymousUserId;
        public static string userAgent;
        public static string client;
        public static string version;
        public static void InitializeGlobals(SomaAd somaAd)
        {
 
            mySettings = new Settings(somaAd);
            MyFullName = Assembly.GetExecutingAssembly().FullName;
            // The offset of 8 skips "Version=" to reach the major digit.
            int index = MyFullName.IndexOf("Version");
            Globals.version = MyFullName.Substring(index + 8, 14);
            Globals.version = MyFullName.Substring(index + 8, 1);
            Globals.version = Globals.version + MyFullName.Substring(index + 10, 1) + "0";

            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
            // Creating the folder only when it is absent lets this run on every launch.
            if (!storage.DirectoryExists(appPath))
            {
                storage.CreateDirectory(appPath);
            }

            // Get device info to construct User-agent    
            DeviceManufacturer = DeviceExtendedProperties.GetValue("DeviceManufacturer").ToString();
            DeviceName = DeviceExtendedProperties.GetValue("DeviceName").ToString();
            DeviceFirmwareVersion = DeviceExtendedProperties.GetValue("DeviceFirmwareVersion").ToString();
            DeviceHardwareVersion = DeviceExtendedProperties.GetValue("DeviceHardwareVersion").ToString();

            Version version;
            string majorVer;
            string minorVer;
            string revVer;
            string buildVer;
            OperatingSystem os = Environment.OSVersion;
            version = os.Version;
            string temp3 = version.ToString();
            buildVer = version.Build.ToString();
            majorVer = version.Major.ToString();
            minorVer = version.Minor.ToString();
            revVer = version.Revision.ToString();
            // The browser-style prefix is fixed, and only the manufacturer and device name change
            // from phone to phone.
            userAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows Phone OS 8.0; Trident/6.0; IEMobile/10.0; ARM; Touch; " + DeviceManufacturer + "; " + DeviceName + ")";
            // With a short version of "120", this gives "sdkwp8-120".
            client = "sdkwp8-" + Globals.version;

            ErrorLog.Initialize();
        }
        /// <summary>
        /// mySettings is null until InitializeGlobals has run.
        /// </summary>
        public static void Dispose()
        {
            mySettings.Close();
        }
    }
    
}
