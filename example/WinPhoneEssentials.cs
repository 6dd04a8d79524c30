/*
 * Runs the tile, push and sharing helpers end to end: it updates the app tile and a secondary
 * tile, lists the active tiles, opens a push channel, posts a toast to it and waits, then opens a
 * browser task. Two reset events carry the channel URI and the toast arrival from event handlers
 * back to this thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Prime31.WinPhoneEssentials;
using Stubs.Phone;

namespace Example
{
    internal static partial class Program
    {
        /// <summary>The game's scripts: tiles, a push channel with a toast sent to it, a browser task.</summary>
        private static void WinPhoneEssentials()
        {
            // FlipTileData inherits backContent and count from StandardTileData; if
            // ShellTile.ActiveTiles is empty the update is skipped with only a debug message.
            Tiles.updateApplicationTile(new Prime31.WinPhoneEssentials.FlipTileData { title = "My Game", count = 2, backContent = "Come back!" });
            // The key becomes the navigation URI "/MainPage.xaml?key=level5", so running this
            // again updates that tile instead of pinning a second one.
            Tiles.createOrUpdateSecondaryLiveTile("level5", new Prime31.WinPhoneEssentials.StandardTileData { title = "Level 5", backgroundImage = "/Assets/level5.png" });
            foreach (ShellTile tile in ShellTile.ActiveTiles)
            {
                Console.WriteLine("tile " + tile.NavigationUri + ": " + tile.Data.GetType().Name + " \"" + tile.Data.Title + "\"");
            }

            var channelUri = new ManualResetEventSlim();
            var toastReceived = new ManualResetEventSlim();
            string uri = null;
            // The handler writes uri before setting the event, so the read after Wait sees it
            // unless the ten-second wait runs out first.
            Push.channelUriUpdatedEvent += u => { uri = u; channelUri.Set(); };
            Push.shellToastNotificationReceivedEvent += fields =>
            {
                Console.WriteLine("toast received: " + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value)));
                toastReceived.Set();
            };
            Push.openChannel("game");
            channelUri.Wait(TimeSpan.FromSeconds(10));
            Console.WriteLine("push channel: " + uri);
            using (var client = new HttpClient())
            {
                var toast = new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = new StringContent("<wp:Notification xmlns:wp=\"WPNotification\"><wp:Toast><wp:Text1>My Game</wp:Text1><wp:Text2>Your energy is full</wp:Text2></wp:Toast></wp:Notification>")
                };
                toast.Headers.Add("X-WindowsPhone-Target", "toast");
                client.SendAsync(toast).Wait();
            }
            toastReceived.Wait(TimeSpan.FromSeconds(10));
            Push.closeChannel("game");

            Sharing.showWebBrowser("http://game.example/help");
            PhoneHost.Flush();
            // The cast assumes the browser task just opened is the last shown entry.
            var shown = (WebBrowserTask)PhoneHost.ShownTasks.Last();
            Console.WriteLine("task shown: WebBrowserTask " + shown.Uri);
        }
    }
}
