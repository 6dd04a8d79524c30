/*
 * Puts a SOMAWP8 banner on the Unity grid, starts it, waits up to 15 seconds for an ad, prints
 * what it shows, and taps it to check that a WebBrowserTask was shown. It then loads an
 * interstitial, shows it as a popup, taps its image and its close button, and prints the popup
 * count after each step. Each waiter is a TaskCompletionSource completed from the ad's
 * NewAdAvailable event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Phone.Tasks;
using SOMAWP8;
using Stubs.Phone;

namespace Example
{
    internal static partial class Program
    {
        /// <summary>A game page with a banner and an interstitial ad.</summary>
        private static void Soma()
        {
            var viewer = new SomaAdViewer { Pub = 11, Adspace = 7 };
            var shown = new TaskCompletionSource<bool>();
            // TrySetResult, because NewAdAvailable may fire more than once and SetResult would
            // throw on the second call.
            viewer.NewAdAvailable += (sender, e) => shown.TrySetResult(true);
            viewer.AdClick += (sender, e) => Console.WriteLine("banner AdClick raised");
            PhoneHost.UnityGrid.Children.Add(viewer);
            PhoneHost.Flush();
            viewer.StartAds();
            // On timeout Wait returns false rather than throwing, so the run goes on and prints
            // whatever the viewer holds.
            shown.Task.Wait(TimeSpan.FromSeconds(15));
            PhoneHost.Flush();
            Console.WriteLine("banner shows: " + viewer.displayControl + " " + viewer.imageWidth + "x" + viewer.imageHeight + " (" + viewer.contentType + "), image " + viewer.imageAdImage.Visibility);
            PhoneHost.Tap(viewer.rectangleForGestures);
            // Last() throws if no task was shown, and the cast throws if the last task is not a
            // WebBrowserTask.
            Console.WriteLine("task shown: WebBrowserTask " + ((WebBrowserTask)PhoneHost.ShownTasks.Last()).Uri);
            viewer.StopAds();
            viewer.Dispose();

            var interstitial = new SomaInterstitialAd { Pub = 11, Adspace = 8 };
            var loaded = new TaskCompletionSource<bool>();
            interstitial.NewAdAvailable += (sender, e) => loaded.TrySetResult(true);
            interstitial.AdClick += (sender, e) => Console.WriteLine("interstitial AdClick raised");
            interstitial.LoadInterstitial();
            loaded.Task.Wait(TimeSpan.FromSeconds(15));
            interstitial.ShowInterstitial();
            // Single() throws unless exactly one popup is open.
            var adViewer = (AdViewer)PhoneHost.OpenPopups.Single().Child;
            Console.WriteLine("interstitial open: " + PhoneHost.OpenPopups.Count + " popup with a " + ((System.Windows.Media.Imaging.BitmapImage)adViewer.imageInterstitialAdIMage.Source).PixelWidth + " px wide ad");
            PhoneHost.Tap(adViewer.imageInterstitialAdIMage);
            Console.WriteLine("task shown: WebBrowserTask " + ((WebBrowserTask)PhoneHost.ShownTasks.Last()).Uri);
            PhoneHost.Tap(adViewer.buttonCloseAd);
            Console.WriteLine("after the close button: " + PhoneHost.OpenPopups.Count + " popup open");
            interstitial.Dispose();
        }
    }
}
