using System;
using System.Diagnostics;


namespace P31WinPhoneHelpers
{
	public static class Log
	{
		public static void log( string format, params object[] args )
		{
			write( format, args );
		}


		public static void logHigh( string format, params object[] args )
		{
			write( format, args );
		}


		// a message passed without arguments is written as it is, braces and all
		static void write( string format, object[] args )
		{
			Debug.WriteLine( args == null || args.Length == 0 ? format : string.Format( format, args ) );
		}
	}
}
