using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using P31WinPhoneHelpers;
using JalteVia.WinPhoneSocialNetworking;


namespace JalteVia.WinPhoneSocialNetworking
{
	/// <summary>
	/// Outcome of a Twitter request. Only Success is treated as success by TwitterAccess; Canceled
	/// and Error both reach the caller with the description, or "Unknown Error" when it is null.
	/// </summary>
	public class TwitterPostResults
	{
		public enum RequestStatus
		{
			Success,
			Canceled,
			Error
		}

		public RequestStatus status { get; set; }
		public string description { get; set; }
		public TwitterDictionary dictionary { get; set; }
		public string rawResponseString { get; set; }
	}

	
	/// <summary>
	/// Keys are kept in sorted order, so every ToString variant below writes the pairs in key
	/// order, whatever order they were added in.
	/// </summary>
	public class TwitterDictionary : SortedDictionary<string, string>
	{
		public TwitterDictionary()
		{
		}

		/// <summary>
		/// Parses only the text after the last '?', or the whole string if there is none. For
		/// example, "cb?oauth_token=a&amp;oauth_verifier=b" gives {oauth_token=a,
		/// oauth_verifier=b}. Pieces without exactly one '=' are dropped, values are not unescaped,
		/// and a repeated key throws ArgumentException.
		/// </summary>
		public TwitterDictionary(string response)
		{
			var splitResponse = response.Split( '?' );
			var properResponse = splitResponse[splitResponse.Length - 1];
			var parts = properResponse.Split( '&' );

			foreach( string kvp in parts )
			{
				var segments = kvp.Split( '=' );

				if( segments.Length == 2 )
					this.Add( segments[ 0 ], segments[ 1 ] );
			}
		}


		public TwitterDictionary( TwitterDictionary src )
		{
			this.Add( src );
		}


		/// <summary>
		/// A null source is ignored. A key already present throws ArgumentException, as with Add on
		/// the base dictionary.
		/// </summary>
		public void Add( IDictionary<string, string> src, bool escapeValues = false )
		{
			if( src != null )
			{
				foreach( var kvp in src )
				{
					this.Add( kvp.Key, kvp.Value );
				}
			}
		}



		// Convert the parameter into a string
		public string ToStringA()
		{
			// Keys and values are written as stored, without escaping. An empty dictionary gives
			// an empty string.
			string str = string.Empty;
			foreach( var kvp in this )
				str += ( str.Length > 0 ? "&" : "" ) + kvp.Key + "=" + kvp.Value;
			return str;
		}


		// Convert to a quoted, comma separated list
		public string ToStringQ()
		{
			// For example, {a=1, b=2} becomes: a="1", b="2"
			string str = string.Empty;
			foreach( var kvp in this )
				str += ( str.Length > 0 ? ", " : "" ) + kvp.Key + "=\"" + kvp.Value + "\"";
			return str;
		}


		// Convert to an Querystring
		public string ToQuerystring()
		{
			// Unlike ToStringA, both keys and values are percent-escaped, so "a b" is written as
			// "a%20b".
			string str = string.Empty;
			foreach( var kvp in this )
				str += ( str.Length > 0 ? "&" : string.Empty ) + Uri.EscapeDataString( kvp.Key ) + "=" + Uri.EscapeDataString( kvp.Value );
			return str;
		}

		
		public override string ToString()
		{
			string str = string.Empty;
			foreach( var kvp in this )
				str += ( str.Length > 0 ? ", " : "" ) + kvp.Key + "=" + kvp.Value;
			return str;
		}

	}
}

namespace Prime31.WinPhoneSocialNetworking
{
	/// <summary>
	/// Static facade over one Twitter instance. init must run first; every other member
	/// dereferences _twitter.
	/// </summary>
	public static class TwitterAccess
	{
		static JalteVia.WinPhoneSocialNetworking.Twitter _twitter;

        /// <summary>
        /// gets the Twitter username after a successful login. not available until login is successful
        /// </summary>
		public static string screenName
		{
			get { return _twitter.screenName; }
		}


        /// <summary>
        /// gets the Twitter user id after a successful login. not available until login is successful
        /// </summary>
		public static string userId
		{
			get { return _twitter.userID; }
		}


        /// <summary>
        /// gets the current login status. true if logged in, false otherwise
        /// </summary>
		public static bool isLoggedIn
		{
			get { return _twitter.accessGranted; }
		}


        /// <summary>
        /// gets the last status message that was printed by twitterAPI. Meant as a debug tool only.
        /// </summary>
		public static string lastStatusMessage
		{
			get { return _twitter.status; }
		}


        /// <summary>
        /// initializes the Twitter API. This should be the first thing called in the API.
        /// </summary>
        /// <param name="consumerKey">Consumer key.</param>
        /// <param name="consumerSecret">Consumer secret.</param>
		public static bool init( string consumerKey, string consumerSecret )
		{
			return init( consumerKey, consumerSecret, "http://unity3d.com" );
		}


        /// <summary>
        /// initializes the Twitter API. This should be the first thing called in the API.
        /// </summary>
        /// <param name="consumerKey">Consumer key.</param>
        /// <param name="consumerSecret">Consumer secret.</param>
        /// <param name="oauthCallbackUrl">Oauth callback url.</param>
		public static bool init( string consumerKey, string consumerSecret, string oauthCallbackUrl )
		{
			// Each call replaces the instance. If the new instance reports access already granted,
			// its credentials are copied into OAuthMessageHandler here, because login will not run
			// to copy them.
			_twitter = new JalteVia.WinPhoneSocialNetworking.Twitter( consumerKey, consumerSecret, oauthCallbackUrl );

			// This is the same copy that login makes, and logout clears these fields again; keep
			// all three places in step.
			if( _twitter.accessGranted )
			{
				JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.token = _twitter.oauthToken;
				JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.tokenSecret = _twitter.oauthTokenSecret;
				JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.consumerKey = _twitter.consumerKey;
				JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.consumerSecret = _twitter.consumerSecret;

			}

			return _twitter.accessGranted;
		}


