/*
 * Stores a Facebook access token in isolated storage settings and copies it into a shared
 * FacebookClient and, through reflection, into a Unity-side Facebook instance. Login runs on the
 * UI thread. It builds a login URL and shows a web view, trades any returned code for a token over
 * HTTP, then saves the token before calling back. Dialogs and Graph GET/POST/DELETE requests also
 * start on the UI thread, and their completions are posted back to that thread's context. Errors
 * raised through the client's completed events are kept in lastErrorMessage. The bridge methods at
 * the end unpack pointer arguments and GC handles so native callers can reach each operation.
 */
using Facebook;
using P31WinPhoneHelpers;
using Prime31.WinPhoneSocialNetworking;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WinRTBridge;

namespace Prime31.WinPhoneSocialNetworking
{
	public static partial class FacebookAccess
	{
		/// <summary>
		/// Shared client whose AccessToken the constructor, login and logout keep in step with the
		/// stored token; the accessToken setter alone does not update it.
		/// </summary>
		internal static FacebookClient _facebook;
		static string _accessTokenKey = "FBAccessTokenKey";


		#region Properties

		public static string accessToken
		{
			get
			{
				string token;
				// Returns null when no token was ever stored or after logout removed the key.
				if( IsolatedStorageSettings.ApplicationSettings.TryGetValue( _accessTokenKey, out token ) )
					return token;
				return null;
			}

			// Each assignment calls Save, so it writes the settings to storage. Assigning null
			// when the key is absent takes the else branch and stores null, which the getter also
			// returns as null.
			set
			{
				// remove the stored token when clearing it
				if( value == null && IsolatedStorageSettings.ApplicationSettings.Contains( _accessTokenKey ) )
					IsolatedStorageSettings.ApplicationSettings.Remove( _accessTokenKey );
				else
					IsolatedStorageSettings.ApplicationSettings[_accessTokenKey] = value;

				IsolatedStorageSettings.ApplicationSettings.Save();
			}
		}


		public static string applicationId
		{
			get { return _facebook.AppId; }
			// Every assignment starts a usage publication, even when the value is unchanged.
			set
			{
				_facebook.AppId = value;
				publishPluginUsage();
			}
		}


		/// <summary>
		/// Only the most recent error is kept; each new one overwrites it.
		/// </summary>
		static string lastErrorMessage { get; set; }

		#endregion


		/// <summary>
		/// Runs before any member is first used. It loads the saved token into the client so a
		/// session from an earlier run carries over, then pushes it to the Unity-side instance. One
		/// handler is attached to all three completed events.
		/// </summary>
		static FacebookAccess()
		{
			_facebook = new FacebookClient();
			_facebook.AccessToken = accessToken;
			updateFacebookInstanceAccessToken();

			var handler = new EventHandler<FacebookApiEventArgs>( onGraphAPICompleted );
			_facebook.GetCompleted += handler;
			_facebook.PostCompleted += handler;
			_facebook.DeleteCompleted += handler;
		}


		static void publishPluginUsage()
		{
			// The returned task is discarded, so the caller does not wait for or observe the
			// publication.
			Task.Factory.StartNew<Task>( publishPluginUsageAsync );
		}


		/// <summary>
		/// Looks up the type by its assembly-qualified name, then its static "instance" property,
		/// then that object's "accessToken" field. If any step finds nothing, it returns silently,
		/// so apps without that type are unaffected. It copies the stored token, not the client's.
		/// </summary>
		static void updateFacebookInstanceAccessToken()
		{
			var facebookType = Type.GetType( "Facebook, Assembly-CSharp-firstpass, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null" );
			if( facebookType == null )
				return;

			var instanceProperty = facebookType.GetRuntimeProperty( "instance" );
			if( instanceProperty == null )
				return;

			var instance = instanceProperty.GetValue( null );
			if( instance == null )
				return;

			var accessTokenField = instance.GetType().GetRuntimeField( "accessToken" );
			if( accessTokenField == null )
				return;

			accessTokenField.SetValue( instance, accessToken );
			Log.log( "------- successfully updated Facebook.instance.accessToken" );
		}


