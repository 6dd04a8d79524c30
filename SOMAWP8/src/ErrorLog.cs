/*
 * Turns an SDK error into an email draft when the ad is in debug mode. The draft holds a
 * timestamp, the assembly name, the publisher and adspace ids, the error details and the raw XML.
 * Any exception while building or showing it is swallowed, and outside debug mode the call does
 * nothing.
 */
using Microsoft.Phone.Tasks;
using System;
using System.Linq;
using System.Text;

namespace SOMAWP8
{
    class ErrorLog
    {
        /// <summary>
        /// Has nothing to set up and always reports success. It is called at the end of
        /// Globals.InitializeGlobals.
        /// </summary>
        public static bool Initialize()
        {
            return true;
        }

        public static void PutError(string Error, string Reason, string Response, string sXML, SomaAd somaAd)
        {
            try
            {
                if (somaAd.Debug)
                {
                    // The six f's give fractional seconds down to microseconds.
                    string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                    EmailComposeTask emailComposeTask = new EmailComposeTask();
                    emailComposeTask.To = "errorreports@mail.example";
                    emailComposeTask.Subject = "SOMA Error Report";
                    StringBuilder errorReport = new StringBuilder();
                    errorReport.Append(" ");
                    errorReport.Append("SOMA Error " + dt + " - " + Globals.MyFullName + "\r\n\r\n");
                    errorReport.Append("Pub:" + somaAd.Pub + "\r\n");
                    errorReport.Append("Adspace:" + somaAd.Adspace + "\r\n\r\n");
                    errorReport.Append("Error: " + Error + "\r\n\r\n");
                    errorReport.Append("Reason: " + Reason + "\r\n\r\n");
                    errorReport.Append("Response: " + Response + "\r\n\r\n");
                    errorReport.Append(sXML);
                    errorReport.Append(" ");
                    emailComposeTask.Body = errorReport.ToString();
                    // Opens the system compose screen, and the user decides whether to send the
                    // report.
                    emailComposeTask.Show();
                }
            }
            catch { 
            }
        }

        private static void Close()
        {
        }


    }
}
