/*
 * Builds a new binding object for each id the engine asks about and returns a handle that pins it.
 * Every non-zero pointer comes from GCHandle.Alloc, so it must be turned back with
 * GCHandle.FromIntPtr and freed. Until then the binding stays reachable and is never collected.
 */
namespace UnityEngine.Internal
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Maps the engine's ids 3001 to 3015 to this part's bindings, in the order the bindings are
    /// declared. Each call wraps a new binding in a GCHandle that the caller owns; other ids give
    /// IntPtr.Zero.
    /// </summary>
    public static class FacebookTypeRegistry
    {
        public static IntPtr GetUnityType(int id)
        {
            // Each call creates a fresh object, so asking twice for 3002 gives two different
            // handles to two separate bindings.
            switch (id)
            {
                case 3001: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.FBResultBinding()));
                case 3002: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.AbstractFacebookBinding()));
                case 3003: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.AsyncRequestStringBinding()));
                case 3004: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.FBAppEventNameBinding()));
                case 3005: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.FBAppEventParameterNameBinding()));
                case 3006: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.ReservedTypeBinder1()));
                case 3007: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.FBComponentFactoryBinding()));
                case 3008: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.ReservedTypeBinder2()));
                case 3009: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.ReservedTypeBinder3()));
                case 3010: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.HttpMethodBinding()));
                case 3011: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.FacebookCallBridge()));
                case 3012: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.ReservedTypeBinder4()));
                case 3013: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.ReservedTypeBinder5()));
                case 3014: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.IntegratedPluginCanvasLocationBinding()));
                case 3015: return GCHandle.ToIntPtr(GCHandle.Alloc(new Types.OGActionTypeBinding()));
                // Callers must check for IntPtr.Zero before passing it to GCHandle.FromIntPtr.
                default: return IntPtr.Zero;
            }
        }
    }
}
