/*
 * Shows an embedded web browser over the Unity grid to run a Facebook login, a Facebook dialog or
 * a Twitter login, and turns the browser's navigation events into the result of a task. The
 * constructor adds the browser, starts navigation and hooks the back button. The caller then
 * creates the task for its type with loginToFacebook, showFacebookDialog or loginToTwitter. The
 * Navigated, NavigationFailed and back-button handlers complete that task's source for the current
 * type and tear the browser down, so the matching call must be made before those events arrive.
 */
using JalteVia.WinPhoneSocialNetworking;
using FB = Facebook;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using P31WinPhoneHelpers;


namespace Prime31.WinPhoneSocialNetworking
{
	/// <summary>
	/// On success code and accessToken come from the parsed OAuth result with error null; on cancel
	/// accessToken is null and error holds the reason.
	/// </summary>
	internal class FacebookLoginResult
	{
		public string accessToken;
		public string code;
		public Exception error;
	}
	
	internal class WebViewAuthenticator
	{
		/// <summary>
		/// Selects which completion source the handlers complete and which URL test
		/// browserNavigated applies.
		/// </summary>
		internal enum AuthenticatorType
		{
			Facebook,
			FacebookDialog,
			Twitter
		}
		
		private TaskCompletionSource<TwitterPostResults> _twitterTaskCompletionSource;
		private TaskCompletionSource<FacebookLoginResult> _facebookTaskCompletionSource;
		private TaskCompletionSource<string> _facebookDialogTaskCompletionSource;
		private string _facebookDialogRedirectUrl;
		private WebBrowser _browser;
		private AuthenticatorType _type;

		/// <summary>
		/// In Twitter mode a navigated URL that starts with this value is treated as the login
		/// callback.
		/// </summary>
		public string twitterRedirectUrl = string.Empty;

		internal WebViewAuthenticator( Uri uri, AuthenticatorType type = AuthenticatorType.Facebook )
		{
			_type = type;

			// add the browser to our grid
			var mainGrid = UIHelper.getUnityGrid();
			// The browser is sized to the grid and has script enabled so the login pages can run.
			_browser = new WebBrowser();
			_browser.Navigated += browserNavigated;
			_browser.NavigationFailed += navigationFailed;
			_browser.Width = mainGrid.Width;
			_browser.Height = mainGrid.Height;
			_browser.HorizontalAlignment = HorizontalAlignment.Stretch;
			_browser.VerticalAlignment = VerticalAlignment.Stretch;
			_browser.IsScriptEnabled = true;

			mainGrid.Children.Add( _browser );

			// navigate to the url
			_browser.Navigate( uri );
			Log.logHigh( "authenticator going to use the main url: " + uri );

			// hook into our back button handler so we can dismiss gracefully
			UIHelper.onBackButtonPressedEvent += onBackButtonPressed;
		}


		internal Task clearCookies()
		{
			return _browser.ClearCookiesAsync();
		}


		#region Facebook

		/// <summary>
		/// Only creates a fresh source; its result is set later by browserNavigated,
		/// onBackButtonPressed or navigationFailed.
		/// </summary>
		internal Task<FacebookLoginResult> loginToFacebook()
		{
			_facebookTaskCompletionSource = new TaskCompletionSource<FacebookLoginResult>();
			return _facebookTaskCompletionSource.Task;
		}

		internal Task<string> showFacebookDialog( string redirectUrl )
		{
			// Stored as the prefix browserNavigated matches the dialog's final redirect against.
			_facebookDialogRedirectUrl = redirectUrl;
			_facebookDialogTaskCompletionSource = new TaskCompletionSource<string>();
			return _facebookDialogTaskCompletionSource.Task;
		}

		#endregion


		#region Twitter

		internal Task<TwitterPostResults> loginToTwitter()
		{
			_twitterTaskCompletionSource = new TaskCompletionSource<TwitterPostResults>();
			return _twitterTaskCompletionSource.Task;
		}

		#endregion

			
		/// <summary>
		/// Runs on the UI thread because it changes the visual tree and the back-button event list.
		/// </summary>
		private void teardownWebBrowser()
		{
			UIHelper.runOnUiThread( () =>
			{
				var mainGrid = UIHelper.getUnityGrid();
				mainGrid.Children.Remove( _browser );

				UIHelper.onBackButtonPressedEvent -= onBackButtonPressed;
				_browser = null;

				Log.log( "tearing down web browser and removing from view hierarchy" );
			});
		}


		#region Event handlers

