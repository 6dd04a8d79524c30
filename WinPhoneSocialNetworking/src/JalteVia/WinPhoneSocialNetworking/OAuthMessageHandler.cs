/*
 * Signs each outgoing request with an OAuth 1.0a HMAC-SHA1 Authorization header and then passes it
 * to the inner handler. It gathers three sets of pairs: the oauth_ protocol pairs, the query pairs
 * decoded from the URL, and the form fields given at construction. It percent-encodes, sorts and
 * joins them into the signature base string, and signs that with the consumer and token secrets.
 * The credentials are static and read at each send, so every instance signs with whatever values
 * were set last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;


namespace JalteVia.WinPhoneSocialNetworking
{
	/// <summary>
	/// Signs each request it sends with an OAuth 1.0a HMAC-SHA1 Authorization header, using the
	/// credentials in the static fields at the time of sending.
	/// </summary>
	public class OAuthMessageHandler : DelegatingHandler
	{
		/// <summary>
		/// Shared by every instance. An empty token leaves oauth_token out of both the signature
		/// and the header.
		/// </summary>
		public static string token = string.Empty;
		public static string tokenSecret = string.Empty;
		public static string consumerKey = string.Empty;
		public static string consumerSecret = string.Empty;

		// form fields of a POST body; they are part of the signature
		List<KeyValuePair<string,string>> _postData;


		public OAuthMessageHandler( HttpMessageHandler innerHandler ) : this( innerHandler, null )
		{}


		public OAuthMessageHandler( HttpMessageHandler innerHandler, List<KeyValuePair<string,string>> postData ) : base( innerHandler )
		{
			// A null list becomes empty so the Concat below needs no check. The list is only read
			// for signing and never written into the body, so it must hold the same fields the
			// request actually carries.
			_postData = postData ?? new List<KeyValuePair<string,string>>();
		}


		protected override Task<HttpResponseMessage> SendAsync( HttpRequestMessage request, CancellationToken cancellationToken )
		{
			// The nonce is a GUID in "N" form (32 hex digits, no hyphens), so it differs on every
			// send. The timestamp is whole seconds since the Unix epoch.
			var oauth = new List<KeyValuePair<string,string>>
			{
				new KeyValuePair<string,string>( "oauth_consumer_key", consumerKey ),
				new KeyValuePair<string,string>( "oauth_nonce", Guid.NewGuid().ToString( "N" ) ),
				new KeyValuePair<string,string>( "oauth_signature_method", "HMAC-SHA1" ),
				new KeyValuePair<string,string>( "oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() ),
				new KeyValuePair<string,string>( "oauth_version", "1.0" )
			};
			if( !string.IsNullOrEmpty( token ) )
				oauth.Add( new KeyValuePair<string,string>( "oauth_token", token ) );

			// the query's own pairs arrive escaped, so they are decoded before everything is escaped the RFC 3986 way
			var query = request.RequestUri.Query.TrimStart( '?' ).Split( new[] { '&' }, StringSplitOptions.RemoveEmptyEntries )
				.Select( pair => pair.Split( new[] { '=' }, 2 ) )
				.Select( pair => new KeyValuePair<string,string>( WebUtility.UrlDecode( pair[0] ), pair.Length > 1 ? WebUtility.UrlDecode( pair[1] ) : string.Empty ) );

			// Pairs are sorted by escaped key, then by escaped value, with ordinal comparison. For
			// example, "a=10" sorts before "a=2" because '1' is lower than '2'.
			var parameters = query.Concat( _postData ).Concat( oauth )
				.Select( pair => new KeyValuePair<string,string>( Uri.EscapeDataString( pair.Key ), Uri.EscapeDataString( pair.Value ?? string.Empty ) ) )
				.OrderBy( pair => pair.Key, StringComparer.Ordinal ).ThenBy( pair => pair.Value, StringComparer.Ordinal )
				.Select( pair => pair.Key + "=" + pair.Value );

			var url = request.RequestUri.GetLeftPart( UriPartial.Path );
			// The parameter pairs are escaped twice: once per pair above, and once here as a
			// whole. So a value "a b" becomes "a%20b" in the pair and "a%2520b" in the base
			// string.
			var signatureBase = request.Method.Method.ToUpperInvariant() + "&" + Uri.EscapeDataString( url ) + "&" + Uri.EscapeDataString( string.Join( "&", parameters ) );
			// The signing key is the consumer secret and the token secret joined by "&". The
			// signature pair is added only after the base string is built, so it never signs
			// itself.
			oauth.Add( new KeyValuePair<string,string>( "oauth_signature", Twitter.GetDigitalSignature( signatureBase, consumerSecret + "&" + tokenSecret ) ) );

			// The header holds only the oauth_ pairs, signature included, each escaped and quoted.
			// Query and form pairs stay where they are.
			var header = string.Join( ", ", oauth.Select( pair => Uri.EscapeDataString( pair.Key ) + "=\"" + Uri.EscapeDataString( pair.Value ) + "\"" ) );
			request.Headers.TryAddWithoutValidation( "Authorization", "OAuth " + header );

			return base.SendAsync( request, cancellationToken );
		}
	}
}
