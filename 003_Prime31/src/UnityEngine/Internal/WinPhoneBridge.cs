using UnityEngine;
using System;
using System.Runtime.InteropServices;


namespace UnityEngine.Internal
{
	static public class UnityTypeFactory
	{
		public static IntPtr GetUnityType( int id )
		{
			// Unknown ids return IntPtr.Zero. Each known id wraps a new binding in a GCHandle that
			// this method never frees, so it stays live until the receiver frees it.
			switch( id )
			{
				case 2086: return System.Runtime.InteropServices.GCHandle.ToIntPtr( System.Runtime.InteropServices.GCHandle.Alloc( new Types.ColorBinding() ) );
				case 2087: return System.Runtime.InteropServices.GCHandle.ToIntPtr( System.Runtime.InteropServices.GCHandle.Alloc( new Types.CycleTileDataBinding() ) );
				case 2088: return System.Runtime.InteropServices.GCHandle.ToIntPtr( System.Runtime.InteropServices.GCHandle.Alloc( new Types.FlipTileDataBinding() ) );
				case 2089: return System.Runtime.InteropServices.GCHandle.ToIntPtr( System.Runtime.InteropServices.GCHandle.Alloc( new Types.IconicTileDataBinding() ) );
				case 2090: return System.Runtime.InteropServices.GCHandle.ToIntPtr( System.Runtime.InteropServices.GCHandle.Alloc( new Types.t() ) );
				case 2091: return System.Runtime.InteropServices.GCHandle.ToIntPtr( System.Runtime.InteropServices.GCHandle.Alloc( new Types.u() ) );
				case 2092: return System.Runtime.InteropServices.GCHandle.ToIntPtr( System.Runtime.InteropServices.GCHandle.Alloc( new Types.ShellTileDataBinding() ) );
				case 2093: return System.Runtime.InteropServices.GCHandle.ToIntPtr( System.Runtime.InteropServices.GCHandle.Alloc( new Types.StandardTileDataBinding() ) );
				case 2094: return System.Runtime.InteropServices.GCHandle.ToIntPtr( System.Runtime.InteropServices.GCHandle.Alloc( new Types.TileTypeBinding() ) );
				default: return IntPtr.Zero;
			}
		}
	}
}


namespace UnityEngine.Internal.Types
{
	public sealed class ColorBinding : UnityTypeFactoryBase
	{
        public ColorBinding() {}
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.Color( (uint)0U );}	}
	public sealed class CycleTileDataBinding : UnityTypeFactoryBase
	{
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.CycleTileData( (uint)0U );}	}
	public sealed class FlipTileDataBinding : UnityTypeFactoryBase
	{
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.FlipTileData( (uint)0U );}	}
	public sealed class IconicTileDataBinding : UnityTypeFactoryBase
	{
        /// <summary>
        /// This goes through the dummy constructor, which skips the public one, so isWideCapable
        /// stays false here, unlike a tile made with new IconicTileData().
        /// </summary>
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.IconicTileData( (uint)0U );}	}
	public sealed class ShellTileDataBinding : UnityTypeFactoryBase
	{
        /// <summary>
        /// ShellTileData is abstract and cannot be constructed, so this id always yields null.
        /// </summary>
        public override object CreateInstance() {return null;}	}
	public sealed class StandardTileDataBinding : UnityTypeFactoryBase
	{
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.StandardTileData( (uint)0U );}	}
	public sealed class t : UnityTypeFactoryBase
	{
	}
	public sealed class u : UnityTypeFactoryBase
	{
	}
	public sealed class TileTypeBinding : UnityTypeFactoryBase
	{
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.TileType();}	}
}
