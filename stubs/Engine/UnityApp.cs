// Stand-in for the Unity player's app thread on the phone: BeginInvoke posts work to the one
// thread on which the engine runs game scripts.
using Stubs.Phone;

namespace UnityPlayer
{
    public delegate void AppCallbackItem();

    public static class UnityApp
    {
        internal static readonly LoopThread Thread = new LoopThread("Unity app thread");

        public static void BeginInvoke(AppCallbackItem item)
        {
            Thread.Post(() => item());
        }
    }
}
