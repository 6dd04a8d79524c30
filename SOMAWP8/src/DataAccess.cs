/*
 * Fetches a remote resource over HTTP GET and records the outcome on a SomaAd rather than
 * throwing, so callers read returnStream, returnContentType and the three error fields afterwards.
 * GetFileAsync keeps the body stream and content type, then raises NewFileAvailable once the
 * request has finished, whether it worked or not. GetBeaconAsync sends the same kind of request
 * but reads and discards the body, reporting only errors. Both send Globals.userAgent, so
 * Globals.InitializeGlobals must run before either is called.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
namespace SOMAWP8
{
    class DataAccess
    {
        public delegate void OnFileAvailable();
        /// <summary>
        /// Raised only by GetFileAsync, and only when a non-empty URL was given. Handlers must
        /// check somaAd.errorMessage1 to tell success from failure.
        /// </summary>
        public event OnFileAvailable NewFileAvailable;

        public async Task GetFileAsync(string fileUrl, SomaAd somaAd)
        {
            HttpResponseMessage httpResponse;

            // Clears errors left by an earlier call, so after this call an empty errorMessage1
            // means no error was recorded.
            somaAd.errorMessage1 = "";
            somaAd.errorMessage2 = "";
            somaAd.errorMessage3 = "";

            // make the call to get the file
            HttpClient httpClient = new HttpClient();
            httpResponse = null;
            if (fileUrl == null || fileUrl == "")
            {
                // No request is made and NewFileAvailable is not raised on this path, because the
                // finally block belongs to the else branch.
                somaAd.errorMessage1 = "No fileUrl specified";
            }
            else
            {
                try
                {
                    // set user-agent
                    httpClient.DefaultRequestHeaders.Add("user-agent", Globals.userAgent);
                    // Each call uses its own HttpClient, so the header added above goes only on
                    // this request.
                    httpResponse = await httpClient.GetAsync(fileUrl);
                    if (httpResponse == null)
                    {
                        somaAd.errorMessage2 = "httpResponse Failed";
                        somaAd.errorMessage1 = "httpResponse null";
                    }
                    // Check result
                    if (httpResponse.IsSuccessStatusCode == false)
                    {
                        somaAd.errorMessage2 = "httpResponse Failed";
                        somaAd.errorMessage1 = httpResponse.StatusCode.ToString();
                    }
                    // This runs for non-success statuses too, so returnStream may hold an error
                    // body. The error fields are what mark the failure.
                    somaAd.returnStream = await httpResponse.Content.ReadAsStreamAsync();
                    if (httpResponse.Content.Headers.ContentType != null)
                    {
                        somaAd.returnContentType = httpResponse.Content.Headers.ContentType.ToString();
                    }
                    else
                    {
                        // Callers always get a content type, falling back to a generic binary type
                        // when the server sends none.
                        somaAd.returnContentType = "application/octet-stream";
                    }
                }
                catch (System.Net.WebException we)
                {
                    somaAd.errorMessage2 = "Get File Failed";
                    // The server's status is only available when the exception carries a response
                    // and did not time out. Otherwise the exception message and the status name
                    // are stored instead.
                    if (we.Status.ToString() == "Timeout" || we.Response == null)
                    {
                        somaAd.errorMessage1 = we.Message;
                        somaAd.errorMessage3 = we.Status.ToString();
                    }
                    else
                    {
                        HttpWebResponse res = (System.Net.HttpWebResponse)we.Response;
                        somaAd.errorMessage3 = res.StatusDescription.ToString();
                        somaAd.errorMessage1 = res.StatusCode.ToString();
                    }
                }
                catch (System.IO.IOException ioe)
                {
                    somaAd.errorMessage1 = "IO Exception during communications";
                    somaAd.errorMessage3 = ioe.Message;
                }
                catch (System.SystemException se)
                {
                    somaAd.errorMessage1 = "System Exception during communications";
                    somaAd.errorMessage3 = se.Message;
                }
                catch (System.Exception e)
                {
                    somaAd.errorMessage1 = "Exception during communications";
                    somaAd.errorMessage3 = e.Message;
                }

                finally
                {
                    // The event fires before the response is disposed, so handlers run while the
                    // response is still held.
                    if (NewFileAvailable != null) NewFileAvailable();
                    if (httpResponse != null) httpResponse.Dispose();
                }
            }
        }

        /// <summary>
        /// Used to hit a tracking URL where only reachability matters. Nothing is stored on success
        /// and no event is raised.
        /// </summary>
        public async Task GetBeaconAsync(string beaconUrl, SomaAd somaAd)
        {
            HttpResponseMessage httpResponse;

            somaAd.errorMessage1 = "";
            somaAd.errorMessage2 = "";
            somaAd.errorMessage3 = "";

            // make the call to get the file
            HttpClient httpClient = new HttpClient();
            httpResponse = null;
            if (beaconUrl == null || beaconUrl == "")
            {
                somaAd.errorMessage1 = "No fileUrl specified";
            }
            else
            {
                try
                {
                    // set user-agent
                    httpClient.DefaultRequestHeaders.Add("user-agent", Globals.userAgent);
                    httpResponse = await httpClient.GetAsync(beaconUrl);

                    // Check result
                    string temp1 = await httpResponse.Content.ReadAsStringAsync();

                }
                catch (System.Net.WebException we)
                {
                    somaAd.errorMessage2 = "Get File Failed";
                    if (we.Status.ToString() == "Timeout" || we.Response == null)
                    {
                        somaAd.errorMessage1 = we.Message;
                        somaAd.errorMessage3 = we.Status.ToString();
                    }
                    else
                    {
                        System.Net.HttpWebResponse res = (System.Net.HttpWebResponse)we.Response;
                        somaAd.errorMessage3 = res.StatusDescription.ToString();
                        somaAd.errorMessage1 = res.StatusCode.ToString();
                    }

                }
                catch (Exception e)
                {
                    // Any non-web failure puts only its message in errorMessage1 and leaves
                    // errorMessage2 empty.
                    somaAd.errorMessage1 = e.Message;
                }

                finally
                {
                    if (httpResponse != null) httpResponse.Dispose();
                }
            }
        }
    }
}
