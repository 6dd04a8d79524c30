#if UNITY_EDITOR || UNITY_WP8
using System;
using System.Runtime.InteropServices;


namespace Prime31.WinPhoneEssentials
{
	public class FlipTileData : StandardTileData
	{
		public FlipTileData() : base()
		{
			isWideCapable = false;
		}

		protected internal FlipTileData( nuint dummy ) : base( dummy )
		{}

		// Flip
		public string smallBackgroundImage { get; set; }
		public string wideBackBackgroundImage { get; set; }
		public string wideBackContent { get; set; }
		public string wideBackgroundImage { get; set; }


		public static unsafe Int64 GetFlipSmallBackgroundImageNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((FlipTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).smallBackgroundImage );
		}

		public static unsafe Int64 GetWideBackBackgroundImageNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((FlipTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideBackBackgroundImage );
		}

		public static unsafe Int64 GetWideBackContentNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((FlipTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideBackContent );
		}

		public static unsafe Int64 GetWideBackgroundImageNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((FlipTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideBackgroundImage );
		}

		public static unsafe Int64 SetFlipSmallBackgroundImageNative( Int64 instance, Int64* args )
		{
			((FlipTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).smallBackgroundImage = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetWideBackBackgroundImageNative( Int64 instance, Int64* args )
		{
			((FlipTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideBackBackgroundImage = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetWideBackContentNative( Int64 instance, Int64* args )
		{
			((FlipTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideBackContent = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}

		public static unsafe Int64 SetWideBackgroundImageNative( Int64 instance, Int64* args )
		{
			((FlipTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).wideBackgroundImage = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}
	}
}
#endif
