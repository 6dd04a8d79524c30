/*
 * Opens Windows Phone launcher and chooser tasks for sharing media, links and status, composing
 * SMS and email, Marketplace pages, the browser and picking a photo. Each public method builds its
 * task inside a callback handed to UIHelper.runOnUiThread, and only promptForPhoto reports a
 * result back, through its completion handler. promptForPhoto also re-encodes the chosen photo
 * into isolated storage under a fixed name. The Native methods unpack 8-byte slots holding string
 * pointers or GC handles, call the matching method and return -1.
 * LaunchMarketplaceReviewTaskNative alone shows its task on the calling thread, without
 * runOnUiThread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Tasks;
using P31WinPhoneHelpers;
using System.Diagnostics;
using Microsoft.Phone.Controls;
using System.IO;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using WinRTBridge;


namespace Prime31.WinPhoneEssentials
{
	public static class Sharing
	{
		/// <summary>
		/// Shows the share media popup UI
		/// </summary>
		/// <param name="filePath">File path.</param>
		public static void showShareMediaUI( string filePath )
		{
			Debug.WriteLine( "------ path : " + filePath );
			UIHelper.runOnUiThread( () =>
			{
				var shareMediaTask = new ShareMediaTask { FilePath = filePath };
				shareMediaTask.Show();
			});
		}
		
		
		public static void showSMSComposer( string toPhoneNumber, string message )
		{
			UIHelper.runOnUiThread( () =>
			{
				var smsComposeTask = new SmsComposeTask { To = toPhoneNumber, Body = message };
				smsComposeTask.Show();
			});
		}


		/// <summary>
		/// An empty, relative or malformed link makes the Uri constructor throw UriFormatException
		/// inside the callback rather than in shareLink itself.
		/// </summary>
		public static void shareLink( string link, string title, string message )
		{
			UIHelper.runOnUiThread( () =>
			{
				var shareLinkTask = new ShareLinkTask { Title = title, Message = message, LinkUri = new Uri( link, UriKind.Absolute ) };
				shareLinkTask.Show();
			});
		}

		
		/// <summary>
		/// The parameter order is subject, body, to, bcc, cc, and ShowEmailComposerNative passes
		/// its slots in that order.
		/// </summary>
		public static void showEmailComposer( string subject, string body, string to, string bcc, string cc )
		{
			UIHelper.runOnUiThread( () =>
			{
				var mailTask = new EmailComposeTask { Subject = subject, Body = body, To = to, Cc = cc, Bcc = bcc, };
				mailTask.Show();
			});
		}


		/// <summary>
		/// Built on the first call and reused after that, so repeated calls do not create a new
		/// delegate.
		/// </summary>
		static Action _marketplaceReviewAction;

		public static void showMarketplaceReviewPage()
		{
			if( _marketplaceReviewAction == null )
			{
				_marketplaceReviewAction = delegate()
				{
					var marketPlaceReviewTask = new MarketplaceReviewTask();
					marketPlaceReviewTask.Show();
				};
			}

			UIHelper.runOnUiThread( _marketplaceReviewAction );
		}


		public static void showMarketplaceDetailPage( string contentIdentifier )
		{
			UIHelper.runOnUiThread( () =>
			{
				// The identifier is always looked up as an application.
				var marketplaceDetailTask = new MarketplaceDetailTask { ContentIdentifier = contentIdentifier, ContentType = MarketplaceContentType.Applications };
				marketplaceDetailTask.Show();
			});
		}


		public static void showShareStatusUI( string status )
		{
			UIHelper.runOnUiThread( () =>
			{
				var shareStatusTask = new ShareStatusTask { Status = status };
				shareStatusTask.Show();
			});
		}


		public static void showWebBrowser( string url )
		{
			UIHelper.runOnUiThread( () =>
			{
				// Takes only absolute URLs, and the same Uri rule applies as in shareLink.
				var webBrowserTask = new WebBrowserTask { Uri = new Uri( url, UriKind.Absolute ) };
				webBrowserTask.Show();
			});
		}
		
		
		/// <summary>
		/// completionHandler receives (true, photo bytes) when the task result is OK and (false,
		/// null) for any other result. It runs inside the Completed callback, so it must not be
		/// null.
		/// </summary>
		public static void promptForPhoto( bool showCamera, Action<bool, byte[]> completionHandler )
		{
			UIHelper.runOnUiThread( delegate()
			{
				var photoChooserTask = new PhotoChooserTask
				{
					ShowCamera = showCamera
				};
				
				photoChooserTask.Completed += delegate( object sender, PhotoResult result )
				{
					if( result.TaskResult == TaskResult.OK )
					{
						// The buffer is sized from the stream length, which is cast to int for the
						// read.
						var bytes = new byte[result.ChosenPhoto.Length];
						result.ChosenPhoto.Seek( 0, SeekOrigin.Begin );
						// Wait blocks the Completed callback until the read finishes.
						result.ChosenPhoto.ReadAsync( bytes, 0, (int)result.ChosenPhoto.Length ).Wait();
						Debug.WriteLine( "the chosen image size: " + bytes.Length );

						// The photo is also written under a fixed name, replacing the file from
						// any earlier call. The read left the stream at its end, so it is rewound.
						result.ChosenPhoto.Seek( 0, SeekOrigin.Begin );
						saveImageToIsolatedStorage( result.ChosenPhoto, "promptForPhotoResult.jpg" );
						
						// If saving to isolated storage throws, this line is never reached and the
						// handler is not called.
						completionHandler( true, bytes );
					}
					else
					{
						completionHandler( false, null );
					}
				};
				
				photoChooserTask.Show();
			});
		}
		
		
		/// <summary>
		/// Decodes chosenPhoto as a bitmap and writes it back out as a JPEG of the same pixel size
		/// at quality 100, replacing any file of that name in the app's isolated store. The stream
		/// must be positioned at the start of the image.
		/// </summary>
		static void saveImageToIsolatedStorage( System.IO.Stream chosenPhoto, string fileName )
		{
			Debug.WriteLine( "in saveImageToIsolatedStorage" );

			using( var isoStore = IsolatedStorageFile.GetUserStoreForApplication() )
			{
				// Delete the existing file if it exists.
				Debug.WriteLine( "checking to see if file " + fileName + " exists in isolated storage and deleting it if it does" );
				// Deleting first means the new file never carries leftover bytes from an older,
				// larger image.
				if( isoStore.FileExists( fileName ) )
					isoStore.DeleteFile( fileName );

				// Create the file. It is closed even when decoding or saving throws.
				using( var fileStream = isoStore.CreateFile( fileName ) )
				{
					Debug.WriteLine( "create bitmap" );

					var bmp = new BitmapImage();
					bmp.SetSource( chosenPhoto );

					if( bmp != null )
					{
						Debug.WriteLine( "bitmap successfully created. saving to disk" );

						var bitmap = new WriteableBitmap( bmp );
						// The arguments are the target stream, width, height, orientation 0 and
						// quality 100.
						bitmap.SaveJpeg( fileStream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100 );

						Debug.WriteLine( "save successful" );
					}

					// Close the stream when we're done
					fileStream.Close();
				}
			}
		}


		#region internal

		/// <summary>
		/// Shows the same task as showMarketplaceReviewPage, but on the calling thread with no
		/// runOnUiThread.
		/// </summary>
		static void _showMarketplaceReviewPage()
		{
			var marketPlaceReviewTask = new MarketplaceReviewTask();
			marketPlaceReviewTask.Show();
		}


		public static unsafe long LaunchMarketplaceReviewTaskNative( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Sharing._showMarketplaceReviewPage();
			return -1;
		}


		/// <summary>
		/// args[0] holds a GC handle to the Stream, and args[1] holds a pointer to the UTF-16 file
		/// name.
		/// </summary>
		public static unsafe long SaveImageToIsolatedStorageNative( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Sharing.saveImageToIsolatedStorage( (Stream) GCHandledObjects.GCHandleToObject( *args ), System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) ( args + 1 )  ) );
			return -1;
		}


		public static unsafe long ShareLinkNative( long instance, long* args )
		{
			// The three strings sit in consecutive 8-byte slots: the link at byte 0, the title at
			// byte 8 (args + 1) and the message at byte 16.
			Prime31.WinPhoneEssentials.Sharing.shareLink( System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) args ), System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) ( args + 1 )  ), System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) ( (byte*) args + 16 )  ) );
			return -1;
		}


		public static unsafe long ShowEmailComposerNative( long instance, long* args )
		{
			// The five strings sit at byte offsets 0, 8, 16, 24 and 32, in the order subject,
			// body, to, bcc, cc.
			Prime31.WinPhoneEssentials.Sharing.showEmailComposer( System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) args ), System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) ( args + 1 )  ), System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) ( (byte*) args + 16 )  ), System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) ( (byte*) args + 24 )  ), System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) ( (byte*) args + 32 )  ) );
			return -1;
		}


		public static unsafe long ShowMarketplaceDetailPageNative( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Sharing.showMarketplaceDetailPage( System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) args ) );
			return -1;
		}


		public static unsafe long ShowMarketplaceReviewPageNative( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Sharing.showMarketplaceReviewPage();
			return -1;
		}


		public static unsafe long ShowShareMediaUINative( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Sharing.showShareMediaUI( System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) args ) );
			return -1;
		}


		public static unsafe long ShowShareStatusUINative( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Sharing.showShareStatusUI( System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) args ) );
			return -1;
		}


		public static unsafe long ShowSMSComposerNative( long instance, long* args )
		{
			// Slot 0 holds the phone number and slot 1 the message body.
			Prime31.WinPhoneEssentials.Sharing.showSMSComposer( System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) args ), System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) ( args + 1 )  ) );
			return -1;
		}


		public static unsafe long ShowWebBrowserNative( long instance, long* args )
		{
			Prime31.WinPhoneEssentials.Sharing.showWebBrowser( System.Runtime.InteropServices.Marshal.PtrToStringUni( *(IntPtr*) args ) );
			return -1;
		}

		#endregion

	}
}
