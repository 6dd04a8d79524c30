/*
 * Exercises the SOMA ad classes against the stub ad server on the loopback internet: SomaAd
 * fetches, SomaAdViewer placed in the phone host's grid, and SomaInterstitialAd shown as a popup.
 * Each test waits on the ad's events through TaskCompletionSource objects bounded by Await. It
 * then checks the ad request's query recorded by the loopback internet and the properties the ad
 * ends up with. The stub's reply kind, its image content type, the ad URL and the phone position
 * are static, so the constructor puts them back before every test. Taps, back-key presses and
 * shown tasks go through the phone host.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Tasks;
using SOMAWP8;
using Stubs.Internet;
using Stubs.Phone;
using Stubs.Services;
using Xunit;

namespace Tests
{
    [Collection("hosts")]
    public class SomaTests
    {
        /// <summary>
        /// The ad server URL every test starts from; tests that point Globals.HttpUrl elsewhere
        /// rely on the constructor restoring it.
        /// </summary>
        private const string DefaultUrl = "http://adserver.example/oapi/reqAd.jsp";
        private readonly Hosts hosts;

        public SomaTests(Hosts hosts)
        {
            this.hosts = hosts;
            AdServer.Reply = AdServer.AdReply.Image;
            AdServer.ImageContentType = "image/png";
            Globals.HttpUrl = DefaultUrl;
            // No position by default, so only the test that sets one expects a gps value.
            PhoneHost.Position = null;
        }

        private static T Await<T>(Task<T> task)
        {
            Assert.True(task.Wait(TimeSpan.FromSeconds(15)), "timed out");
            return task.Result;
        }

        private LoopbackRequest LastAdRequest()
        {
            // Takes the host from the current Globals.HttpUrl, so after a test redirects the URL
            // it finds requests to the new host; the path filter skips image and beacon requests.
            return hosts.Internet.RequestsTo(new Uri(Globals.HttpUrl).Host).Last(r => r.Path.EndsWith("reqAd.jsp"));
        }

        /// <summary>Asks once for an ad; the answer is null for a new ad, else the error code and description.</summary>
        private static string[] FetchOnce(SomaAd ad)
        {
            var done = new TaskCompletionSource<string[]>();
            // Whichever event fires first decides the result; later events are ignored by
            // TrySetResult.
            ad.NewAdAvailable += (sender, e) => done.TrySetResult(null);
            ad.GetAdError += (sender, code, description) => done.TrySetResult(new[] { code, description });
            // The interstitial request is used, so every request from this helper carries the
            // interstitial dimension checked in the text test.
            ad.GetInterstitialAd();
            string[] result = Await(done.Task);
            // The ad is disposed once answered, so each call needs a fresh SomaAd.
            ad.Dispose();
            return result;
        }

        [Fact]
        public void SomaAdRequestsAnImageAdAndFetchesItsImageAndBeacons()
        {
            PhoneHost.Position = new GeoCoordinate(60.5, 24.25);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Finnish culture uses a comma as decimal separator; it is active while the ad picks
            // up the position, so the expected gps value 60.5,24.25 shows the coordinates are
            // written with dots regardless of culture.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fi-FI");
            var ad = new SomaAd { Adspace = 7, Pub = 11, ModifyRM = true, Coppa = true, Age = 30, Gender = "f", Kws = "cars", City = "Oslo", Zip = "0150" };
            Assert.True(SpinWait.SpinUntil(() => ad.Gps != null, 5000));
            // Both culture settings are restored before the request so later code runs under the
            // previous culture.
            CultureInfo.CurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = null;
            var available = new TaskCompletionSource<bool>();
            // NewAdAvailable must be raised on the thread named UI thread.
            ad.NewAdAvailable += (sender, e) => available.TrySetResult(Thread.CurrentThread.Name == "UI thread");

            ad.GetAd();
            Assert.True(Await(available.Task));
            ad.Dispose();

            Dictionary<string, string> query = LastAdRequest().Query;
            // Keys and expected values pair by position: coppa true goes out as 1 while modifyrm
            // stays true, portrait is True, and height 80 and width 480 match the image size
            // checked below.
            Assert.Equal(new[] { "7", "11", "IMG", "true", "1", "30", "f", "cars", "Oslo", "0150", "60.5,24.25", "True", "80", "480" },
                new[] { "adspace", "pub", "format", "modifyrm", "coppa", "age", "gender", "kws", "city", "zip", "gps", "portrait", "height", "width" }.Select(k => query[k]));
            Assert.Equal(Globals.mySettings.ownId, query["ownid"]);
            Assert.Equal("sdkwp8-" + Globals.version, query["client"]);
            Assert.Equal("IMG", ad.AdType);
            Assert.Equal("png", ad.ContentType);
            Assert.Equal(480, ad.AdImage.PixelWidth);
            Assert.Equal(80, ad.AdImage.PixelHeight);
            Assert.StartsWith("http://" + AdServer.LandingHost + "/landing?adspace=7", ad.Uri);
            // The beacon request may come after the ad is announced, so this polls until it is the
            // last request to the ad server.
            Assert.True(SpinWait.SpinUntil(() => hosts.Internet.RequestsTo(AdServer.Host).Last().Path == "/beacon", 5000));
        }

        [Fact]
        public void TextAndErrorRepliesNotifyWithoutAnImage()
        {
            AdServer.Reply = AdServer.AdReply.Text;
            var text = new SomaAd { Pub = 11, Kws = "boats", LocationUseOK = false };
            // A null result means NewAdAvailable fired; a text ad leaves AdImage empty with zero
            // width.
            Assert.Null(FetchOnce(text));
            Assert.Equal("TXT", text.AdType);
            Assert.Contains("about boats", text.AdText);
            Assert.Equal(0, text.AdImage.PixelWidth);
            // The interstitial request sends the full_320x480 dimension, and with LocationUseOK
            // false no gps key is sent.
            Assert.Equal("full_320x480", LastAdRequest().Query["dimension"]);
            Assert.False(LastAdRequest().Query.ContainsKey("gps"));

            AdServer.Reply = AdServer.AdReply.Error;
            var refused = new SomaAd { Pub = 11 };
            Assert.Equal(new[] { "42", "No ad available" }, FetchOnce(refused));
            // An error reply gives the server's code and description through GetAdError and sets
            // Status to error.
            Assert.Equal("error", refused.Status);

            Globals.HttpUrl = "http://unreachable.example/oapi/reqAd.jsp";
            // The unregistered host answers 404, which comes back as error 108 with NotFound in
            // the description.
            Assert.Equal(new[] { "108", "Communications failure retrieving ad: NotFound" }, FetchOnce(new SomaAd { Pub = 11 }));
        }

        [Fact]
        public void RepliesThatCannotBeShownReportError108()
        {
            // A success status with no ads element is still reported as error 108.
            hosts.Internet.Register("short.example", r => LoopbackResponse.Text("<response><status>success</status></response>", "text/xml"));
            Globals.HttpUrl = "http://short.example/reqAd.jsp";
            Assert.Equal("108", FetchOnce(new SomaAd { Pub = 11 })[0]);

            string video = "<?xml version=\"1.0\"?><response><status>success</status><ads><ad id=\"1\" type=\"VIDEO\"><link>http://x.example/v.mp4</link></ad></ads></response>";
            hosts.Internet.Register("video.example", r => LoopbackResponse.Text(video, "text/xml"));
            Globals.HttpUrl = "http://video.example/reqAd.jsp";
            // An unknown ad type is reported by name in the description.
            Assert.Equal(new[] { "108", "Unknown ad type from Ralvato:VIDEO" }, FetchOnce(new SomaAd { Pub = 11 }));

            // Made from the video reply by switching the type to IMG and dropping the link
            // element.
            string noLink = video.Replace("type=\"VIDEO\"><link>http://x.example/v.mp4</link>", "type=\"IMG\">");
            hosts.Internet.Register("nolink.example", r => LoopbackResponse.Text(noLink, "text/xml"));
            Globals.HttpUrl = "http://nolink.example/reqAd.jsp";
            Assert.Equal(new[] { "108", "No image link in the ad reply" }, FetchOnce(new SomaAd { Pub = 11 }));

            // Points the image link at a path on the ad server with no image, so the reply parses
            // but the image download gets NotFound.
            string missingImage = video.Replace("VIDEO", "IMG").Replace("x.example/v.mp4", AdServer.Host + "/images/missing.png");
            hosts.Internet.Register("missing.example", r => LoopbackResponse.Text(missingImage, "text/xml"));
            Globals.HttpUrl = "http://missing.example/reqAd.jsp";
            Assert.StartsWith("Communications failure retrieving the ad image: NotFound", FetchOnce(new SomaAd { Pub = 11 })[1]);
        }

        [Fact]
        public void ImageContentTypesGiveTheFileSuffix()
        {
            SomaAd ad = null;
            // Each pair is a content type sent by the stub and the file suffix expected; an
            // unknown type falls back to png, and only gif raises gifImageCount to 1.
            foreach (string[] rule in new[] { new[] { "image/jpeg", "jpg" }, new[] { "image/gif", "gif" }, new[] { "application/x-unknown", "png" } })
            {
                AdServer.ImageContentType = rule[0];
                ad = new SomaAd { Pub = 11 };
                Assert.Null(FetchOnce(ad));
                Assert.Equal(rule[1], ad.ContentType);
                Assert.EndsWith("." + rule[1], ad.AdImageFileName);
                Assert.Equal(rule[1] == "gif" ? 1 : 0, ad.gifImageCount);
            }
            // After three ads only one adImage file is left in isolated storage, the last ad's, so
            // earlier image files must not remain.
            Assert.Equal(new[] { Path.GetFileName(ad.AdImageFileName) }, IsolatedStorageFile.GetUserStoreForApplication().GetFileNames(Globals.appPath + "/adImage*"));
        }

        [Fact]
        public void IntervalHasAFloorAndGenderAFilter()
        {
            var ad = new SomaAd();
            // Intervals below 60000 are raised to 60000, and larger ones are kept.
            ad.AdInterval = 30000;
            Assert.Equal(60000, ad.AdInterval);
            ad.AdInterval = 90000;
            Assert.Equal(90000, ad.AdInterval);
            ad.Gender = "m";
            // An unaccepted gender value leaves the previous one in place.
            ad.Gender = "x";
            Assert.Equal("m", ad.Gender);
            ad.Dispose();
        }

        /// <summary>
        /// Applies the settings and hooks both events before the viewer enters the page, so no
        /// event is missed once ads start; AdError reports code and description as one string.
        /// </summary>
        private static SomaAdViewer PutViewerInPage(Action<SomaAdViewer> setUp, TaskCompletionSource<string> shown)
        {
            var viewer = new SomaAdViewer();
            setUp(viewer);
            viewer.NewAdAvailable += (sender, e) => shown.TrySetResult("ad");
            viewer.AdError += (sender, code, description) => shown.TrySetResult(code + " " + description);
            PhoneHost.UnityGrid.Children.Add(viewer);
            PhoneHost.Flush();
            return viewer;
        }

        [Fact]
        public void AdViewerShowsTheAdAndOpensItWhenTapped()
        {
            var shown = new TaskCompletionSource<string>();
            var clicked = new TaskCompletionSource<bool>();
            SomaAdViewer viewer = PutViewerInPage(v => { v.Pub = 11; v.Adspace = 9; v.Coppa = true; v.PopupAd = true; }, shown);
            viewer.AdClick += (sender, e) => clicked.TrySetResult(true);

            viewer.StartAds();
            Assert.Equal("ad", Await(shown.Task));
            PhoneHost.Flush();

            Assert.Equal("1", LastAdRequest().Query["coppa"]);
            Assert.Equal("image", viewer.displayControl);
            Assert.Equal(480, Assert.IsType<System.Windows.Media.Imaging.BitmapImage>(viewer.imageAdImage.Source).PixelWidth);
            Assert.Equal(Visibility.Visible, viewer.imageAdImage.Visibility);
            Assert.Equal(Visibility.Collapsed, viewer.webBrowserAdImage.Visibility);
            // The image is 480 by 80, but the viewer reports a 100-high, 480-wide area, and the
            // gesture rectangle has the same height.
            Assert.Equal(new[] { 100.0, 480.0 }, new[] { viewer.imageHeight, viewer.imageWidth });
            Assert.Equal(100, viewer.rectangleForGestures.Height);

            // Tapping the gesture rectangle must raise AdClick and open a browser task for the
            // landing page of adspace 9.
            PhoneHost.Tap(viewer.rectangleForGestures);
            Assert.True(Await(clicked.Task));
            Assert.StartsWith("http://" + AdServer.LandingHost + "/landing?adspace=9", ((WebBrowserTask)PhoneHost.ShownTasks.Last()).Uri.ToString());

            viewer.StopAds();
            // Stopping ads hides the image control.
            Assert.Equal(Visibility.Collapsed, viewer.imageAdImage.Visibility);
            viewer.Dispose();
            PhoneHost.UnityGrid.Children.Remove(viewer);
        }

        [Fact]
        public void AdViewerShowsOtherImagesTextAndErrorsAsPages()
        {
            // A gif image is shown through the web browser control as an HTML page instead of the
            // image control.
            AdServer.ImageContentType = "image/gif";
            var shown = new TaskCompletionSource<string>();
            SomaAdViewer gif = PutViewerInPage(v => v.Pub = 11, shown);
            gif.StartAds();
            Await(shown.Task);
            // The browser source must become a page whose path contains htmlFile, holding an img
            // tag for the stored adImage file and the BGCOLOR value checked below.
            Assert.True(SpinWait.SpinUntil(() => gif.webBrowserAdImage.Source != null && gif.webBrowserAdImage.Source.OriginalString.Contains("htmlFile"), 5000));
            Assert.Equal("browser", gif.displayControl);
            Assert.Contains("<img src=\"adImage", gif.webBrowserAdImage.PageText);
            Assert.Contains("BGCOLOR=#00000000", gif.webBrowserAdImage.PageText);
            // Removing the viewer from the grid and adding it back, with two flushes, must leave
            // the page still showing the image.
            PhoneHost.UnityGrid.Children.Remove(gif);
            PhoneHost.UnityGrid.Children.Add(gif);
            PhoneHost.Flush();
            PhoneHost.Flush();
            Assert.Contains("<img src=\"adImage", gif.webBrowserAdImage.PageText);

            AdServer.Reply = AdServer.AdReply.Text;
            var text = new TaskCompletionSource<string>();
            gif.NewAdAvailable += (sender, e) => text.TrySetResult("ad");
            // Stopping, changing the keywords and starting again makes the next request come back
            // as a text ad about tea.
            gif.StopAds();
            gif.Kws = "tea";
            gif.StartAds();
            Await(text.Task);
            Assert.True(SpinWait.SpinUntil(() => gif.webBrowserAdImage.PageText.Contains("about tea"), 5000));
            // The page must hold &lt;new&gt;, the HTML-escaped form of <new>.
            Assert.Contains("&lt;new&gt;", gif.webBrowserAdImage.PageText);
            Assert.Equal("browser-text", gif.displayControl);
            PhoneHost.Tap(gif.rectangleForGestures);
            // The ad number is read from the page text, and the click URL must end with it as the
            // ad parameter.
            string textAd = Regex.Match(gif.webBrowserAdImage.PageText, @"Ad (\d+) about").Groups[1].Value;
            Assert.EndsWith("&ad=" + textAd, ((WebBrowserTask)PhoneHost.ShownTasks.Last()).Uri.ToString());
            gif.Dispose();

            AdServer.Reply = AdServer.AdReply.Error;
            shown = new TaskCompletionSource<string>();
            // With ShowErrors, the error reaches the AdError event as code and description, and
            // the page text shows the description too.
            SomaAdViewer error = PutViewerInPage(v => { v.Pub = 11; v.ShowErrors = true; }, shown);
            error.StartAds();
            Assert.Equal("42 No ad available", Await(shown.Task));
            Assert.True(SpinWait.SpinUntil(() => error.webBrowserAdImage.PageText.Contains("No ad available"), 5000));
            error.Dispose();
        }

        [Fact]
        public void InterstitialLoadsShowsFollowsAndCloses()
        {
            var interstitial = new SomaInterstitialAd { Pub = 11, Adspace = 5, Coppa = true };
            var loaded = new TaskCompletionSource<bool>();
            var clicked = new TaskCompletionSource<bool>();
            interstitial.NewAdAvailable += (sender, e) => loaded.TrySetResult(true);
            interstitial.AdClick += (sender, e) => clicked.TrySetResult(true);

            interstitial.LoadInterstitial();
            Assert.True(Await(loaded.Task));
            Dictionary<string, string> query = LastAdRequest().Query;
            // Interstitials ask for the strict full_320x480 dimension and send coppa as 1.
            Assert.Equal(new[] { "1", "full_320x480", "true" }, new[] { query["coppa"], query["dimension"], query["dimensionstrict"] });

            interstitial.ShowInterstitial();
            // ShowInterstitial opens exactly one popup whose child is an AdViewer, and its image
            // is the 320-wide interstitial picture.
            var viewer = (AdViewer)PhoneHost.OpenPopups.Single().Child;
            Assert.Equal(320, ((System.Windows.Media.Imaging.BitmapImage)viewer.imageInterstitialAdIMage.Source).PixelWidth);
            PhoneHost.Tap(viewer.imageInterstitialAdIMage);
            Assert.True(Await(clicked.Task));
            Assert.StartsWith("http://" + AdServer.LandingHost + "/landing?adspace=5", ((WebBrowserTask)PhoneHost.ShownTasks.Last()).Uri.ToString());

            // The close button removes the popup.
            PhoneHost.Tap(((AdViewer)PhoneHost.OpenPopups.Single().Child).buttonCloseAd);
            Assert.Empty(PhoneHost.OpenPopups);

            interstitial.ShowInterstitial();
            // The back key closes an open interstitial and reports it handled; with nothing open
            // it is not handled.
            Assert.True(PhoneHost.PressBackKey());
            Assert.Empty(PhoneHost.OpenPopups);
            Assert.False(PhoneHost.PressBackKey());
            interstitial.Dispose();
        }
    }
}
