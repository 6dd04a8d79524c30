/*
 * Drives the Facebook plug-in the way the engine does. It takes binding 3002 from the type
 * registry, creates an instance through it, and calls each FacebookCallBridge entry with a pinned
 * array of longs. Each slot holds a GC handle, a pointer to an unmanaged string, or a plain
 * number. Every callback completes a TaskCompletionSource that is waited on at once, so the calls
 * run strictly one after another.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Facebook;
using UnityEngine.Internal;
using UnityEngine.Internal.Types;
using WinRTBridge;

namespace Example
{
    internal static partial class Program
    {
        /// <summary>The engine's path: registry, binding, instance handle, then FacebookCallBridge.</summary>
        private static unsafe void Facebook()
        {
            object binding = GCHandle.FromIntPtr(FacebookTypeRegistry.GetUnityType(3002)).Target;
            // Strings travel as the address of an unmanaged UTF-16 copy, not as GC handles.
            Func<string, long> str = s => Marshal.StringToHGlobalUni(s).ToInt64();
            Func<object, long> handle = GCHandledObjects.ObjectToGCHandle;
            long Start()
            {
                long instance = GCHandledObjects.ObjectToGCHandle(((UnityTypeFactoryBase)binding).CreateInstance());
                var initialized = new TaskCompletionSource<bool>();
                InitDelegate onInit = () => initialized.SetResult(true);
                // Slot 0 carries the init callback's handle and slot 1 the app id string. The
                // other slots are passed as the plain numbers shown.
                long[] init = { handle(onInit), str("example-app"), 1, 0, 1, 0, 0, 0, 1, 0 };
                // Pinning keeps the array from moving while the bridge reads it through the
                // pointer.
                fixed (long* args = init)
                {
                    FacebookCallBridge.InvokeInit(instance, args);
                }
                // Blocks until onInit has run, so the instance is initialised before any other
                // call is made.
                Console.WriteLine("Init callback called: " + initialized.Task.Result);
                return instance;
            }
            long facebook = Start();

            Print("Login", facebook, callback => new[] { str("email,user_friends"), handle(callback) }, FacebookCallBridge.InvokeLogin);
            // Start() builds and initialises a second instance, so this asks a fresh instance for
            // the auth response left by the login above.
            Print("GetAuthResponse after a restart", Start(), callback => new[] { handle(callback) }, FacebookCallBridge.InvokeGetAuthResponse);
            // The 0 in slot 2 is handle 0, which GCHandledObjects turns into null.
            Print("API GET me", facebook, callback => new[] { str("me"), handle(global::Facebook.HttpMethod.GET), 0, handle(callback) }, FacebookCallBridge.InvokeApi);
            Print("AppRequest", facebook, callback => new[] { str("Come play with me!"), handle(new[] { "2002" }), 0, 0, 0, 0, str("Invite"), handle(callback) }, FacebookCallBridge.InvokeAppRequestWithRecipients);
            // Logout is given no argument array at all.
            FacebookCallBridge.InvokeLogout(facebook, null);
        }

        private unsafe delegate long Entry(long instance, long* args);

        /// <summary>
        /// The slots callback gets the delegate to embed in the array, and entry is the bridge
        /// method to call. The method then waits on the callback with no timeout, so a callback
        /// that never fires stalls the run here.
        /// </summary>
        private static unsafe void Print(string name, long facebook, Func<FacebookDelegate, long[]> slots, Entry entry)
        {
            var done = new TaskCompletionSource<FBResult>();
            fixed (long* args = slots(result => done.SetResult(result)))
            {
                entry(facebook, args);
            }
            FBResult answer = done.Task.Result;
            Console.WriteLine(name + ": text " + answer.Text + (answer.Error == null ? "" : ", error " + answer.Error));
        }
    }
}
