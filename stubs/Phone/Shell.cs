// Stand-in for the phone's Start screen tiles (Microsoft.Phone.Shell): the app's own tile comes
// first in ActiveTiles, secondary tiles are pinned with a navigation URI of their own. Each tile
// keeps the data it was last given, for the host to read.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
        public string BackTitle { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public string BackContent { get; set; }
    }

    public class FlipTileData : StandardTileData
    {
        public Uri SmallBackgroundImage { get; set; }
        public Uri WideBackgroundImage { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
        public string WideBackContent { get; set; }
    }

    public class IconicTileData : ShellTileData
    {
        public int? Count { get; set; }
        public Uri IconImage { get; set; }
        public Uri SmallIconImage { get; set; }
        public System.Windows.Media.Color BackgroundColor { get; set; }
        public string WideContent1 { get; set; }
        public string WideContent2 { get; set; }
        public string WideContent3 { get; set; }
    }

    public class CycleTileData : ShellTileData
    {
        public int? Count { get; set; }
        public Uri SmallBackgroundImage { get; set; }
        public IEnumerable<Uri> CycleImages { get; set; }
    }

    public sealed class ShellTile
    {
        private static readonly List<ShellTile> tiles = new List<ShellTile>
        {
            new ShellTile { NavigationUri = new Uri("/", UriKind.Relative) }
        };

        public Uri NavigationUri { get; private set; }

        /// <summary>What the tile shows now (stand-in's own, for the host).</summary>
        public ShellTileData Data { get; private set; }

        /// <summary>Whether the tile was pinned with its wide size allowed (stand-in's own).</summary>
        public bool SupportsWideTile { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { lock (tiles) { return new List<ShellTile>(tiles); } }
        }

        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            lock (tiles)
            {
                if (tiles.Exists(t => t.NavigationUri.ToString() == navigationUri.ToString()))
                {
                    throw new InvalidOperationException("Tiles can only be created when the application is in the foreground, and only once per navigation URI");
                }
                // The tile is added at once and the app keeps running; on the phone pinning a tile
                // sends the app to the background to show the Start screen.
                tiles.Add(new ShellTile { NavigationUri = navigationUri, Data = initialData, SupportsWideTile = supportsWideTile });
            }
        }

        public void Update(ShellTileData data)
        {
            // The new data replaces the old whole, so fields left null are cleared; the phone
            // merges, keeping a tile's values for properties left unset.
            Data = data;
        }

        public void Delete()
        {
            lock (tiles)
            {
                if (tiles.IndexOf(this) == 0)
                {
                    throw new InvalidOperationException("The application tile cannot be deleted");
                }
                tiles.Remove(this);
            }
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }
}
