/*
 * Wraps a named push notification channel and re-raises its events in simpler shapes. openChannel
 * finds or creates the channel and hooks the five private handlers, which turn each channel
 * callback into a string or dictionary and raise the matching public static event. closeChannel
 * finds the channel by name and closes it. The static Native, Add, Remove and Invoke methods read
 * their inputs from an array of 8-byte slots: delegates and event args arrive as GC handles
 * resolved through GCHandledObjects, and strings arrive as pointers to UTF-16 text. The public
 * events are shared static state, so every subscriber hears from every channel that openChannel
 * has hooked.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Info;
using System.Collections.Generic;
using System.Diagnostics;
using P31WinPhoneHelpers;
using WinRTBridge;

namespace Prime31.WinPhoneEssentials
{
	/// <summary>
	/// Every member is static, so all opened channels feed the same five events.
	/// </summary>
	public static class Push
	{
		#region events
		// Triggered when the channel URI is obtained. Handler=Action<string> channeluri
		public static event Action<string> channelUriUpdatedEvent;
		
		// Triggered when the channel status changes. Handler=Action<string> status
		public static event Action<string> connectionStatusChangedEvent;
		
		// Triggered when the shell toast notification is received. Handler=Action<IDictionary<string,string>> notification.Collection
		public static event Action<IDictionary<string,string>> shellToastNotificationReceivedEvent;
		
		// Triggered when raw notification sent to the channel is received. Handler=Action<string> notification.Body
		public static event Action<string> httpNotificationReceivedEvent;
		
		// Triggered when there is an error. Handler=Action<Dictionary<string,object>> [ErrorAdditionalData, ErrorCode, ErrorType, Message]
		public static event Action<Dictionary<string,object>> errorOccurredEvent;
		#endregion

		public static string uriUsedToOpenApplication;

		#region simplified API

		/// <summary>
		/// Finds the push channel with the given name, creating and opening it if it does not exist, and binds to its events
		/// </summary>
		/// <param name="channelName">Channel name.</param>
		public static void openChannel( string channelName )
		{
			// Any exception from Find, the constructor, Open or the bindings is caught and only
			// written to debug output, so the caller never learns of a failure, and some handlers
			// may already be attached when it happens.
			try
			{
				var pushChannel = HttpNotificationChannel.Find( channelName );
				Debug.WriteLine( "searching for push channel via Find. found: " + pushChannel );

				// Null means no channel with this name exists yet.
				if( pushChannel == null )
				{
					Debug.WriteLine( "push channel was null so we are going to create a new one" );

					// Channel does not exist, we create a new one
					pushChannel = new HttpNotificationChannel( channelName );

					// Bind to events
					pushChannel.ChannelUriUpdated += pushChannel_ChannelUriUpdated;
					pushChannel.ConnectionStatusChanged += pushChannel_ConnectionStatusChanged;
					pushChannel.ErrorOccurred += pushChannel_ErrorOccurred;
					pushChannel.ShellToastNotificationReceived += pushChannel_ShellToastNotificationReceived;
					pushChannel.HttpNotificationReceived += pushChannel_HttpNotificationReceived;
					
					// The handlers are attached before Open, so the URI the new channel reports
					// after opening reaches channelUriUpdatedEvent.
					pushChannel.Open();
					// Only a newly created channel is bound to shell toast and tile here; a
					// channel returned by Find is not bound again.
					pushChannel.BindToShellToast();
					pushChannel.BindToShellTile();
				}
				else
				{
					// We bind to the events, first dropping the handlers an earlier call bound, so
					// opening the same channel twice still makes each event fire once.
					pushChannel.ChannelUriUpdated -= pushChannel_ChannelUriUpdated;
					pushChannel.ConnectionStatusChanged -= pushChannel_ConnectionStatusChanged;
					pushChannel.ErrorOccurred -= pushChannel_ErrorOccurred;
					pushChannel.ShellToastNotificationReceived -= pushChannel_ShellToastNotificationReceived;
					pushChannel.HttpNotificationReceived -= pushChannel_HttpNotificationReceived;
					pushChannel.ChannelUriUpdated += pushChannel_ChannelUriUpdated;
					// channelUriUpdatedEvent is not raised for an existing channel, and its current
					// URI only goes to debug output.
					pushChannel.ConnectionStatusChanged += pushChannel_ConnectionStatusChanged;
					pushChannel.ErrorOccurred += pushChannel_ErrorOccurred;
					pushChannel.ShellToastNotificationReceived += pushChannel_ShellToastNotificationReceived;
					pushChannel.HttpNotificationReceived += pushChannel_HttpNotificationReceived;

					// Display the URI for testing purposes
					Debug.WriteLine( pushChannel.ChannelUri );
				}
			}
			catch( Exception ex )
			{
				Debug.WriteLine( "Exception opening push channel: " + ex );
			}
		}
		
		
		/// <summary>
		/// Closing a name that has no channel is a no-op, and exceptions are swallowed just as in
		/// openChannel.
		/// </summary>
		public static void closeChannel( string channelName )
		{
			try
			{
				var pushChannel = HttpNotificationChannel.Find( channelName );
				Debug.WriteLine( "searching for push channel via Find. found: " + pushChannel );

				if( pushChannel == null )
				{
					Debug.WriteLine( "push channel was null so we are aborting" );
					return;
				}

				pushChannel.Close();
			}
			catch( Exception ex )
			{
				Debug.WriteLine( "Exception closing push channel: " + ex );
			}
		}
		
		#endregion
		
		/// <summary>
		/// Reads the whole raw payload as text. If the read throws, message stays empty and the
		/// event is still raised with an empty string.
		/// </summary>
		static void pushChannel_HttpNotificationReceived( object sender, HttpNotificationEventArgs e )
		{
			string message = string.Empty;
			
			try
			{
				// Create a new stream reader using the BODY of the payload
				using( StreamReader streamReader = new StreamReader( e.Notification.Body ) )
				{
					// Read the body of the push notification into a string variable
					message = streamReader.ReadToEnd();
				}
			}
			catch( Exception ex )
			{
				Debug.WriteLine( "exception getting raw notification body: " + ex );
			}
			
			
			Debug.WriteLine( "httpNotificationReceived: " + message );

			if( httpNotificationReceivedEvent != null )
				httpNotificationReceivedEvent( message );
		}

		
		/// <summary>
		/// Subscribers receive the same dictionary object the channel supplied; the JSON form is
		/// used only for the debug line.
		/// </summary>
		static void pushChannel_ShellToastNotificationReceived( object sender, NotificationEventArgs e )
		{
			Debug.WriteLine( "shellToastNotificationReceived: " + SimpleJson.SerializeObject( e.Collection ) );
			
			if( shellToastNotificationReceivedEvent != null )
				shellToastNotificationReceivedEvent( e.Collection );
		}

		
		/// <summary>
		/// Flattens the error into a dictionary with exactly four keys. ErrorType becomes its enum
		/// name as a string, while the other three values are passed as they are.
		/// </summary>
		static void pushChannel_ErrorOccurred( object sender, NotificationChannelErrorEventArgs e )
		{
			var dict = new Dictionary<string,object>();
			dict.Add( "ErrorAdditionalData", e.ErrorAdditionalData );
			dict.Add( "ErrorCode", e.ErrorCode );
			dict.Add( "ErrorType", e.ErrorType.ToString() );
			dict.Add( "Message", e.Message );
			
			Debug.WriteLine( "errorOccurred: " + e );

			if( errorOccurredEvent != null )
				errorOccurredEvent( dict );
		}

		
		/// <summary>
		/// Subscribers get the lower-cased enum name, for example Connected becomes "connected".
		/// </summary>
		static void pushChannel_ConnectionStatusChanged( object sender, NotificationChannelConnectionEventArgs e )
		{
			Debug.WriteLine( "connectionStatusChanged: " + e.ConnectionStatus );

			if( connectionStatusChangedEvent != null )
				connectionStatusChangedEvent( e.ConnectionStatus.ToString().ToLower() );
		}


		/// <summary>
		/// The URI is passed on in its string form.
		/// </summary>
		static void pushChannel_ChannelUriUpdated( object sender, NotificationChannelUriEventArgs e )
		{
			Debug.WriteLine( "channelUriUpdated: " + e.ChannelUri );
			
			if( channelUriUpdatedEvent != null )
				channelUriUpdatedEvent( e.ChannelUri.ToString() );
		}



		/// <summary>
		/// args[0] holds a GC handle to the delegate, and instance is not read. A delegate of
		/// another type makes the cast throw InvalidCastException. Each Add and Remove method here
		/// returns -1 whatever happens.
		/// </summary>
		public static unsafe long AddChannelUriUpdatedHandler( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.channelUriUpdatedEvent += (Action<string>) GCHandledObjects.GCHandleToObject( *args );
			return -1;
		}


		public static unsafe long AddConnectionStatusChangedHandler( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.connectionStatusChangedEvent += (Action<string>) GCHandledObjects.GCHandleToObject( *args );
			return -1;
		}


		public static unsafe long AddErrorOccurredHandler( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.errorOccurredEvent += (Action<Dictionary<string, object>>) GCHandledObjects.GCHandleToObject( *args );
			return -1;
		}


		public static unsafe long AddHttpNotificationReceivedHandler( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.httpNotificationReceivedEvent += (Action<string>) GCHandledObjects.GCHandleToObject( *args );
			return -1;
		}


		public static unsafe long AddShellToastNotificationReceivedHandler( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.shellToastNotificationReceivedEvent += (Action<IDictionary<string, string>>) GCHandledObjects.GCHandleToObject( *args );
			return -1;
		}


		/// <summary>
		/// args[0] is read as a pointer to a null-terminated UTF-16 name; a zero pointer yields a
		/// null name.
		/// </summary>
		public static unsafe long CloseChannelNative( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.closeChannel( System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) args ) );
			return -1;
		}


		/// <summary>
		/// Uses the same slot layout as CloseChannelNative.
		/// </summary>
		public static unsafe long OpenChannelNative( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.openChannel( System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) args ) );
			return -1;
		}


		/// <summary>
		/// args[0] is the sender handle and args[1] the event args handle. This calls the private
		/// handler directly, so the public event fires without any notification from a real
		/// channel.
		/// </summary>
		public static unsafe long InvokeChannelUriUpdated( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.pushChannel_ChannelUriUpdated( GCHandledObjects.GCHandleToObject( *args ), (NotificationChannelUriEventArgs) GCHandledObjects.GCHandleToObject( args[1] ) );
			return -1;
		}


		public static unsafe long InvokeConnectionStatusChanged( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.pushChannel_ConnectionStatusChanged( GCHandledObjects.GCHandleToObject( *args ), (NotificationChannelConnectionEventArgs) GCHandledObjects.GCHandleToObject( args[1] ) );
			return -1;
		}


		/// <summary>
		/// Raises errorOccurredEvent with the four-key dictionary built from the passed args.
		/// </summary>
		public static unsafe long InvokeErrorOccurred( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.pushChannel_ErrorOccurred( GCHandledObjects.GCHandleToObject( *args ), (NotificationChannelErrorEventArgs) GCHandledObjects.GCHandleToObject( args[1] ) );
			return -1;
		}


		public static unsafe long InvokeHttpNotificationReceived( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.pushChannel_HttpNotificationReceived( GCHandledObjects.GCHandleToObject( *args ), (HttpNotificationEventArgs) GCHandledObjects.GCHandleToObject( args[1] ) );
			return -1;
		}


		public static unsafe long InvokeShellToastNotificationReceived( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.pushChannel_ShellToastNotificationReceived( GCHandledObjects.GCHandleToObject( *args ), (NotificationEventArgs) GCHandledObjects.GCHandleToObject( args[1] ) );
			return -1;
		}


		/// <summary>
		/// Removal matches by delegate equality, so the handle must resolve to a delegate equal to
		/// one that was added; an unmatched delegate leaves the event unchanged.
		/// </summary>
		public static unsafe long RemoveChannelUriUpdatedHandler( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.channelUriUpdatedEvent -= (Action<string>) GCHandledObjects.GCHandleToObject( *args );
			return -1;
		}


		public static unsafe long RemoveConnectionStatusChangedHandler( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.connectionStatusChangedEvent -= (Action<string>) GCHandledObjects.GCHandleToObject( *args );
			return -1;
		}


		public static unsafe long RemoveErrorOccurredHandler( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.errorOccurredEvent -= (Action<Dictionary<string, object>>) GCHandledObjects.GCHandleToObject( *args );
			return -1;
		}


		public static unsafe long RemoveHttpNotificationReceivedHandler( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.httpNotificationReceivedEvent -= (Action<string>) GCHandledObjects.GCHandleToObject( *args );
			return -1;
		}


		public static unsafe long RemoveShellToastNotificationReceivedHandler( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Push.shellToastNotificationReceivedEvent -= (Action<IDictionary<string, string>>) GCHandledObjects.GCHandleToObject( *args );
			return -1;
		}

	}
}
