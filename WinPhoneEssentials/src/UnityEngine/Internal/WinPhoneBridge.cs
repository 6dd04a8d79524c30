/*
 * Maps numeric type ids to factory bindings and returns each binding as a GCHandle pointer. Each
 * binding's CreateInstance builds its object through the dummy-argument constructor, which skips
 * the public constructor's body, so the new object starts with default field values.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;


namespace UnityEngine.Internal
{
	static public class UnityTypeFactory
	{
		/// <summary>
		/// Each call allocates a new normal GCHandle, so the binding stays reachable until whoever
		/// receives the pointer frees the handle; an unknown id returns IntPtr.Zero and allocates
		/// nothing.
		/// </summary>
		public static IntPtr GetUnityType( int id )
		{
			switch( id )
			{
				case 2086: return GCHandle.ToIntPtr( GCHandle.Alloc( new Types.ColorBinding() ) );
				case 2087: return GCHandle.ToIntPtr( GCHandle.Alloc( new Types.CycleTileDataBinding() ) );
				case 2088: return GCHandle.ToIntPtr( GCHandle.Alloc( new Types.FlipTileDataBinding() ) );
				case 2089: return GCHandle.ToIntPtr( GCHandle.Alloc( new Types.IconicTileDataBinding() ) );
				case 2090: return GCHandle.ToIntPtr( GCHandle.Alloc( new Types.PushBinding() ) );
				case 2091: return GCHandle.ToIntPtr( GCHandle.Alloc( new Types.SharingBinding() ) );
				case 2092: return GCHandle.ToIntPtr( GCHandle.Alloc( new Types.ShellTileDataBinding() ) );
				case 2093: return GCHandle.ToIntPtr( GCHandle.Alloc( new Types.StandardTileDataBinding() ) );
				case 2094: return GCHandle.ToIntPtr( GCHandle.Alloc( new Types.TileTypeBinding() ) );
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
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.Color( 0U );}	}
	public sealed class CycleTileDataBinding : UnityTypeFactoryBase
	{
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.CycleTileData( 0U );}	}
	public sealed class FlipTileDataBinding : UnityTypeFactoryBase
	{
        /// <summary>
        /// Through the dummy path FlipTileData keeps isWideCapable at its default false, the same
        /// value its public constructor sets.
        /// </summary>
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.FlipTileData( 0U );}	}
	public sealed class IconicTileDataBinding : UnityTypeFactoryBase
	{
        /// <summary>
        /// The dummy path leaves isWideCapable false, whereas the public IconicTileData constructor
        /// sets it true.
        /// </summary>
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.IconicTileData( 0U );}	}
	public sealed class ShellTileDataBinding : UnityTypeFactoryBase
	{
        /// <summary>
        /// ShellTileData is abstract, so there is nothing to instantiate and the binding returns
        /// null.
        /// </summary>
        public override object CreateInstance() {return null;}	}
	public sealed class StandardTileDataBinding : UnityTypeFactoryBase
	{
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.StandardTileData( 0U );}	}
	/// <summary>
	/// Push and Sharing are static classes, so their bindings create nothing.
	/// </summary>
	public sealed class PushBinding : UnityTypeFactoryBase
	{
	}
	public sealed class SharingBinding : UnityTypeFactoryBase
	{
	}
	public sealed class TileTypeBinding : UnityTypeFactoryBase
	{
        public override object CreateInstance() {return new global::Prime31.WinPhoneEssentials.TileType();}	}
}
