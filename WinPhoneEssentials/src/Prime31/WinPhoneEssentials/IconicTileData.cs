#if UNITY_EDITOR || UNITY_WP8
using System;
using System.Runtime.InteropServices;


namespace Prime31.WinPhoneEssentials
{
	public class IconicTileData : ShellTileData
	{
		public IconicTileData()
		{
			isWideCapable = true;
		}

		protected internal IconicTileData( nuint dummy ) : base( dummy )
		{}

		// Iconic
		public Color backgroundColor { get; set; }
		public int? count { get; set; }
		public string iconImage { get; set; }
		public string smallIconImage { get; set; }
		public string wideContent1 { get; set; }
		public string wideContent2 { get; set; }
		public string wideContent3 { get; set; }


		public static unsafe Int64 GetBackgroundColorNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).backgroundColor );
		}

		public static unsafe Int64 GetIconImageNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).iconImage );
		}

		public static unsafe Int64 GetSmallIconImageNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).smallIconImage );
		}

		public static unsafe Int64 GetWideContent1Native( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideContent1 );
		}

		public static unsafe Int64 GetWideContent2Native( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideContent2 );
		}

		public static unsafe Int64 GetWideContent3Native( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideContent3 );
		}

		public static unsafe Int64 SetBackgroundColorNative( Int64 instance, Int64* args )
		{
			((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).backgroundColor = (Color)WinRTBridge.GCHandledObjects.GCHandleToObject( *args );
			return -1L;
		}

		public static unsafe Int64 SetIconicCountNative( Int64 instance, Int64* args )
		{
			((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).count = (int?)WinRTBridge.GCHandledObjects.GCHandleToObject( *args );
			return -1L;
		}

		public static unsafe Int64 SetIconImageNative( Int64 instance, Int64* args )
		{
			((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).iconImage = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetSmallIconImageNative( Int64 instance, Int64* args )
		{
			((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).smallIconImage = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetWideContent1Native( Int64 instance, Int64* args )
		{
			((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideContent1 = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetWideContent2Native( Int64 instance, Int64* args )
		{
			((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideContent2 = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetWideContent3Native( Int64 instance, Int64* args )
		{
			((IconicTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideContent3 = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}
	}
}
#endif
