// Stand-in for Silverlight's Deployment.Current.Dispatcher: the phone's one UI thread.
using System;
using Stubs.Phone;

namespace System.Windows
{
    public sealed class Deployment
    {
        private static readonly Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }

        public System.Windows.Threading.Dispatcher Dispatcher { get; } = new System.Windows.Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        internal static readonly LoopThread UiThread = new LoopThread("UI thread");

        /// <summary>
        /// Returns nothing, unlike Silverlight, whose BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            UiThread.Post(action);
        }
    }
}
