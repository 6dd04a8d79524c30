// The host's side of the phone stand-in: sets the app up as the game's page holding the Grid in
// which Unity draws, presses the back key and taps elements, and keeps what the phone shows the
// user (launched tasks, open popups) and what the user supplies (a chosen photo, a position).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;

namespace Stubs.Phone
{
    public static class PhoneHost
    {
        private static readonly List<object> shownTasks = new List<object>();
        private static readonly List<Popup> openPopups = new List<Popup>();

        public static PhoneApplicationPage Page { get; private set; }
        public static Grid UnityGrid { get; private set; }

        /// <summary>The photo the user picks when a PhotoChooserTask is shown; null cancels.</summary>
        public static byte[] SuppliedPhoto { get; set; }

        /// <summary>Starts the app: a frame whose page holds the Unity grid, sized to the screen.</summary>
        public static void Start(double width = 480, double height = 800)
        {
            if (Application.Current != null)
            {
                return;
            }
            UnityGrid = new Grid { Width = width, Height = height };
            Page = new PhoneApplicationPage { Content = UnityGrid };
            var app = new Application { RootVisual = new PhoneApplicationFrame { Content = Page } };
            app.Host.Content.ActualWidth = width;
            app.Host.Content.ActualHeight = height;
            Application.Current = app;
        }

        /// <summary>Presses the back key on the UI thread; true when a handler cancelled it.</summary>
        public static bool PressBackKey()
        {
            bool cancelled = false;
            System.Windows.Threading.Dispatcher.UiThread.Send(_ => cancelled = Page.PressBackKey(), null);
            return cancelled;
        }

        /// <summary>The position the phone's location service reports; null means it has no data.</summary>
        public static System.Device.Location.GeoCoordinate Position { get; set; }

        /// <summary>Taps an element on the UI thread, as a finger does.</summary>
        public static void Tap(UIElement element)
        {
            System.Windows.Threading.Dispatcher.UiThread.Send(_ => element.RaiseTap(), null);
        }

        /// <summary>Waits until the UI thread and the engine's thread have run what was posted.</summary>
        public static void Flush()
        {
            System.Windows.Threading.Dispatcher.UiThread.Flush();
            UnityPlayer.UnityApp.Thread.Flush();
            System.Windows.Threading.Dispatcher.UiThread.Flush();
        }

        public static List<object> ShownTasks
        {
            get { lock (shownTasks) { return new List<object>(shownTasks); } }
        }

        /// <summary>The popups open over the page, oldest first.</summary>
        public static List<Popup> OpenPopups
        {
            get { lock (openPopups) { return new List<Popup>(openPopups); } }
        }

        internal static void SetPopupOpen(Popup popup, bool open)
        {
            lock (openPopups)
            {
                openPopups.Remove(popup);
                if (open)
                {
                    openPopups.Add(popup);
                }
            }
        }

        internal static void Show(object task)
        {
            lock (shownTasks)
            {
                shownTasks.Add(task);
            }
        }
    }
}
