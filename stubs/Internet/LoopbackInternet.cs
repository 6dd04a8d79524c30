// Stand-in for the internet: an in-process HTTP proxy on 127.0.0.1. While it runs it is the
// process's default proxy, so the project's fixed https:// and http:// URLs reach it unchanged.
// CONNECT tunnels are answered with TLS certificates from a CA, named for this instance alone,
// that it creates and trusts in the CurrentUser Root store (removed on Dispose). Each request goes
// to the handler registered for its host name; an unknown host gets 404. Every request is recorded
// in Requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.Internet
{
    public sealed class LoopbackRequest
    {
        public string Method;
        public Uri Url;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];

        public string Host { get { return Url.Host; } }
        public string Path { get { return Url.AbsolutePath; } }
        public string BodyText { get { return Encoding.UTF8.GetString(Body); } }
        public Dictionary<string, string> Query { get { return ParsePairs(Url.Query.TrimStart('?')); } }
        public Dictionary<string, string> Form { get { return ParsePairs(BodyText); } }

        public static Dictionary<string, string> ParsePairs(string text)
        {
            var pairs = new Dictionary<string, string>();
            foreach (string part in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string name = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? "" : part.Substring(eq + 1);
                pairs[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
            }
            return pairs;
        }
    }

    public sealed class LoopbackResponse
    {
        public int Status = 200;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];

        public static LoopbackResponse Bytes(byte[] body, string contentType, int status = 200)
        {
            var response = new LoopbackResponse { Status = status, Body = body };
            response.Headers["Content-Type"] = contentType;
            return response;
        }

        public static LoopbackResponse Text(string body, string contentType = "text/plain", int status = 200)
        {
            return Bytes(Encoding.UTF8.GetBytes(body), contentType + "; charset=utf-8", status);
        }

        public static LoopbackResponse Json(string body, int status = 200)
        {
            return Text(body, "application/json", status);
        }

        public static LoopbackResponse Redirect(string location)
        {
            var response = new LoopbackResponse { Status = 302 };
            response.Headers["Location"] = location;
            return response;
        }
    }

    public sealed class LoopbackInternet : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Dictionary<string, Func<LoopbackRequest, LoopbackResponse>> handlers =
            new Dictionary<string, Func<LoopbackRequest, LoopbackResponse>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, X509Certificate2> certificates = new Dictionary<string, X509Certificate2>();
        private readonly List<LoopbackRequest> requests = new List<LoopbackRequest>();
        private readonly RSA key = RSA.Create(2048);
        private readonly X509Certificate2 authority;
        private readonly IWebProxy previousProxy;

        public LoopbackInternet()
        {
            var request = new CertificateRequest("CN=Loopback Internet CA " + Guid.NewGuid().ToString("N"), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            authority = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(X509CertificateLoader.LoadCertificate(authority.RawData));
            }

            listener.Start();
            var proxy = new WebProxy(new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"));
            previousProxy = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = proxy;
            WebRequest.DefaultWebProxy = proxy;
            Task.Run(AcceptLoop);
        }

        public void Register(string host, Func<LoopbackRequest, LoopbackResponse> handler)
        {
            lock (handlers)
            {
                handlers[host] = handler;
            }
        }

        /// <summary>Every request received so far, oldest first.</summary>
        public List<LoopbackRequest> Requests
        {
            get { lock (requests) { return new List<LoopbackRequest>(requests); } }
        }

        public List<LoopbackRequest> RequestsTo(string host)
        {
            return Requests.FindAll(r => string.Equals(r.Host, host, StringComparison.OrdinalIgnoreCase));
        }

        public void Dispose()
        {
            listener.Stop();
            HttpClient.DefaultProxy = previousProxy;
            WebRequest.DefaultWebProxy = previousProxy;
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(X509CertificateLoader.LoadCertificate(authority.RawData));
            }
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    LoopbackRequest request = ReadRequest(stream, null);
                    if (request == null)
                    {
                        return;
                    }
                    if (request.Method == "CONNECT")
                    {
                        string host = request.Url.Host;
                        byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n");
                        stream.Write(established, 0, established.Length);
                        var tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(CertificateFor(host));
                        stream = tls;
                        request = ReadRequest(stream, "https://" + request.Url.Authority);
                        if (request == null)
                        {
                            return;
                        }
                    }
                    // Each connection carries one request and one response, and the response
                    // announces Connection: close, unlike an HTTP/1.1 server or proxy that keeps
                    // connections alive.
                    WriteResponse(stream, Dispatch(request));
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
            }
        }

        private LoopbackResponse Dispatch(LoopbackRequest request)
        {
            lock (requests)
            {
                requests.Add(request);
            }
            Func<LoopbackRequest, LoopbackResponse> handler;
            lock (handlers)
            {
                handlers.TryGetValue(request.Host, out handler);
            }
            if (handler == null)
            {
                return LoopbackResponse.Text("no such host: " + request.Host, "text/plain", 404);
            }
            try
            {
                return handler(request);
            }
            catch (Exception e)
            {
                return LoopbackResponse.Text(e.ToString(), "text/plain", 500);
            }
        }

        private X509Certificate2 CertificateFor(string host)
        {
            lock (certificates)
            {
                X509Certificate2 certificate;
                if (!certificates.TryGetValue(host, out certificate))
                {
                    using (RSA leafKey = RSA.Create(2048))
                    {
                        var request = new CertificateRequest("CN=" + host, leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                        var names = new SubjectAlternativeNameBuilder();
                        names.AddDnsName(host);
                        request.CertificateExtensions.Add(names.Build());
                        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                        byte[] serial = new byte[8];
                        RandomNumberGenerator.Fill(serial);
                        using (X509Certificate2 issued = request.Create(authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), serial))
                        using (X509Certificate2 withKey = issued.CopyWithPrivateKey(leafKey))
                        {
                            certificate = X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null);
                        }
                    }
                    certificates[host] = certificate;
                }
                return certificate;
            }
        }

        private static LoopbackRequest ReadRequest(Stream stream, string origin)
        {
            string line = ReadLine(stream);
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }
            string[] parts = line.Split(' ');
            var request = new LoopbackRequest { Method = parts[0] };
            string header;
            while (!string.IsNullOrEmpty(header = ReadLine(stream)))
            {
                int colon = header.IndexOf(':');
                request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }
            if (request.Method == "CONNECT")
            {
                request.Url = new Uri("https://" + parts[1] + "/");
            }
            else if (origin != null)
            {
                request.Url = new Uri(origin + parts[1]);
            }
            else
            {
                request.Url = new Uri(parts[1]);
            }
            string length, encoding;
            if (request.Headers.TryGetValue("Content-Length", out length))
            {
                request.Body = ReadExactly(stream, int.Parse(length));
            }
            else if (request.Headers.TryGetValue("Transfer-Encoding", out encoding) && encoding.Contains("chunked"))
            {
                var body = new MemoryStream();
                int size;
                while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
                {
                    byte[] chunk = ReadExactly(stream, size);
                    body.Write(chunk, 0, chunk.Length);
                    ReadLine(stream);
                }
                // After the last chunk only one line is read, so a request that sends trailer
                // fields is not fully read, unlike standard chunked decoding.
                ReadLine(stream);
                request.Body = body.ToArray();
            }
            return request;
        }

        private static void WriteResponse(Stream stream, LoopbackResponse response)
        {
            var head = new StringBuilder();
            // The reason phrase is the HttpStatusCode enum name, so 404 is sent as "NotFound"
            // instead of the standard "Not Found".
            head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(((HttpStatusCode)response.Status).ToString()).Append("\r\n");
            foreach (KeyValuePair<string, string> pair in response.Headers)
            {
                head.Append(pair.Key).Append(": ").Append(pair.Value).Append("\r\n");
            }
            head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\nConnection: close\r\n\r\n");
            byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(response.Body, 0, response.Body.Length);
            stream.Flush();
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return b < 0 && line.Length == 0 ? null : line.ToString();
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }
    }
}
