using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using P31WinPhoneHelpers;


namespace Prime31.WinPhoneSocialNetworking
{
	public static partial class FacebookAccess
	{
		/// <summary>
		/// Tells the Graph API that the app uses this plugin. Nothing awaits the result, so any
		/// failure is logged and dropped.
		/// </summary>
		static async Task publishPluginUsageAsync()
		{
			try
			{
				var parameters = new Dictionary<string,object>
				{
					{ "event", "CUSTOM_APP_EVENTS" },
					{ "custom_events", "[{\"_eventName\":\"fb_sdk_plugin_usage\",\"plugin\":\"WinPhoneSocialNetworking\"}]" }
				};
				await _facebook.PostTaskAsync( _facebook.AppId + "/activities", parameters );
			}
			catch( Exception e )
			{
				Log.log( "failed to publish plugin usage: " + e.Message );
			}
		}
	}
}
