/*
 * Turns objects into JSON text with System.Text.Json, and JSON text back into plain dictionaries,
 * lists and primitives by walking the parsed document in toObject.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;


namespace P31WinPhoneHelpers
{
	/// <summary>
	/// JSON objects read as Dictionary&lt;string,object&gt;, arrays as List&lt;object&gt;, whole numbers
	/// as long, other numbers as double.
	/// </summary>
	public static class SimpleJson
	{
		public static string SerializeObject( object obj )
		{
			try
			{
				return JsonSerializer.Serialize( obj );
			}
			catch( Exception e )
			{
				// A failed serialization returns the exception message as a quoted JSON string
				// instead of throwing.
				return JsonSerializer.Serialize( e.Message );
			}
		}


		public static object DeserializeObject( string json )
		{
			using( var document = JsonDocument.Parse( json ) )
				return toObject( document.RootElement );
		}


		static object toObject( JsonElement element )
		{
			switch( element.ValueKind )
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string,object>();
					foreach( var property in element.EnumerateObject() )
						dict[property.Name] = toObject( property.Value );
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach( var item in element.EnumerateArray() )
						list.Add( toObject( item ) );
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					// For example, 42 gives a long, while 2.5 or a whole number beyond the long
					// range gives a double.
					return element.TryGetInt64( out whole ) ? (object)whole : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					// JSON null lands here.
					return null;
			}
		}
	}
}
