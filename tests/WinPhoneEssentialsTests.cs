/*
 * Drives the phone essentials plugin against the phone host: live tiles, tile image URIs, push
 * notification channels, share and launcher tasks, the photo chooser and the factory that builds
 * binding types by id. Entry points are reached both through their public methods and through
 * Bridge.Call, and each test checks the platform objects that result. Tiles, push channels and the
 * PhoneHost task list are static state, so tests compare against counts taken at their start and
 * remove what they add. The "hosts" collection keeps xUnit from running these tests in parallel
 * with other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Prime31.WinPhoneEssentials;
using StbImageWriteSharp;
using Stubs.Phone;
using Stubs.Services;
using UnityEngine.Internal;
using Xunit;
using static Tests.Bridge;
using P31 = Prime31.WinPhoneEssentials;
using Phone = Microsoft.Phone.Shell;

namespace Tests
{
    [Collection("hosts")]
    public unsafe class WinPhoneEssentialsTests
    {
        /// <summary>
        /// Upper bound for every asynchronous callback, so a missing event fails the test instead
        /// of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private static ShellTile Tile(string key)
        {
            // Secondary tiles are found by their navigation URI, which carries the key.
            // FirstOrDefault yields null once a tile is gone.
            return ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString() == "/MainPage.xaml?key=" + key);
        }

        private static T Await<T>(TaskCompletionSource<T> source)
        {
            // Checks the wait result first, so Result is read only after the task completes and
            // never blocks past the timeout.
            Assert.True(source.Task.Wait(Wait), "timed out");
            return source.Task.Result;
        }

        [Fact]
        public void TilesAreUpdatedCreatedAndDeletedWithEveryField()
        {
            // The image paths cover each URI rule checked below. A shared-content path gains the
            // isostore: prefix, an http URL stays absolute, and a bare file name stays relative.
            var flip = new P31.FlipTileData { title = "app", count = 3, backContent = "back", backgroundImage = "/Assets/a.png", smallBackgroundImage = "/Shared/ShellContent/s.png", wideBackgroundImage = "isostore:/w.png", wideBackContent = "wide", wideBackBackgroundImage = "http://images.example/wb.png", backTitle = "bt", backBackgroundImage = "bb.png" };
            Tiles.updateApplicationTile(flip);
            // The application tile is taken as the first active tile.
            var app = (Phone.FlipTileData)ShellTile.ActiveTiles.First().Data;
            Assert.Equal("app", app.Title);
            Assert.Equal(3, app.Count);
            Assert.Equal("isostore:/Shared/ShellContent/s.png", app.SmallBackgroundImage.ToString());
            Assert.Equal("http://images.example/wb.png", app.WideBackBackgroundImage.ToString());
            Assert.False(app.BackBackgroundImage.IsAbsoluteUri);

            // Counted here because tiles left by other tests are part of the total.
            int before = Tiles.totalActiveLiveTiles();
            var cycle = new P31.CycleTileData { title = "cycle", count = 1, cycleImages = new List<string> { "/1.png", "isostore:/2.png" }, smallBackgroundImage = "/small.png", isWideCapable = true };
            Call(Tiles.CreateOrUpdateSecondaryLiveTileNative, null, Str("cycle"), H(cycle));
            var created = (Phone.CycleTileData)Tile("cycle").Data;
            // Cycle images pass through unchanged, including the relative /1.png.
            Assert.Equal(new[] { "/1.png", "isostore:/2.png" }, created.CycleImages.Select(u => u.ToString()));
            Assert.Equal("/small.png", created.SmallBackgroundImage.ToString());
            Assert.True(Tile("cycle").SupportsWideTile);

            var iconic = new P31.IconicTileData { title = "iconic", backgroundColor = P31.Color.colorFromARGB(255, 1, 2, 3), iconImage = "/i.png", wideContent3 = "w3" };
            // Reusing the "cycle" key with iconic data replaces that tile's data. The count
            // therefore grows by one overall, not two.
            Tiles.createOrUpdateSecondaryLiveTile("cycle", iconic);
            Assert.Equal(before + 1, (int)Call(Tiles.GetTotalActiveLiveTilesNative, null));
            var updated = (Phone.IconicTileData)Tile("cycle").Data;
            // colorFromARGB takes alpha, red, green and blue in the same order as FromArgb.
            Assert.Equal(System.Windows.Media.Color.FromArgb(255, 1, 2, 3), updated.BackgroundColor);
            Assert.Equal("w3", updated.WideContent3);

            Call(Tiles.DeleteSecondaryLiveTileNative, null, Str("cycle"));
            // Deleting a key that was never created must not throw.
            Tiles.deleteSecondaryLiveTile("never created");
            Assert.Null(Tile("cycle"));
            Assert.Equal(before, Tiles.totalActiveLiveTiles());
        }

        [Fact]
        public void UriFromStringFollowsItsRules()
        {
            // Each case below is one branch of the string-to-URI conversion.
            Func<string, Uri> uri = s => (Uri)Call(Tiles.UriFromStringNative, null, Str(s));

            Assert.Equal("isostore:/a.png", uri("isostore:/a.png").ToString());
            Assert.Equal("isostore:/Shared/ShellContent/b.png", uri("/Shared/ShellContent/b.png").ToString());
            Assert.True(uri("http://x.example/c.png").IsAbsoluteUri);
            Assert.False(uri("/Assets/d.png").IsAbsoluteUri);
            // An empty string gives null rather than a URI.
            Assert.Null(uri(""));
        }

        [Fact]
        public void PushChannelDeliversToastsRawBodiesStatusAndErrors()
        {
            // Each event completes its own source. TrySetResult ignores later events, so repeated
            // deliveries cannot throw.
            var uri = new TaskCompletionSource<string>();
            var toast = new TaskCompletionSource<IDictionary<string, string>>();
            var raw = new TaskCompletionSource<string>();
            var status = new TaskCompletionSource<string>();
            var error = new TaskCompletionSource<Dictionary<string, object>>();
            Action<string> onUri = u => uri.TrySetResult(u);
            Action<IDictionary<string, string>> onToast = t => toast.TrySetResult(t);
            Action<string> onRaw = b => raw.TrySetResult(b);
            // Only the disconnected status completes the source, since other status changes may
            // arrive while the channel opens.
            Action<string> onStatus = s => { if (s == "disconnected") status.TrySetResult(s); };
            Action<Dictionary<string, object>> onError = e => error.TrySetResult(e);
            // Handlers are registered before the channel opens, so the first URI update is not
            // missed.
            Call(Push.AddChannelUriUpdatedHandler, null, H(onUri));
            Call(Push.AddShellToastNotificationReceivedHandler, null, H(onToast));
            Call(Push.AddHttpNotificationReceivedHandler, null, H(onRaw));
            Call(Push.AddConnectionStatusChangedHandler, null, H(onStatus));
            Call(Push.AddErrorOccurredHandler, null, H(onError));

            Call(Push.OpenChannelNative, null, Str("game"));
            // The channel URI is the address notifications are posted to.
            string channel = Await(uri);
            Assert.True(HttpNotificationChannel.Find("game").IsShellToastBound);

            using (var client = new HttpClient())
            {
                var toastPost = new HttpRequestMessage(HttpMethod.Post, channel)
                {
                    Content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><wp:Notification xmlns:wp=\"WPNotification\"><wp:Toast><wp:Text1>Title</wp:Text1><wp:Text2>Body</wp:Text2><wp:Param>/MainPage.xaml?x=1</wp:Param></wp:Toast></wp:Notification>")
                };
                // This header marks the post as a toast. A post without it, as below, arrives as a
                // raw notification.
                toastPost.Headers.Add("X-WindowsPhone-Target", "toast");
                Assert.True(client.SendAsync(toastPost).Result.IsSuccessStatusCode);
                // Toast fields arrive keyed by element name, including the wp prefix.
                IDictionary<string, string> fields = Await(toast);
                Assert.Equal("Title", fields["wp:Text1"]);
                Assert.Equal("Body", fields["wp:Text2"]);
                Assert.Equal("/MainPage.xaml?x=1", fields["wp:Param"]);

                client.PostAsync(channel, new StringContent("raw body")).Wait();
                Assert.Equal("raw body", Await(raw));

                PushService.SetConnection(ChannelConnectionStatus.Disconnected);
                Assert.Equal("disconnected", Await(status));

                var failure = new NotificationChannelErrorEventArgs { ErrorType = ChannelErrorType.PayloadFormatError, ErrorCode = 7, Message = "bad payload" };
                // The error is raised directly with a null sender. The report carries the error
                // type as its enum name and the numeric code.
                Call(Push.InvokeErrorOccurred, null, H(null), H(failure));
                Dictionary<string, object> reported = Await(error);
                Assert.Equal("PayloadFormatError", reported["ErrorType"]);
                Assert.Equal(7, reported["ErrorCode"]);

                var again = new TaskCompletionSource<string>();
                // After the raw handler is removed, a direct event subscription must still receive
                // the second body once the channel is opened again.
                Call(Push.RemoveHttpNotificationReceivedHandler, null, H(onRaw));
                Push.httpNotificationReceivedEvent += b => again.TrySetResult(b);
                Push.openChannel("game");
                client.PostAsync(channel, new StringContent("second")).Wait();
                Assert.Equal("second", Await(again));
                Assert.False(raw.Task.Result == "second");

                Push.closeChannel("game");
                // Closing an unknown channel name must not throw.
                Push.closeChannel("unknown");
                Assert.Null(HttpNotificationChannel.Find("game"));
                // Once the channel is closed, its old address answers 404.
                Assert.Equal(404, (int)client.PostAsync(channel, new StringContent("late")).Result.StatusCode);
            }
            // These handlers are static registrations, so they are removed to keep them out of
            // later tests.
            Call(Push.RemoveChannelUriUpdatedHandler, null, H(onUri));
            Call(Push.RemoveShellToastNotificationReceivedHandler, null, H(onToast));
            Call(Push.RemoveConnectionStatusChangedHandler, null, H(onStatus));
            Call(Push.RemoveErrorOccurredHandler, null, H(onError));
        }

        [Fact]
        public void SharingShowsEachLauncherWithItsFields()
        {
            // ShownTasks accumulates across tests, so only the tasks added after this count are
            // checked.
            int before = PhoneHost.ShownTasks.Count;
            Sharing.showShareMediaUI("/photo.jpg");
            Sharing.showSMSComposer("555", "hi");
            Call(Sharing.ShareLinkNative, null, Str("http://game.example/"), Str("title"), Str("message"));
            // The arguments run subject, body, to, bcc, cc. The mail assertion checks that bcc and
            // cc still land in their own fields despite that order.
            Call(Sharing.ShowEmailComposerNative, null, Str("subject"), Str("body"), Str("to@x"), Str("bcc@x"), Str("cc@x"));
            Sharing.showMarketplaceReviewPage();
            Sharing.showMarketplaceDetailPage("app-id");
            Sharing.showShareStatusUI("status");
            Sharing.showWebBrowser("http://game.example/help");
            PhoneHost.Flush();

            List<object> shown = PhoneHost.ShownTasks.Skip(before).ToList();
            // Eight calls must give eight tasks, in call order.
            Assert.Equal(8, shown.Count);
            Assert.Equal("/photo.jpg", ((ShareMediaTask)shown[0]).FilePath);
            Assert.Equal("hi", ((SmsComposeTask)shown[1]).Body);
            Assert.Equal("message", ((ShareLinkTask)shown[2]).Message);
            var mail = (EmailComposeTask)shown[3];
            Assert.Equal(new[] { "to@x", "cc@x", "bcc@x" }, new[] { mail.To, mail.Cc, mail.Bcc });
            Assert.IsType<MarketplaceReviewTask>(shown[4]);
            Assert.Equal(MarketplaceContentType.Applications, ((MarketplaceDetailTask)shown[5]).ContentType);
            Assert.Equal("status", ((ShareStatusTask)shown[6]).Status);
            Assert.Equal("http://game.example/help", ((WebBrowserTask)shown[7]).Uri.ToString());
        }

        [Fact]
        public void PromptForPhotoGivesThePhotoAndSavesItAsJpeg()
        {
            var png = new MemoryStream();
            // A 3 by 2 RGBA image needs 4 * 3 * 2 = 24 bytes, and every byte is 200.
            new ImageWriter().WritePng(Enumerable.Repeat((byte)200, 4 * 3 * 2).ToArray(), 3, 2, ColorComponents.RedGreenBlueAlpha, png);
            PhoneHost.SuppliedPhoto = png.ToArray();
            var chosen = new TaskCompletionSource<Tuple<bool, byte[]>>();
            Sharing.promptForPhoto(true, (ok, bytes) => chosen.TrySetResult(Tuple.Create(ok, bytes)));

            Tuple<bool, byte[]> result = Await(chosen);
            Assert.True(result.Item1);
            // The callback receives the supplied PNG bytes unchanged, while the stored copy is
            // re-encoded.
            Assert.Equal(png.ToArray(), result.Item2);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream saved = store.OpenFile("promptForPhotoResult.jpg", FileMode.Open))
            {
                // 0xFF 0xD8 is the JPEG start-of-image marker, so the saved file is a JPEG.
                Assert.Equal(0xFF, saved.ReadByte());
                Assert.Equal(0xD8, saved.ReadByte());
            }

            // With no photo supplied, the chooser reports false with null bytes.
            PhoneHost.SuppliedPhoto = null;
            var cancelled = new TaskCompletionSource<Tuple<bool, byte[]>>();
            Sharing.promptForPhoto(false, (ok, bytes) => cancelled.TrySetResult(Tuple.Create(ok, bytes)));
            Assert.Equal(Tuple.Create(false, (byte[])null), Await(cancelled));
        }

        [Fact]
        public void EngineBuildsEachBindingsInstance()
        {
            // GetUnityType returns a GCHandle pointer to a factory, which is resolved and asked
            // for a new instance.
            Func<int, object> create = id => ((UnityTypeFactoryBase)GCHandle.FromIntPtr(UnityTypeFactory.GetUnityType(id)).Target).CreateInstance();

            Assert.IsType<P31.Color>(create(2086));
            Assert.IsType<P31.CycleTileData>(create(2087));
            Assert.IsType<P31.FlipTileData>(create(2088));
            Assert.False(((P31.IconicTileData)create(2089)).isWideCapable);
            // These three ids have factories that return null.
            Assert.Null(create(2090));
            Assert.Null(create(2091));
            Assert.Null(create(2092));
            Assert.IsType<P31.StandardTileData>(create(2093));
            // This id yields the Standard enum value rather than a class instance.
            Assert.Equal(TileType.Standard, create(2094));
            // Past the last id there is no factory, and the pointer is zero.
            Assert.Equal(IntPtr.Zero, UnityTypeFactory.GetUnityType(2095));
        }
    }
}
