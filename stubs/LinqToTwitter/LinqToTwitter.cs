// Replacement for the LinqToTwitter library, which no registry here serves: only the members the
// plug-ins call. TweetWithMedia sends the status and the image as an OAuth 1.0a signed multipart
// POST to Twitter's media-upload endpoint and reports the answer to its callback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace LinqToTwitter
{
    public enum TwitterErrorStatus
    {
        Success,
        RequestProcessingException
    }

    public enum MediaContentType
    {
        Gif,
        Jpeg,
        Png
    }

    public class Media
    {
        public MediaContentType ContentType { get; set; }
        public byte[] Data { get; set; }
    }

    public class InMemoryCredentials
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }

        /// <summary>The access token's secret.</summary>
        public string AccessToken { get; set; }

        public string OAuthToken { get; set; }
        public string ScreenName { get; set; }
        public string UserId { get; set; }
    }

    public class SingleUserAuthorizer
    {
        public InMemoryCredentials Credentials { get; set; }
    }

    public class TwitterAsyncResponse
    {
        public TwitterErrorStatus Status { get; internal set; }
        public string rawJson { get; internal set; }
        public Exception Exception { get; internal set; }
    }

    public class TwitterContext
    {
        public const string UpdateWithMediaUrl = "https://upload.twitter.com/1.1/statuses/update_with_media.json";

        private readonly SingleUserAuthorizer authorizer;

        public TwitterContext(SingleUserAuthorizer authorizer)
        {
            this.authorizer = authorizer;
        }

        /// <summary>Latitude and longitude of -1 mean no position; a null place id means none.</summary>
        public void TweetWithMedia(string status, bool possiblySensitive, decimal latitude, decimal longitude, string placeID, bool displayCoordinates, List<Media> media, Action<TwitterAsyncResponse> callback)
        {
            var content = new MultipartFormDataContent();
            content.Add(new StringContent(status), "status");
            content.Add(new StringContent(possiblySensitive ? "true" : "false"), "possibly_sensitive");
            if (latitude != -1m && longitude != -1m)
            {
                content.Add(new StringContent(latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)), "lat");
                content.Add(new StringContent(longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)), "long");
                content.Add(new StringContent(displayCoordinates ? "true" : "false"), "display_coordinates");
            }
            if (placeID != null)
            {
                content.Add(new StringContent(placeID), "place_id");
            }
            foreach (Media item in media)
            {
                var image = new ByteArrayContent(item.Data);
                image.Headers.ContentType = new MediaTypeHeaderValue("image/" + item.ContentType.ToString().ToLowerInvariant());
                content.Add(image, "media[]", "media." + item.ContentType.ToString().ToLowerInvariant());
            }
            Task.Run(async () =>
            {
                var response = new TwitterAsyncResponse();
                try
                {
                    using (var client = new HttpClient())
                    {
                        var request = new HttpRequestMessage(HttpMethod.Post, UpdateWithMediaUrl) { Content = content };
                        request.Headers.TryAddWithoutValidation("Authorization", AuthorizationHeader("POST", UpdateWithMediaUrl));
                        HttpResponseMessage answer = await client.SendAsync(request);
                        response.rawJson = await answer.Content.ReadAsStringAsync();
                        if (!answer.IsSuccessStatusCode)
                        {
                            throw new HttpRequestException("(" + (int)answer.StatusCode + ") " + response.rawJson);
                        }
                        response.Status = TwitterErrorStatus.Success;
                    }
                }
                catch (Exception e)
                {
                    response.Status = TwitterErrorStatus.RequestProcessingException;
                    response.Exception = e;
                }
                callback(response);
            });
        }

        /// <summary>
        /// OAuth 1.0a: a multipart body is not signed, so the base string holds the method, the URL
        /// and the oauth_* values only.
        /// </summary>
        private string AuthorizationHeader(string method, string url)
        {
            InMemoryCredentials credentials = authorizer.Credentials;
            var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "oauth_consumer_key", credentials.ConsumerKey },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
                { "oauth_token", credentials.OAuthToken },
                { "oauth_version", "1.0" },
            };
            string parameters = string.Join("&", oauth.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            string signatureBase = method + "&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(parameters);
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Uri.EscapeDataString(credentials.ConsumerSecret) + "&" + Uri.EscapeDataString(credentials.AccessToken ?? ""))))
            {
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signatureBase)));
            }
            return "OAuth " + string.Join(", ", oauth.Select(p => Uri.EscapeDataString(p.Key) + "=\"" + Uri.EscapeDataString(p.Value) + "\""));
        }
    }
}