		/// <summary>
		/// Returns at once because the work is queued on the UI thread. The handler later receives
		/// the token and any error.
		/// </summary>
		public static void login( string redirectUrl, string appSecret, string[] permissions, Action<string,Exception> completionHandler )
		{
			UIHelper.runOnUiThread( async () =>
			{
				Log.logHigh( "in internalLogin prepping web view" );
				try
				{
					_facebook.AppId = applicationId;

					// build up the login URL
					var authorizeUri = _facebook.GetLoginUrl( new
					{
						client_id = _facebook.AppId,
						redirect_uri = redirectUrl,
						scope = string.Join( ",", permissions ),
						return_scopes = true,
						display = "popup",
					} );

					Log.log( "SDK wanted login url: " + authorizeUri );
					Log.log( "using login url: " + authorizeUri );

					// clear cookies and call out to the WebView for authentication
					var authenticator = new WebViewAuthenticator( authorizeUri, WebViewAuthenticator.AuthenticatorType.Facebook );
					await authenticator.clearCookies();
					var result = await authenticator.loginToFacebook();

					// got a code back so we need to trade it (along with our app secret) for an access token
					if( result.code != null )
					{
						Log.log( "Facebook returned a code. We need to trade it for an access token" );
						var tradeTokenUri = string.Format( "https://graph.facebook.com/oauth/access_token?client_id={0}&redirect_uri={1}&client_secret={2}&code={3}", _facebook.AppId, redirectUrl, appSecret, result.code );
						var tokenResponse = await performGet( tradeTokenUri );

						// since we didnt use the SDK we have to do the dirty work ourselves and pull the access token out of the string
						if( tokenResponse.StartsWith( "access_token=" ) )
						{
							Log.log( "token fetcher response received" );
							// For "access_token=abc&expires=60", the first '=' is at 12, so start
							// is 13 and '&' is at 16, giving "abc". Without '&', IndexOf returns
							// -1 and the token runs to the end of the string.
							var startIndex = tokenResponse.IndexOf( "=" ) + 1;
							var endIndex = tokenResponse.IndexOf( "&" );
							if( endIndex <= 0 )
								endIndex = tokenResponse.Length;
							result.accessToken = tokenResponse.Substring( startIndex, endIndex - startIndex );
							Log.log( "token fetcher response parsed" );
							Log.log( "token received" );
						}
						else
						{
							result.error = new Exception( "Could not trade code for access token: " + tokenResponse );
						}
					}

					// save and set the access token; a failed or cancelled login keeps the one stored
					if( result.error == null )
					{
						// The order matters: updateFacebookInstanceAccessToken reads the stored
						// property, so the token must be saved before that call.
						FacebookAccess.accessToken = result.accessToken;
						_facebook.AccessToken = result.accessToken;
						FacebookAccess.updateFacebookInstanceAccessToken();
					}
					// The handler receives result.accessToken even when error is set, so callers
					// should check the error first.
					if( completionHandler != null )
						completionHandler( result.accessToken, result.error );
				}
				catch( Exception e )
				{
					// Failures from URL building, the web view or the HTTP trade all end up here
					// with a null token.
					Log.log( "Error authenticating: " + e );
					if( completionHandler != null )
						completionHandler( null, e );
				}
			} );
		}


		/// <summary>
		/// GetStringAsync throws on a non-success status, which login's catch then reports to its
		/// handler.
		/// </summary>
		static async Task<string> performGet( string url )
		{
			var httpClient = new HttpClient();
			return await httpClient.GetStringAsync( url );
		}


		/// <summary>
		/// The stored token is cleared first because updateFacebookInstanceAccessToken copies the
		/// stored value.
		/// </summary>
		public static void logout()
		{
			// clear out the token we were given
			accessToken = null;
			_facebook.AccessToken = null;
			updateFacebookInstanceAccessToken();
		}


		/// <summary>
		/// Checks only that a token is stored, not whether it has expired or been revoked.
		/// </summary>
		public static bool isSessionValid()
		{
			return accessToken != null;
		}


