/*
 * Holds one color as four bytes, alpha, red, green and blue; colorFromARGB builds one with all
 * four set, while either constructor leaves them at zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace Prime31.WinPhoneEssentials
{
	public class Color
	{
		internal byte Alpha, Red, Green, Blue;
		
		public static Color colorFromARGB( byte a, byte r, byte g, byte b )
		{
			return new Color()
			{
				Alpha = a, Red = r, Green = g, Blue = b
			};
		}
		
		
		public Color()
		{
		}
		
		#region internal
		
		protected internal Color( UIntPtr dummy )
		{
		}

		#endregion
		
	}
}
