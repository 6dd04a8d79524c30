/*
 * Sends a byte array to a URL as an HTTP POST with an octet-stream body, using the begin/end
 * asynchronous pattern, and hands the outcome to a caller's callback. Upload keeps the body and
 * callback in fields and asks for the request stream. The first callback writes the body and asks
 * for the response, and the second logs the status and calls the callback. The request object
 * travels between the steps as the async state.
 */
using System;
using System.Net;
using System.IO;

namespace Analytics
{
    internal class HttpUploader
    {
        public delegate void ResponseCallback(HttpWebResponse response);

        /// <summary>
        /// Kept here because the request-stream callback gets only the request as its state.
        /// </summary>
        private byte[] RequestData;
        /// <summary>
        /// Called once per upload, with null when no response was obtained.
        /// </summary>
        private ResponseCallback Success;

        public HttpUploader()
        {
        }

        protected internal HttpUploader(UIntPtr dummy)
        {
        }

        public void Upload(Uri Url, byte[] Data, ResponseCallback OnSuccess)
        {
            Logger.Log("Posting " + Url.AbsoluteUri + " : " + Data.Length);

            RequestData = Data;

            Success = OnSuccess;

            HttpWebRequest Request = WebRequest.Create(Url) as HttpWebRequest;

            Request.Method = "POST";
            Request.ContentType = "application/octet-stream";

            // Returns at once, so Upload itself reports nothing; all results arrive through the
            // callbacks.
            Request.BeginGetRequestStream(new AsyncCallback(PostAsynchronousCallback), Request);
        }

        private void PostAsynchronousCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                Logger.Log("PostAsynchronousCallback");

                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                Stream stream = request.EndGetRequestStream(asynchronousResult);
                BinaryWriter Writer = new BinaryWriter(stream);

                Writer.Write(RequestData);
                // Closing the writer also closes the request stream, which completes the body
                // before the response is requested.
                Writer.Close();

                Logger.Log("BeginGetResponse");

                request.BeginGetResponse(new AsyncCallback(GetAsynchronousCallback), request);
            }
            catch (Exception exception)
            {
                Logger.Log(Logger.LogLevel.Error, "Exception in PostAsynchronousCallback " + exception.StackTrace);
                // A failure while sending the body skips the response step and reports null
                // straight away.
                Success(null);
            }
        }

        private void GetAsynchronousCallback(IAsyncResult asynchronousResult)
        {
            Logger.Log("Get Callback");

            HttpWebRequest request = asynchronousResult.AsyncState as HttpWebRequest;
            HttpWebResponse response = null;

            try
            {
                response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                // Non-success statuses usually come out of EndGetResponse as a WebException,
                // leaving response null, rather than reaching this branch.
                if (null != response && 200 == (int)response.StatusCode)
                {
                    Logger.Log("Done");
                }
                else
                {
                    Logger.Log("Error : " + (null != response ? response.StatusCode.ToString() : "") + " : " + (null != response ? response.ToString() : ""));
                }
            }
            catch (WebException exception)
            {
                Logger.Log("Error processing response " + exception.StackTrace);
            }
            catch (Exception exception)
            {
                Logger.Log("Error processing response " + exception.StackTrace);
            }

            Logger.Log("Invoke Success");

            // Called on every path past EndGetResponse, including errors, with a null response
            // when the request failed (as it is when the body could not be sent); callers must
            // check for null.
            Success(response);
        }
    }
}