		/// <summary>
		/// Queued on the UI thread. The handler gets the dialog's result string, or null if
		/// anything throws.
		/// </summary>
		public static void showDialog( string dialogType, Dictionary<string, object> parameters, Action<string> completionHandler )
		{
			UIHelper.runOnUiThread( async () =>
			{
				try
				{
					// The same value goes into the dialog URL and to showFacebookDialog, so the
					// two always match.
					var redirectUrl = "https://www.facebook.com/connect/login_success.html";

					// build up the parameters dictionary to pass it to the dialog, as a copy, so the
					// caller's own dictionary can be shown again
					parameters = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>( parameters );
					// If the caller's dictionary already holds one of these keys, Add throws, and the
					// handler receives null.
					parameters.Add( "show_error", true );
					parameters.Add( "sdk", 2 );
					parameters.Add( "display", "popup" );
					parameters.Add( "redirect_uri", redirectUrl );

					// build up the dialog URL
					var uri = _facebook.GetDialogUrl( dialogType, parameters );

					Log.logHigh( "showing dialog: " + uri );

					var authenticator = new WebViewAuthenticator( uri, WebViewAuthenticator.AuthenticatorType.FacebookDialog );
					var result = await authenticator.showFacebookDialog( redirectUrl );

					if( completionHandler != null )
						completionHandler( result );
				}
				catch( Exception e )
				{
					Log.log( "Error showing dialog: " + e );
					if( completionHandler != null )
						completionHandler( null );
				}
			} );
		}


		/// <summary>
		/// The continuation is scheduled on the UI context, captured inside the UI lambda. On
		/// failure, result.Result throws, and the handler gets the exception's Message string
		/// instead of a result object, so callers must tell the two apart by type.
		/// </summary>
		internal static void graphRequestGet( string path, Dictionary<string, object> parameters, Action<object> completionHandler )
		{
			UIHelper.runOnUiThread( () =>
			{
				_facebook.GetTaskAsync( path, parameters )
				.ContinueWith( result =>
				{
					try
					{
						if( completionHandler != null )
							completionHandler( result.Result );
					}
					catch( Exception e )
					{
						if( completionHandler != null )
							completionHandler( e.Message );
					}
				}, TaskScheduler.FromCurrentSynchronizationContext() );
			} );

		}


		/// <summary>
		/// Follows the same pattern as graphRequestGet: a failed post hands the handler a message
		/// string.
		/// </summary>
		internal static void graphRequestPost( string path, Dictionary<string, object> parameters, Action<object> completionHandler )
		{
			UIHelper.runOnUiThread( () =>
			{
				_facebook.PostTaskAsync( path, parameters )
				.ContinueWith( result =>
				{
					try
					{
						if( completionHandler != null )
							completionHandler( result.Result );
					}
					catch( Exception e )
					{
						if( completionHandler != null )
							completionHandler( e.Message );
					}
				}, TaskScheduler.FromCurrentSynchronizationContext() );
			} );

		}


		internal static void graphRequestDelete( string path, Dictionary<string, object> parameters, Action<object> completionHandler )
		{
			UIHelper.runOnUiThread( () =>
			{
				// A default cancellation token is passed, so the delete cannot be cancelled.
				_facebook.DeleteTaskAsync( path, parameters, default( System.Threading.CancellationToken ) )
				.ContinueWith( result =>
				{
					try
					{
						if( completionHandler != null )
							completionHandler( result.Result );
					}
					catch( Exception e )
					{
						if( completionHandler != null )
							completionHandler( e.Message );
					}
				}, TaskScheduler.FromCurrentSynchronizationContext() );
			} );

		}


		/// <summary>
		/// Successful completions are ignored; only errors are logged and recorded.
		/// </summary>
		static void onGraphAPICompleted( object sender, FacebookApiEventArgs evt )
		{
			if( evt.Error != null )
			{
				Log.log( "----- received a Facebook error: {0}", evt.Error );
				lastErrorMessage = evt.Error.Message;
			}
		}


		#region WinRTBridge for Unity

		/// <summary>
		/// Bridge convention: args points to slots holding UTF-16 string pointers or GC handles.
		/// Methods that return nothing give back -1, and those that return a value give back a new
		/// GC handle to it.
		/// </summary>
		public static unsafe Int64 LogoutBridge( long instance, long* args )
		{
			logout();
			return -1;
		}

		public static unsafe Int64 CheckSessionValid( long instance, long* args )
		{
			// The bool result is boxed and returned as a GC handle.
			return GCHandledObjects.ObjectToGCHandle( isSessionValid() );
		}

