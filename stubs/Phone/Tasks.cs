// Stand-in for the phone's launchers and choosers (Microsoft.Phone.Tasks): Show records the task
// with the fields it was given where the host can read them (PhoneHost.ShownTasks). The photo
// chooser answers with the photo the host has supplied, else Cancel, on the UI thread.
using System;
using System.IO;
using Stubs.Phone;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }

    public enum MarketplaceContentType
    {
        Applications = 1,
        Music = 2
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; set; }
    }

    public sealed class ShareMediaTask
    {
        public string FilePath { get; set; }
        /// <summary>
        /// Only recorded for the host here; on the phone Show leaves the app to open the launcher.
        /// </summary>
        public void Show() { PhoneHost.Show(this); }
    }

    public sealed class SmsComposeTask
    {
        public string To { get; set; }
        public string Body { get; set; }
        public void Show() { PhoneHost.Show(this); }
    }

    public sealed class ShareLinkTask
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public Uri LinkUri { get; set; }
        public void Show() { PhoneHost.Show(this); }
    }

    public sealed class EmailComposeTask
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public void Show() { PhoneHost.Show(this); }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show() { PhoneHost.Show(this); }
    }

    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }
        public void Show() { PhoneHost.Show(this); }
    }

    public sealed class ShareStatusTask
    {
        public string Status { get; set; }
        public void Show() { PhoneHost.Show(this); }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() { PhoneHost.Show(this); }
    }

    public sealed class PhotoChooserTask
    {
        public bool ShowCamera { get; set; }
        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            PhoneHost.Show(this);
            byte[] photo = PhoneHost.SuppliedPhoto;
            var result = photo == null
                ? new PhotoResult { TaskResult = TaskResult.Cancel }
                : new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = new MemoryStream(photo, false) };
            // Completed comes back while the app stays in front; on the phone the chooser covers
            // the app, which is resumed before the result arrives.
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                EventHandler<PhotoResult> handler = Completed;
                if (handler != null)
                {
                    handler(this, result);
                }
            });
        }
    }
}
