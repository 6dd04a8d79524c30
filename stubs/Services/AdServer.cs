// Stand-in for the ad server, on the loopback internet at the host of the ads part's request URL
// (adserver.example). reqAd.jsp answers with ad XML built from the request: an IMG ad whose link
// is a PNG this server draws at the requested size, a TXT or RICHMEDIA ad, or an error reply, as
// the host sets. Beacons answer 200. Requests are recorded by the loopback internet.
using System;
using System.IO;
using System.Net;
using System.Security;
using Stubs.Internet;
using StbImageWriteSharp;

namespace Stubs.Services
{
    public static class AdServer
    {
        public enum AdReply
        {
            Image,
            Text,
            RichMedia,
            Error
        }

        public const string Host = "adserver.example";
        public const string LandingHost = "advertiser.example";

        /// <summary>What reqAd.jsp answers with.</summary>
        public static AdReply Reply = AdReply.Image;

        /// <summary>The Content-Type the ad images are served with.</summary>
        public static string ImageContentType = "image/png";

        private static int nextAd = 100;

        public static void Register(LoopbackInternet internet)
        {
            internet.Register(Host, Handle);
        }

        private static LoopbackResponse Handle(LoopbackRequest request)
        {
            var query = request.Query;
            switch (request.Path)
            {
                case "/oapi/reqAd.jsp":
                    break;
                case "/images/ad.png":
                    return LoopbackResponse.Bytes(Png(int.Parse(query["w"]), int.Parse(query["h"])), ImageContentType);
                case "/beacon":
                    return LoopbackResponse.Text("");
                default:
                    return LoopbackResponse.Text("", "text/plain", 404);
            }
            if (Reply == AdReply.Error || !query.ContainsKey("pub") || query["pub"] == "0")
            {
                return LoopbackResponse.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<response><status>error</status><error><code>"
                    + (Reply == AdReply.Error ? "42</code><desc>No ad available" : "106</code><desc>Unknown publisher id")
                    + "</desc></error></response>", "text/xml");
            }
            int ad = nextAd++;
            string type = Reply == AdReply.Image ? "IMG" : Reply == AdReply.Text ? "TXT" : "RICHMEDIA";
            int width = 300, height = 50;
            string dimension;
            if (query.TryGetValue("dimension", out dimension) && dimension.StartsWith("full_"))
            {
                string[] size = dimension.Substring(5).Split('x');
                width = int.Parse(size[0]);
                height = int.Parse(size[1]);
            }
            else if (query.ContainsKey("width") && int.Parse(query["width"]) > 0 && int.Parse(query["height"]) > 0)
            {
                width = int.Parse(query["width"]);
                height = int.Parse(query["height"]);
            }
            string target = "http://" + LandingHost + "/landing?adspace=" + query["adspace"] + "&ad=" + ad;
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<response><status>success</status>"
                + "<user><id>" + SecurityElement.Escape(query.ContainsKey("ownid") ? query["ownid"] : "") + "</id></user>"
                + "<ads><ad id=\"" + ad + "\" type=\"" + type + "\"><log-id>log" + ad + "</log-id><valid start=\"0\" end=\"3600\" max=\"1\"/>"
                + (type == "IMG" ? "<link>" + SecurityElement.Escape("http://" + Host + "/images/ad.png?w=" + width + "&h=" + height) + "</link>" : "")
                + (type == "TXT" ? "<adtext>" + SecurityElement.Escape("Ad " + ad + (query.ContainsKey("kws") ? " about " + query["kws"] : "") + " <new>") + "</adtext>" : "")
                + (type == "RICHMEDIA" ? "<mediadata>" + SecurityElement.Escape("<div>rich ad " + ad + "</div>") + "</mediadata>" : "")
                + "<action target=\"" + SecurityElement.Escape(target) + "\" type=\"LINK\" acc=\"browser\"/>"
                + "<beacons><beacon>" + SecurityElement.Escape("http://" + Host + "/beacon?ad=" + ad + "&n=1") + "</beacon></beacons>"
                + "</ad></ads></response>";
            return LoopbackResponse.Text(xml, "text/xml");
        }

        private static byte[] Png(int width, int height)
        {
            byte[] pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = 0x20;
                pixels[i + 1] = 0x80;
                pixels[i + 2] = 0xE0;
                pixels[i + 3] = 0xFF;
            }
            var png = new MemoryStream();
            new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }
    }
}