		public static unsafe Int64 LoginBridge( long instance, long* args )
		{
			// args[2] is read as a pinned array handle, unlike the other object arguments.
			login( Marshal.PtrToStringUni( (IntPtr)args[0] ), Marshal.PtrToStringUni( (IntPtr)args[1] ), (string[])GCHandledObjects.GCHandleToPinnedArrayObject( args[2] ), (Action<string,Exception>)GCHandledObjects.GCHandleToObject( args[3] ) );
			return -1;
		}

		public static unsafe Int64 PerformGetHandle( long instance, long* args )
		{
			// The handle wraps the pending Task, not the response string.
			return GCHandledObjects.ObjectToGCHandle( performGet( Marshal.PtrToStringUni( (IntPtr)args[0] ) ) );
		}

		public static unsafe Int64 PublishPluginUsageBridge( long instance, long* args )
		{
			publishPluginUsage();
			return -1;
		}

		public static unsafe Int64 PublishPluginUsageAsyncHandle( long instance, long* args )
		{
			// Also returns a handle to the Task itself.
			return GCHandledObjects.ObjectToGCHandle( publishPluginUsageAsync() );
		}

		public static unsafe Int64 GetAccessTokenHandle( long instance, long* args )
		{
			return GCHandledObjects.ObjectToGCHandle( accessToken );
		}

		public static unsafe Int64 SetAccessTokenBridge( long instance, long* args )
		{
			// A zero pointer yields null, which clears the stored token like logout does, but
			// leaves the client's token as it was.
			accessToken = Marshal.PtrToStringUni( (IntPtr)args[0] );
			return -1;
		}

		public static unsafe Int64 GetApplicationIdHandle( long instance, long* args )
		{
			return GCHandledObjects.ObjectToGCHandle( applicationId );
		}

		public static unsafe Int64 SetApplicationIdBridge( long instance, long* args )
		{
			// Goes through the property setter, so a usage publication is started.
			applicationId = Marshal.PtrToStringUni( (IntPtr)args[0] );
			return -1;
		}

		public static unsafe Int64 GetLastErrorMessageHandle( long instance, long* args )
		{
			return GCHandledObjects.ObjectToGCHandle( lastErrorMessage );
		}

		public static unsafe Int64 SetLastErrorMessageBridge( long instance, long* args )
		{
			lastErrorMessage = Marshal.PtrToStringUni( (IntPtr)args[0] );
			return -1;
		}

		public static unsafe Int64 RaiseRequestCompleted( long instance, long* args )
		{
			// args[0] is the sender handle and args[1] the event args handle.
			onGraphAPICompleted( GCHandledObjects.GCHandleToObject( args[0] ), (FacebookApiEventArgs)GCHandledObjects.GCHandleToObject( args[1] ) );
			return -1;
		}

		public static unsafe Int64 GetGraphRequest( long instance, long* args )
		{
			graphRequestGet( Marshal.PtrToStringUni( (IntPtr)args[0] ), (Dictionary<string,object>)GCHandledObjects.GCHandleToObject( args[1] ), (Action<object>)GCHandledObjects.GCHandleToObject( args[2] ) );
			return -1;
		}

		public static unsafe Int64 PostGraphRequest( long instance, long* args )
		{
			graphRequestPost( Marshal.PtrToStringUni( (IntPtr)args[0] ), (Dictionary<string,object>)GCHandledObjects.GCHandleToObject( args[1] ), (Action<object>)GCHandledObjects.GCHandleToObject( args[2] ) );
			return -1;
		}

		public static unsafe Int64 DeleteGraphRequest( long instance, long* args )
		{
			graphRequestDelete( Marshal.PtrToStringUni( (IntPtr)args[0] ), (Dictionary<string,object>)GCHandledObjects.GCHandleToObject( args[1] ), (Action<object>)GCHandledObjects.GCHandleToObject( args[2] ) );
			return -1;
		}

		public static unsafe Int64 ShowDialogBridge( long instance, long* args )
		{
			showDialog( Marshal.PtrToStringUni( (IntPtr)args[0] ), (Dictionary<string,object>)GCHandledObjects.GCHandleToObject( args[1] ), (Action<string>)GCHandledObjects.GCHandleToObject( args[2] ) );
			return -1;
		}

		public static unsafe Int64 UpdateAccessTokenBridge( long instance, long* args )
		{
			// Copies the currently stored token to the Unity-side instance again.
			updateFacebookInstanceAccessToken();
			return -1;
		}

		#endregion

	}


}
