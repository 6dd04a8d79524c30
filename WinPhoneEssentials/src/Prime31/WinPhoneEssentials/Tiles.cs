#if UNITY_EDITOR || UNITY_WP8
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Windows.Media;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Phone.Shell;


namespace Prime31.WinPhoneEssentials
{
	public static class Tiles
	{
		static Uri uriFromString( string str )
		{
			// isostore paths and paths containing a ':' are absolute, everything else is treated as relative
			if( str == null || str == string.Empty )
				return null;

			if( str.StartsWith( "isostore:" ) )
			{
				Debug.WriteLine( "found isostore path. setting to absolute" );
				return new Uri( str, UriKind.Absolute );
			}
			if( str.StartsWith( "/Shared/ShellContent/" ) )
			{
				Debug.WriteLine( "found isostore path. setting to absolute" );
				return new Uri( "isostore:" + str, UriKind.Absolute );
			}
			else
			{
				var uriKind = str.Contains( ":" ) ? UriKind.Absolute : UriKind.Relative;
				if( uriKind == UriKind.Absolute )
					Debug.WriteLine( "found a ':' in the path. setting to absolute" );
				return new Uri( str, uriKind );
			}
		}

		// translates from our ShellTileData classes to native Microsoft.Phone.Shell.ShellTileData classes
		static Microsoft.Phone.Shell.ShellTileData prime31ShellTileToNative( ShellTileData tileData )
		{
			if( tileData.GetType() == typeof( Prime31.WinPhoneEssentials.StandardTileData ) )
			{
				var std = tileData as Prime31.WinPhoneEssentials.StandardTileData;
				var data = new Microsoft.Phone.Shell.StandardTileData()
				{
					Title = std.title,
					BackContent = std.backContent,
					BackBackgroundImage = uriFromString( std.backBackgroundImage ),
					BackTitle = std.backTitle,
					BackgroundImage = uriFromString( std.backgroundImage ),
					Count = std.count
				};

				return data;
			}
			if( tileData.GetType() == typeof( Prime31.WinPhoneEssentials.IconicTileData ) )
			{
				var iconic = tileData as Prime31.WinPhoneEssentials.IconicTileData;
				var data = new Microsoft.Phone.Shell.IconicTileData()
				{
					Title = iconic.title,
					BackgroundColor = System.Windows.Media.Color.FromArgb( iconic.backgroundColor.Alpha, iconic.backgroundColor.Red, iconic.backgroundColor.Green, iconic.backgroundColor.Blue ),
					Count = iconic.count,
					IconImage = uriFromString( iconic.iconImage ),
					SmallIconImage = uriFromString( iconic.smallIconImage ),
					WideContent1 = iconic.wideContent1,
					WideContent2 = iconic.wideContent2,
					WideContent3 = iconic.wideContent3
				};
				return data;
			}
			if( tileData.GetType() == typeof( Prime31.WinPhoneEssentials.FlipTileData ) )
			{
				var flip = tileData as Prime31.WinPhoneEssentials.FlipTileData;
				var data = new Microsoft.Phone.Shell.FlipTileData()
				{
					Title = flip.title,
					Count = flip.count,
					BackBackgroundImage = uriFromString( flip.backBackgroundImage ),
					BackContent = flip.backContent,
					BackgroundImage = uriFromString( flip.backgroundImage ),
					BackTitle = flip.backTitle,
					SmallBackgroundImage = uriFromString( flip.smallBackgroundImage ),
					WideBackBackgroundImage = uriFromString( flip.wideBackBackgroundImage ),
					WideBackContent = flip.wideBackContent,
					WideBackgroundImage = uriFromString( flip.wideBackgroundImage ),
				};

				return data;
			}
			if( tileData.GetType() == typeof( Prime31.WinPhoneEssentials.CycleTileData ) )
			{
				var cycle = tileData as Prime31.WinPhoneEssentials.CycleTileData;
				var data = new Microsoft.Phone.Shell.CycleTileData()
				{
					Title = cycle.title,
					Count = cycle.count,
					SmallBackgroundImage = uriFromString( cycle.smallBackgroundImage )
				};

				var uris = new List<Uri>();
				if( cycle.cycleImages != null )
				{
					foreach( var str in cycle.cycleImages )
						uris.Add( uriFromString( str ) );
				}

				data.CycleImages = uris;

				return data;
			}

			// nothing. should never be hit
			return new Microsoft.Phone.Shell.StandardTileData()
			{
				Title = tileData.title
			};
		}


		public static void updateApplicationTile( ShellTileData tileData )
		{
			// get the main tile
			var mainTile = ShellTile.ActiveTiles.FirstOrDefault();
			if( mainTile == null )
			{
				Debug.WriteLine( "aborting. Application tile could not be found" );
				return;
			}

			mainTile.Update( prime31ShellTileToNative( tileData ) );
		}


		// iOS like helper to get the number of active tiles
		public static int totalActiveLiveTiles()
		{
			return ShellTile.ActiveTiles.Count();
		}


		public static void createOrUpdateSecondaryLiveTile( string key, Prime31.WinPhoneEssentials.ShellTileData tileData )
		{
			var navigationUri = string.Format( "/MainPage.xaml?key={0}", key );
			var existingTile = from x in ShellTile.ActiveTiles where x.NavigationUri.ToString() == navigationUri select x;
			var tile = existingTile.FirstOrDefault();

			// if we found an existing tile, update it. Otherwise create one
			if( tile != null )
			{
				Debug.WriteLine( "found existing tile. updating it now." );
				tile.Update( prime31ShellTileToNative( tileData ) );
			}
			else
			{
				Debug.WriteLine( "no existing tile found. creating a new one." );
				ShellTile.Create( new Uri( navigationUri, UriKind.Relative ), prime31ShellTileToNative( tileData ), tileData.isWideCapable );
			}
		}


		public static void deleteSecondaryLiveTile( string key )
		{
			var navigationUri = string.Format( "/MainPage.xaml?key={0}", key );
			var existingTile = from x in ShellTile.ActiveTiles where x.NavigationUri.ToString() == navigationUri select x;
			var tile = existingTile.FirstOrDefault();

			// if we found an existing tile, delete it. Otherwise bail.
			if( tile != null )
			{
				Debug.WriteLine( "found existing tile. deleting it now." );
				tile.Delete();
			}
			else
			{
				Debug.WriteLine( "no existing tile found. aborting." );
			}
		}


		public static unsafe Int64 CreateOrUpdateSecondaryLiveTileNative( Int64 instance, Int64* args )
		{
			createOrUpdateSecondaryLiveTile( Marshal.PtrToStringUni( *(IntPtr*)args ), (ShellTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( args[1] ) );
			return -1L;
		}

		public static unsafe Int64 DeleteSecondaryLiveTileNative( Int64 instance, Int64* args )
		{
			deleteSecondaryLiveTile( Marshal.PtrToStringUni( *(IntPtr*)args ) );
			return -1L;
		}

		public static unsafe Int64 ConvertToNativeTileNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( prime31ShellTileToNative( (ShellTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( *args ) ) );
		}

		public static unsafe Int64 GetTotalActiveLiveTilesNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( totalActiveLiveTiles() );
		}

		public static unsafe Int64 UpdateApplicationTileNative( Int64 instance, Int64* args )
		{
			updateApplicationTile( (ShellTileData)WinRTBridge.GCHandledObjects.GCHandleToObject( *args ) );
			return -1L;
		}

		public static unsafe Int64 UriFromStringNative( Int64 instance, Int64* args )
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle( uriFromString( Marshal.PtrToStringUni( *(IntPtr*)args ) ) );
		}

	}
}
#endif
