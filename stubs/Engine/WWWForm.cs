// Stand-in for the engine's WWWForm: the fields a caller adds, and the form's body as the engine
// sends it (URL-encoded).
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)))); }
        }
    }
}
