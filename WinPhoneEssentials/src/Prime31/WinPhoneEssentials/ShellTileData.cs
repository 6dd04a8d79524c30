#if UNITY_EDITOR || UNITY_WP8
using System;
using System.Runtime.InteropServices;


namespace Prime31.WinPhoneEssentials
{
	public abstract class ShellTileData
	{
		public bool isWideCapable;

		// common
		public string title { get; set; }

		protected ShellTileData()
		{}

		protected internal ShellTileData( nuint dummy )
		{}


		public static unsafe Int64 GetTitleNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((ShellTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).title );
		}

		public static unsafe Int64 SetTitleNative( Int64 instance, Int64* args )
		{
			((ShellTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).title = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}
	}


	public class StandardTileData : ShellTileData
	{
		public StandardTileData()
		{}

		protected internal StandardTileData( nuint dummy ) : base( dummy )
		{}

		// Standard
		public string backBackgroundImage { get; set; }
		public string backContent { get; set; }
		public string backgroundImage { get; set; }
		public string backTitle { get; set; }
		public int? count { get; set; }


		public static unsafe Int64 GetBackBackgroundImageNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((StandardTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).backBackgroundImage );
		}

		public static unsafe Int64 GetBackContentNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((StandardTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).backContent );
		}

		public static unsafe Int64 GetBackgroundImageNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((StandardTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).backgroundImage );
		}

		public static unsafe Int64 GetBackTitleNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((StandardTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).backTitle );
		}

		public static unsafe Int64 SetBackBackgroundImageNative( Int64 instance, Int64* args )
		{
			((StandardTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).backBackgroundImage = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetBackContentNative( Int64 instance, Int64* args )
		{
			((StandardTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).backContent = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetBackgroundImageNative( Int64 instance, Int64* args )
		{
			((StandardTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).backgroundImage = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetBackTitleNative( Int64 instance, Int64* args )
		{
			((StandardTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).backTitle = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetCountNative( Int64 instance, Int64* args )
		{
			((StandardTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).count = (int?)WinRTBridge.GCHandledObjects.GCHandleToObject( *args );
			return -1L;
		}
	}
}
#endif
