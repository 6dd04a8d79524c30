// Stand-in for the phone's System.Net.HttpUtility: HTML encoding, handed on to WebUtility.
namespace System.Net
{
    public static class HttpUtility
    {
        public static string HtmlEncode(string html)
        {
            return WebUtility.HtmlEncode(html);
        }
    }
}
