using System;
using System.Reflection;

namespace Analytics
{
    internal class AppInfo
    {
        protected internal AppInfo(UIntPtr dummy)
        {
        }

        /// <summary>
        /// The version of the app (its entry assembly); empty when it cannot be read.
        /// </summary>
        public static string GetVersion()
        {
            try
            {
                Assembly app = Assembly.GetEntryAssembly();
                return app == null ? "" : app.GetName().Version.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