        /// <summary>
        /// attempts to login the user. The completionHandler will always get isLoggedIn whether or not twitter access was granted.
        /// use this API call to gain the permissions required to perform a request. isLoggedIn will return true if
        /// access was granted.
        /// </summary>
        /// <param name="completionHandler">Completion handler.</param>
        public static void login( Action<bool> completionHandler )
        {
            // Started on the UI thread, because the login goes through an embedded web page. The
            // continuation has no scheduler, so the handler is marshalled to the Unity thread
            // explicitly.
            UIHelper.runOnUiThread( () =>
            {
                // fire up the web browser which will pop us over to Twitter
                _twitter.gainAccessToTwitter().ContinueWith( task =>
                {
                    // A login task that faulted, for example when a request could not be sent,
                    // counts as a failed login; Result would rethrow it here.
                    var didLogin = !task.IsFaulted && task.Result;
					Debug.WriteLine("------------ twitter login result: {0}", didLogin);
                    if( didLogin )
                    {
						// do any post login stuff
						JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.token = _twitter.oauthToken;
						JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.tokenSecret = _twitter.oauthTokenSecret;
						JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.consumerKey = _twitter.consumerKey;
						JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.consumerSecret = _twitter.consumerSecret;
                    }

                    // The handler is called on both success and failure and receives the outcome
                    // as a bool.
                    if( completionHandler != null )
                        UIHelper.runOnUnityThread( () => completionHandler( didLogin ) );
                });
			});

		}


        /// <summary>
        /// logs the user out of Twitter. NOTE: WP8 ONLY
        /// </summary>
		public static void logout()
		{
			// The credential fields are cleared as well as the settings, so requests made after
			// logout no longer carry the old token.
			_twitter.resetSettings();

			JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.token = string.Empty;
			JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.tokenSecret = string.Empty;
			JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.consumerKey = string.Empty;
			JalteVia.WinPhoneSocialNetworking.OAuthMessageHandler.consumerSecret = string.Empty;
		}


        /// <summary>
        /// performs a request to the API
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="method">Method.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="completionHandler">Completion handler.</param>
        private static void performRequest( string path, string method, Dictionary<string, string> parameters, Action<object,string> completionHandler )
        {
            UIHelper.runOnUiThread( () =>
            {
                Log.logHigh( "+++ request path: {0} and method: {1}", path, method );
                // The scheduler is captured inside the UI-thread lambda, so this continuation runs
                // on the UI context. Only the handler call is moved to the Unity thread.
                _twitter.performRequest( path, method, parameters ).ContinueWith( task =>
				{
				    // With no handler, the response is neither logged nor parsed.
				    if( completionHandler == null )
                        return;
                    
		            var result = task.Result;
                    Log.logHigh( "+++ request raw response: {0}", result.rawResponseString );
                    object resultObj;
                    try
                    {
                        resultObj = SimpleJson.DeserializeObject( result.rawResponseString );
                    }
                    catch( Exception )
                    {
                        // A body that is not JSON, such as an empty or plain-text error page, is
                        // passed on as it came.
                        resultObj = result.rawResponseString;
                    }
					if( result.status == TwitterPostResults.RequestStatus.Success )
					{
                        UIHelper.runOnUnityThread( () => completionHandler( resultObj, null ) );
					}
					else
					{
                        // On failure the parsed body is still passed along with the message, so
                        // callers can read the error details in it.
                        UIHelper.runOnUnityThread( () => completionHandler( resultObj, result.description ?? "Unknown Error" ) );
					}
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }); // end runOnUI
        }


        /// <summary>
        /// performs a GET request to the Twitter API (api.twitter.com/1.1/)
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="completionHandler">Completion handler.</param>
        public static void performGetRequest( string path, Dictionary<string, string> parameters, Action<object,string> completionHandler )
        {
			performRequest( path, "GET", parameters, completionHandler );
		}


        /// <summary>
        /// performs a POST request to the Twitter API (api.twitter.com/1.1/)
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="completionHandler">Completion handler.</param>
        public static void performPostRequest( string path, Dictionary<string, string> parameters, Action<object,string> completionHandler )
        {
			performRequest( path, "POST", parameters, completionHandler );
		}

        /// <summary>
        /// Unlike performRequest, the handler runs on the UI context and is not moved to the Unity
        /// thread.
        /// </summary>
        public static void postImage( string status, byte[] imageData, Action<object,string> completionHandler )
        {
			UIHelper.runOnUiThread( () =>
			{
				_twitter.performImagePost( status, imageData ).ContinueWith( task =>
				{
					var result = task.Result;
					if( completionHandler != null )
					{
						object resultObj = null;

						// A body that fails to parse is logged, and resultObj stays null. The
						// handler is still called.
						try 
						{
							resultObj = SimpleJson.DeserializeObject( result.rawResponseString );
						}
						catch( Exception e )
						{
							Debug.WriteLine( "Exception deserilizing response string {0}: {1}", result.rawResponseString, e );	
						}
						
						if( result.status == TwitterPostResults.RequestStatus.Success )
						{
							completionHandler( resultObj, null );
						}
						else
						{
							completionHandler( resultObj, result.description ?? "Unknown Error" );
						}
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
			});
        }

    }
    
}
