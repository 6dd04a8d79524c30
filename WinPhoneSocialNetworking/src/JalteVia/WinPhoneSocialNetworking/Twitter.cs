/*
 * Runs a three-step OAuth 1.0 sign-in against the Twitter API, keeps the resulting credentials in
 * isolated storage, and sends authorized GET, POST and image requests. gainAccessToTwitter first
 * clears and saves the stored credentials. It then calls fetchRequestToken, internalLogin and
 * exchangeForAccessToken in order, and stops at the first step whose result is not Success or
 * lacks the keys the next step needs. Both token steps go through the PostData pair, which builds
 * an HMAC-SHA1 signature and sends it in the Authorization header. Because the token secret has
 * just been cleared, that signature is keyed with consumerSecret followed by "&".
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Text;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using P31WinPhoneHelpers;
using LinqToTwitter;
using Prime31.WinPhoneSocialNetworking;
using System.Net.Http.Headers;


namespace JalteVia.WinPhoneSocialNetworking
{
	public class Twitter
	{
		// Twitter API urls
		const string _requestTokenUrl = "https://api.twitter.com/oauth/request_token";
		const string _authorizeUrl = "https://api.twitter.com/oauth/authorize";
		const string _accessTokenUrl = "https://api.twitter.com/oauth/access_token";

		// Strings
		const string _signatureMethod = "HMAC-SHA1";
		const string _oauthVersion = "1.0";
		
		/// <summary>
		/// Seeded from the low bits of the current tick count; its only use is generateNonce.
		/// </summary>
		private System.Random _rand = new Random( (int)DateTime.Now.Ticks );

		/// <summary>
		/// Persisted by saveSettings and restored by loadSettings, together with the token, secret,
		/// user ID and screen name below.
		/// </summary>
		public bool accessGranted { get; set; }
		public string consumerKey;
		public string consumerSecret;
		public string oauthToken { get; set; }
		public string oauthTokenSecret { get; set; }
		public string userID { get; set; }
		public string screenName { get; set; }
		/// <summary>
		/// Human-readable outcome of the last sign-in attempt, such as "Access granted" or "Step 1
		/// failed"; it is never persisted.
		/// </summary>
		public string status { get; set; }

		/// <summary>
		/// Sent as oauth_callback in step 1 and also handed to the web view as the redirect URL it
		/// watches for in step 2.
		/// </summary>
		private string _callbackUrl;

		// URL for updating the user's status
		const string _updateStatusUrl = "https://api.twitter.com/1.1/statuses/update.json";

		
		/// <summary>
		/// Loads any previously stored credentials, so accessGranted and the tokens survive an app
		/// restart without signing in again.
		/// </summary>
		public Twitter( string consumerKey, string consumerSecret, string callbackUrl )
		{
			this.consumerKey = consumerKey;
			this.consumerSecret = consumerSecret;
			_callbackUrl = callbackUrl;

			loadSettings();
		}


		public async Task<bool> gainAccessToTwitter()
		{
			// Clearing first means a failed attempt leaves empty credentials in storage. It also
			// makes oauthTokenSecret empty while PostData signs steps 1 and 3.
			resetSettings();
			status = "Authorizing";

			
			// Step 1: Get request token
			Log.logHigh( "------ fetching request token" );
			var result = await fetchRequestToken();
			Log.logHigh( "------ request token: " + result.rawResponseString );
			// Step 2 needs oauth_token from the parsed response; any other outcome saves the
			// cleared settings with an explanatory status.
			if( result.status != TwitterPostResults.RequestStatus.Success || !result.dictionary.ContainsKey( "oauth_token" ) )
			{
				Log.logHigh( "------ request token retrieval failed" );
				status = string.IsNullOrEmpty( result.description ) ? "Step 1 failed" : result.description;
				saveSettings();
				return false;
			}


			// Step 2: Perform log in via a web view
			Log.logHigh( "+++++ starting login" );
			var webResult = await internalLogin( result.dictionary["oauth_token"], _callbackUrl );
			if( webResult.status != TwitterPostResults.RequestStatus.Success || !webResult.dictionary.ContainsKey( "oauth_token" ) || !webResult.dictionary.ContainsKey( "oauth_verifier" ) )
			{
				Log.logHigh( "+++++ login failed" );

				// On cancel the status is left as "Authorizing" and settings are reloaded. Because
				// resetSettings already saved cleared values, this reloads those empty
				// credentials.
				if( webResult.status == TwitterPostResults.RequestStatus.Canceled )
				{
					loadSettings();
				}
				else if( webResult.dictionary != null && webResult.dictionary.ContainsKey( "denied" ) )
				{
					status = "Denied by user";
					saveSettings();
				}
				else
				{
					status = string.IsNullOrEmpty( webResult.description ) ? "Step 2 failed" : webResult.description;
					saveSettings();
				}

				return false;
			}


			Log.logHigh( "+++++ login succeeded. about to exchange for an access token" );
			// Uses the token and verifier returned by the web view rather than the step-1 token.
			var accessTokenResult = await exchangeForAccessToken( webResult.dictionary["oauth_token"], webResult.dictionary["oauth_verifier"] );
			// All four keys are required, because each one is copied into a property below.
			if( accessTokenResult.status != TwitterPostResults.RequestStatus.Success || !accessTokenResult.dictionary.ContainsKey( "oauth_token" ) || !accessTokenResult.dictionary.ContainsKey( "oauth_token_secret" ) || !accessTokenResult.dictionary.ContainsKey( "user_id" ) || !accessTokenResult.dictionary.ContainsKey( "screen_name" ) )
			{
				Log.logHigh( "+++++ failed to exchange for access token" );
				status = string.IsNullOrEmpty( accessTokenResult.description ) ? "Step 3 failed" : accessTokenResult.description;
				saveSettings();
				return false;
			}


			Log.logHigh( "+++++ we logged in. woot!" );
			oauthToken = accessTokenResult.dictionary["oauth_token"];
			oauthTokenSecret = accessTokenResult.dictionary["oauth_token_secret"];
			userID = accessTokenResult.dictionary["user_id"];
			screenName = accessTokenResult.dictionary["screen_name"];
			accessGranted = true;
			status = "Access granted";
			saveSettings();

			return true;
		}


		/// <summary>
		/// Unix time in whole seconds. Math.Round uses banker's rounding, so 100.5 gives "100" and
		/// 101.5 gives "102".
		/// </summary>
		string generateSinceEpoch()
		{
			var epoch = (DateTime.UtcNow - new DateTime( 1970, 1, 1, 0, 0, 0, 0 ));
			return Math.Round(epoch.TotalSeconds).ToString();
		}


		/// <summary>
		/// The int random value and the long tick count are summed as a long. For example, random 5
		/// and ticks 1000 give the decimal string "1005".
		/// </summary>
		string generateNonce()
		{
			var random = _rand.Next( int.MaxValue );
			var ticks = DateTime.Now.Ticks;
			var nonce = random + ticks;
			return nonce.ToString();
		}


		/// <summary>
		/// Step 1: get request token
		/// </summary>
		/// <returns>The request token.</returns>
		async Task<TwitterPostResults> fetchRequestToken()
		{
			var parameters = new TwitterDictionary();
			// The callback is percent-escaped here, and PostData escapes the joined parameter
			// string again when it builds the signature base string.
			parameters.Add( "oauth_callback", Uri.EscapeDataString( _callbackUrl ) );
			// Keys are added in alphabetical order, matching the sorted parameter order that OAuth
			// signature base strings use.
			parameters.Add( "oauth_consumer_key", consumerKey );
			parameters.Add( "oauth_nonce", generateNonce() );
			parameters.Add( "oauth_signature_method", _signatureMethod );
			parameters.Add( "oauth_timestamp", generateSinceEpoch() );
			parameters.Add( "oauth_version", _oauthVersion );
			
			return await PostData( _requestTokenUrl, parameters );
		}


		/// <summary>
		/// Any exception from building or running the web view becomes an Error result whose
		/// description carries the exception text. That result has no dictionary.
		/// </summary>
		static async Task<TwitterPostResults> internalLogin( string requestToken, string callbackUri )
		{
			var authenticationUrl = _authorizeUrl + "?oauth_token=" + requestToken;

			Log.logHigh( "in internalLogin prepping web view" );

			try
			{
				var webViewAuthenticator = new WebViewAuthenticator( new Uri( authenticationUrl ), WebViewAuthenticator.AuthenticatorType.Twitter );
				webViewAuthenticator.twitterRedirectUrl = callbackUri;

				Log.logHigh( "about to await the loginToTwitter result" );
				return await webViewAuthenticator.loginToTwitter();
			}
			catch( Exception e )
			{
				Log.log( "Error authenticating: " + e );
				return new TwitterPostResults() { status = TwitterPostResults.RequestStatus.Error, description = "Exception authenticating: " + e, rawResponseString = e.Message };
			}
		}


		/// <summary>
		/// Step 3. Takes the request token, and the verifier left by Twitter to exchange into an oauth
		///         access token and oauth token secret that will be used by subsequent functions/methods.
		/// </summary>
		/// <returns>The access token.</returns>
		/// <param name="oauthToken">Oauth token.</param>
		/// <param name="oauthVerifier">Oauth verifier.</param>
		async Task<TwitterPostResults> exchangeForAccessToken( string oauthToken, string oauthVerifier )
		{
			// first set of params for the oauth request
			var parameters = new TwitterDictionary();
			parameters.Add( "oauth_consumer_key", consumerKey );
			parameters.Add( "oauth_nonce", generateNonce() );
			parameters.Add( "oauth_signature_method", _signatureMethod );
			parameters.Add( "oauth_timestamp", generateSinceEpoch() );
			parameters.Add( "oauth_token", oauthToken );
			parameters.Add( "oauth_version", _oauthVersion );


			// this is the only param added to the request
			var requestParams = new TwitterDictionary();
			// The verifier is the only parameter sent in the request body. PostData still folds it
			// into the signed parameter set, separately from the header parameters.
			requestParams.Add( "oauth_verifier", Uri.EscapeDataString( oauthVerifier ) );


			return await PostData( _accessTokenUrl, parameters, requestParams );
		}


		#region XAuth OBO authentication

		public async Task<TwitterPostResults> performRequest( string path, string method, Dictionary<string,string> parameters )
		{
			try
			{
				if( path.StartsWith( "/" ) )
					path = path.Substring( 1 );

				if( !path.StartsWith( "1.1/" ) )
					path = "1.1/" + path;

				path = "/" + path;
				var requestUrl = "https://api.twitter.com" + path + ".json";

				// The comparison ignores case, and any method other than "post" is sent as a GET
				// with the parameters in the query string.
				if( method.ToLower() == "post" )
				{
					var content = new List<KeyValuePair<string,string>>();

					if( parameters != null && parameters.Count > 0 )
					{
						foreach( var param in parameters )
							content.Add( new KeyValuePair<string, string>( param.Key, param.Value ) );
					}

					Log.logHigh( "-----++++++++++++++ POST url: {0}", requestUrl );
					return await performPost( requestUrl, content );
				}

				
				if( parameters != null && parameters.Count > 0 )
				{
					var dictionary = new TwitterDictionary();
					dictionary.Add( parameters, false );
					requestUrl += "?" + dictionary.ToQuerystring();
				}

				Log.logHigh( "-----++++++++++++++ GET url: {0}", requestUrl );
				return await performGet( requestUrl );
			}
			catch( Exception e )
			{
				Log.logHigh( "+++++-------========== something bad happened performing the request: {0}", e );
				// Exceptions are returned rather than thrown; rawResponseString is "{}" so callers
				// that parse it as JSON get an empty object.
				return new TwitterPostResults() { status = TwitterPostResults.RequestStatus.Error, description = e.Message, rawResponseString = "{}" };
			}
		}


		/// <summary>
		/// The same key/value list becomes the form body and is also given to OAuthMessageHandler.
		/// The result reflects only the HTTP status code, and no dictionary is filled in.
		/// </summary>
		public async Task<TwitterPostResults> performPost( string url, List<KeyValuePair<string,string>> postData )
		{
			var content = new FormUrlEncodedContent( postData );
			var client = new HttpClient( new OAuthMessageHandler( new HttpClientHandler(), postData ) );
			var result = await client.PostAsync( url, content );
			var rawJson = await result.Content.ReadAsStringAsync();
			if( result.IsSuccessStatusCode )
				return new TwitterPostResults() { status = TwitterPostResults.RequestStatus.Success, rawResponseString = rawJson };
			return new TwitterPostResults() { status = TwitterPostResults.RequestStatus.Error, rawResponseString = rawJson };
		}


		/// <summary>
		/// Bridges the callback-based TweetWithMedia into a Task through a TaskCompletionSource;
		/// each branch of the callback calls SetResult exactly once. The image is always labelled
		/// as PNG.
		/// </summary>
		public async Task<TwitterPostResults> performImagePost( string status, byte[] imageData )
		{
			var tsc = new TaskCompletionSource<TwitterPostResults>();
			
			var authorizer = new SingleUserAuthorizer();
			authorizer.Credentials = new InMemoryCredentials()
			{ 
				ConsumerKey = consumerKey,
				ConsumerSecret = consumerSecret,
				AccessToken = oauthTokenSecret,
				OAuthToken = oauthToken,
				ScreenName = screenName,
				UserId = userID
			};

			var context = new TwitterContext( authorizer );
			
			// make the booty call!
			var media = new List<Media>();
			media.Add( new Media { ContentType = MediaContentType.Png, Data = imageData } );
			// The caller's await completes only when this callback runs.
			context.TweetWithMedia( status, false, -1m, -1m, null, false, media, response => 
			{
				try
				{
					if( response.Status == TwitterErrorStatus.Success )
					{
						tsc.SetResult( new TwitterPostResults { status = TwitterPostResults.RequestStatus.Success, rawResponseString = response.rawJson } );
					}
					else
					{
						Log.log( "------------------- image post FAILURE: {0}", response.Exception );
						tsc.SetResult( new TwitterPostResults { status = TwitterPostResults.RequestStatus.Error, rawResponseString = "{}", description = response.Exception.Message } );
					}
				}
				catch( Exception e )
				{
					Log.log( "-------------------- image post EXCEPTION: " + e );
					tsc.SetResult( new TwitterPostResults { status = TwitterPostResults.RequestStatus.Error, rawResponseString = "{}", description = e.Message } );
				}
			});
			
			return await tsc.Task;
		}


		/// <summary>
		/// Same success rule as performPost: the HTTP status decides Success or Error, and the body
		/// is returned raw.
		/// </summary>
		public async Task<TwitterPostResults> performGet( string url )
		{
			var client = new HttpClient( new OAuthMessageHandler( new HttpClientHandler() ) );
			var result = await client.GetAsync( url );
			var rawJson = await result.Content.ReadAsStringAsync();
			
			if( result.IsSuccessStatusCode )
				return new TwitterPostResults() { status = TwitterPostResults.RequestStatus.Success, rawResponseString = rawJson };
			return new TwitterPostResults() { status = TwitterPostResults.RequestStatus.Error, rawResponseString = rawJson };
		}

		#endregion


		#region Security

		/// <summary>
		/// The key and message are UTF-8 encoded. The 20-byte SHA-1 MAC is returned as Base64,
		/// always 28 characters ending in one "=".
		/// </summary>
		public static string GetDigitalSignature( string message, string key )
		{
			var hmac = new HMACSHA1();
			hmac.Key = Encoding.UTF8.GetBytes( key );
			var messageBytes = Encoding.UTF8.GetBytes( message );
			var hash = hmac.ComputeHash( messageBytes );
			return Convert.ToBase64String( hash );
		}


		/// <summary>
		/// Request parameters are merged into a copy, so headerDictionary itself never contains
		/// them. oauth_signature is added only after signing, keeping it out of its own base
		/// string.
		/// </summary>
		async Task<TwitterPostResults> PostData( string url, TwitterDictionary headerDictionary, TwitterDictionary requestDictionary = null )
		{
			// add the request parameters, unescaped, to the set used for the signature
			TwitterDictionary tempDictionary = new TwitterDictionary( headerDictionary );
			tempDictionary.Add( requestDictionary, false );

			// Construct digital signature
			var messageToSign = "POST&" + Uri.EscapeDataString( url ) + "&" + Uri.EscapeDataString( tempDictionary.ToStringA() );
			// During sign-in oauthTokenSecret is empty, so a consumer secret "abc" gives the key
			// "abc&".
			var digitalSignature = GetDigitalSignature( messageToSign, consumerSecret + "&" + oauthTokenSecret );
			headerDictionary.Add( "oauth_signature", Uri.EscapeDataString( digitalSignature ) );

			// Add headers
			var headers = "OAuth " + headerDictionary.ToStringQ();

			Log.logHigh( "+++++++++++++++++++++++ access: {0}", oauthToken );
			Log.logHigh( "++++++++++++++++++ signatureBase: \n{0}\n", messageToSign );
			Log.logHigh( "++++++++++++++++++ signature: \n{0}\n", digitalSignature );
			Log.logHigh( "++++++++++++++++++ headers: \n\n{0}\n", headers );

			// With no request parameters an empty string is passed, so an empty form body is still
			// attached rather than none.
			return await PostData( url, headers, requestDictionary == null ? string.Empty : requestDictionary.ToString() );
		}


		/// <summary>
		/// Content stays null only when requestData is null. The Authorization value is added
		/// unvalidated as a default header of a fresh client.
		/// </summary>
		async Task<TwitterPostResults> PostData( string url, string headers, string requestData = null )
		{
			Log.logHigh( "------ fetching POSTDATA to url: " + url );
			Log.logHigh( "------ fetching POSTDATA with data: " + requestData );

			HttpContent content = null;
			if( requestData != null )
				content = new StringContent( requestData, Encoding.UTF8, "application/x-www-form-urlencoded" );

			var client = new HttpClient( new HttpClientHandler() );
			client.DefaultRequestHeaders.Add( "Authorization", headers );
			var result = await client.PostAsync( url, content );
			var rawJson = await result.Content.ReadAsStringAsync();

			Log.logHigh( "------ response status: " + result.StatusCode );
			Log.logHigh( "------ fetched data: " + rawJson );

			// The body is parsed into a dictionary on both success and failure, so callers can
			// inspect keys such as "oauth_token" in either case.
			if( result.IsSuccessStatusCode )
				return new TwitterPostResults() { status = TwitterPostResults.RequestStatus.Success, dictionary = new TwitterDictionary( rawJson ), rawResponseString = rawJson };

			return new TwitterPostResults() { status = TwitterPostResults.RequestStatus.Error, dictionary = new TwitterDictionary( rawJson ), rawResponseString = rawJson };
		}

		#endregion


		#region Preferences and Settings

		/// <summary>
		/// Each name is stored under a "Twitter" prefix, for example "TwitterOauthToken".
		/// </summary>
		void loadSettings()
		{
			accessGranted = loadSetting( "AccessGranted", false );
			oauthToken = loadSetting( "OauthToken", string.Empty );
			oauthTokenSecret = loadSetting( "OauthTokenSecret", string.Empty );
			userID = loadSetting( "UserID", string.Empty );
			screenName = loadSetting( "ScreenName", string.Empty );
		}


		/// <summary>
		/// The status property is not among the saved values.
		/// </summary>
		void saveSettings()
		{
			saveSetting( "AccessGranted", accessGranted.ToString() );
			saveSetting( "OauthToken", oauthToken );
			saveSetting( "OauthTokenSecret", oauthTokenSecret );
			saveSetting( "UserID", userID );
			saveSetting( "ScreenName", screenName );
		}


		/// <summary>
		/// Used at the start of every sign-in attempt and available to callers for signing out; the
		/// empty values are written to storage immediately.
		/// </summary>
		public void resetSettings()
		{
			accessGranted = false;
			oauthToken = string.Empty;
			oauthTokenSecret = string.Empty;
			userID = string.Empty;
			screenName = string.Empty;

			saveSettings();
		}


		/// <summary>
		/// saveSettings stores the flag as "True" or "False", which TryParse reads back. A missing
		/// or unparsable value yields the default.
		/// </summary>
		bool loadSetting( string name, bool defaultValue )
		{
			var settings = IsolatedStorageSettings.ApplicationSettings;
			bool result;
			if( settings.Contains( "Twitter" + name ) && bool.TryParse( settings["Twitter" + name].ToString(), out result ) )
				return result;

			return defaultValue;
		}


		/// <summary>
		/// Any stored object is returned via ToString; only a missing key yields the default.
		/// </summary>
		string loadSetting( string name, string defaultValue )
		{
			var settings = IsolatedStorageSettings.ApplicationSettings;
			if( settings.Contains( "Twitter" + name ) )
				return settings["Twitter" + name].ToString();

			return defaultValue;
		}


		/// <summary>
		/// Save runs on every call, so one saveSettings writes storage five times.
		/// </summary>
		void saveSetting( string key, string value )
		{
			var settings = IsolatedStorageSettings.ApplicationSettings;
			settings["Twitter" + key] = value;
			settings.Save();
		}

		#endregion
	}
}
