namespace Prime31.WinPhoneEssentials
{
	// the kinds of live tile the ShellTileData classes describe
	public enum TileType
	{
		Standard,
		Flip,
		Iconic,
		Cycle
	}
}