		/// <summary>
		/// A back press completes the task normally rather than faulting it: Facebook gets an error
		/// in the result, the dialog gets a query-like error string, and Twitter gets the Canceled
		/// status.
		/// </summary>
		void onBackButtonPressed()
		{
			if( _type == AuthenticatorType.Facebook )
			{
				// Die, die, die, die...
				var result = new FacebookLoginResult() { accessToken = null, error = new Exception( "User Cancelled via Back Button") };
				_facebookTaskCompletionSource.SetResult( result );
				teardownWebBrowser();
			}
			else if( _type == AuthenticatorType.FacebookDialog )
			{
				// Die, die, die, die..
				_facebookDialogTaskCompletionSource.SetResult( "?error=user canceled" );
				teardownWebBrowser();
			}
			else if( _type == AuthenticatorType.Twitter )
			{
				// Die, die, die, die...
				var twitterResult = new TwitterPostResults{ status = TwitterPostResults.RequestStatus.Canceled };
				_twitterTaskCompletionSource.SetResult( twitterResult );
				teardownWebBrowser();
			}
		}


		void browserNavigated( object sender, System.Windows.Navigation.NavigationEventArgs e )
		{
			Log.log( "authenticator navigated to: " + e.Uri );

			if( _type == AuthenticatorType.Facebook )
			{
				FB.FacebookOAuthResult fbOauthResult;
				// URLs that are not an OAuth callback are ignored, so intermediate login pages
				// leave the task pending.
				if( !FacebookAccess._facebook.TryParseOAuthCallbackUrl( e.Uri, out fbOauthResult ) )
				{
					Log.log( "trying to parse the oath callback for url {0}. found nothing", e.Uri );
					return;
				}

				if( fbOauthResult.IsSuccess )
				{
					Log.logHigh( "authenticator logged user in" );
					_facebookTaskCompletionSource.SetResult( new FacebookLoginResult { code = fbOauthResult.Code, accessToken = fbOauthResult.AccessToken, error = null } );
					teardownWebBrowser();
				}
				else
				{
					// User Cancelled the login
					Log.log( "authenticator failed to log user in. cancelled?" );
					var result = new FacebookLoginResult { accessToken = null, error = new Exception( "User Cancelled" ) };
					_facebookTaskCompletionSource.SetResult( result );
					teardownWebBrowser();
				}
			} // end Facebook
			else if( _type == AuthenticatorType.FacebookDialog )
			{
				if( e.Uri.ToString().StartsWith( _facebookDialogRedirectUrl ) )
				{
					var response = e.Uri.ToString().Replace( _facebookDialogRedirectUrl, string.Empty );
					_facebookDialogTaskCompletionSource.SetResult( response );
					teardownWebBrowser();
				}
				else if( e.Uri.ToString().Contains( "?_rdr" ) )
				{
					// In this case the full URL is returned rather than a stripped suffix.
					_facebookDialogTaskCompletionSource.SetResult( e.Uri.ToString() );
					teardownWebBrowser();
				}
				else if( e.Uri.ToString() == "https://m.facebook.com/dialog/apprequests" )
				{
					_facebookDialogTaskCompletionSource.SetResult( e.Uri.ToString() + "?error=unknown error" );
					teardownWebBrowser();
				}
			}
			else if( _type == AuthenticatorType.Twitter )
			{
                Log.logHigh("--++++ twitter login redirect: " + e.Uri);
				// TwitterDictionary keeps only the text after the last '?', so
				// "...?oauth_token=a&oauth_verifier=b" yields two entries.
				if( ( e.Uri.ToString().Contains( "oauth_token" ) && e.Uri.ToString().Contains( "oauth_verifier" ) ) || e.Uri.ToString().StartsWith( twitterRedirectUrl ) )
				{
					var postResult = new TwitterPostResults{ status = TwitterPostResults.RequestStatus.Success, dictionary = new TwitterDictionary( e.Uri.ToString() ) };

					_twitterTaskCompletionSource.SetResult( postResult );
					teardownWebBrowser();
				}
			}
		}


		void navigationFailed( object sender, System.Windows.Navigation.NavigationFailedEventArgs e )
		{
			// Substitutes an exception when the event carries none, so SetException always gets a
			// non-null value.
			var exception = e.Exception ?? new Exception( "Unknown error navigating to uri: " + e.Uri );  
			if( _type == AuthenticatorType.Facebook )
			{
                _facebookTaskCompletionSource.SetException( exception);
				teardownWebBrowser();
			}
			else if( _type == AuthenticatorType.FacebookDialog )
			{
                _facebookDialogTaskCompletionSource.SetException( exception );
				teardownWebBrowser();
			}
			else if( _type == AuthenticatorType.Twitter )
			{
                // The Twitter task ends faulted here, which the login in TwitterAccess counts as a
                // failed login.
                _twitterTaskCompletionSource.SetException( exception );
				teardownWebBrowser();
			}
		}

		#endregion
		
	}
}
