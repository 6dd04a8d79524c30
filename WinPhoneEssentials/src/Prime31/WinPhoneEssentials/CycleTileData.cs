#if UNITY_EDITOR || UNITY_WP8
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace Prime31.WinPhoneEssentials
{
	public class CycleTileData : ShellTileData
	{
		public CycleTileData()
		{}

		protected internal CycleTileData( nuint dummy ) : base( dummy )
		{}

		// Cycle
		public int? count { get; set; }
		public List<string> cycleImages { get; set; }
		public string smallBackgroundImage { get; set; }


		public static unsafe Int64 GetCycleImagesNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((CycleTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).cycleImages );
		}

		public static unsafe Int64 GetCycleSmallBackgroundImageNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( ((CycleTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).smallBackgroundImage );
		}

		public static unsafe Int64 SetCycleCountNative( Int64 instance, Int64* args )
		{
			((CycleTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).count = (int?)WinRTBridge.GCHandledObjects.GCHandleToObject( *args );
			return -1L;
		}

		public static unsafe Int64 SetCycleImagesNative( Int64 instance, Int64* args )
		{
			((CycleTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).cycleImages = (List<string>)WinRTBridge.GCHandledObjects.GCHandleToObject( *args );
			return -1L;
		}

		public static unsafe Int64 SetCycleSmallBackgroundImageNative( Int64 instance, Int64* args )
		{
			((CycleTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( instance )).smallBackgroundImage = Marshal.PtrToStringUni( *(IntPtr*)args );
			return -1L;
		}
	}
}
#endif
