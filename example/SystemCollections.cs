/*
 * Calls ArrayList and Hashtable through their bridge entry points as the engine would. Each
 * argument is wrapped in a GC handle inside a stack-allocated array of longs, calls without
 * arguments get null, and returned longs are turned back into objects with GCHandleToObject. The
 * extern alias picks these types from the assembly referenced as SystemCollections.
 */
extern alias SystemCollections;

using System;
using WinRTBridge;
using ArrayList = SystemCollections::System.Collections.ArrayList;
using Hashtable = SystemCollections::System.Collections.Hashtable;

namespace Example
{
    internal static partial class Program
    {
        /// <summary>The engine's calls: each argument and result travels as a GC handle.</summary>
        private static unsafe void SystemCollections()
        {
            long list = GCHandledObjects.ObjectToGCHandle(new ArrayList());
            foreach (object value in new object[] { 3, 1, 2 })
            {
                // A one-slot argument array holding the handle of the value passed in.
                long* add = stackalloc long[1];
                add[0] = GCHandledObjects.ObjectToGCHandle(value);
                ArrayList.bex(list, add);
            }
            ArrayList.bga(list, null);
            object[] sorted = (object[])GCHandledObjects.GCHandleToObject(ArrayList.bgc(list, null));
            Console.WriteLine("ArrayList sorted: " + string.Join(", ", sorted));

            // The table ignores case, so the "KEY" lookup below can match the entry stored under
            // "Key".
            long table = GCHandledObjects.ObjectToGCHandle(new Hashtable(StringComparer.OrdinalIgnoreCase));
            // Two slots: the key's handle, then the value's.
            long* set = stackalloc long[2];
            set[0] = GCHandledObjects.ObjectToGCHandle("Key");
            set[1] = GCHandledObjects.ObjectToGCHandle("value");
            Hashtable.bge(table, set);
            long clone = Hashtable.bgg(table, null);
            long* get = stackalloc long[1];
            get[0] = GCHandledObjects.ObjectToGCHandle("KEY");
            // The lookup goes to the table returned by bgg, not to the original.
            Console.WriteLine("Hashtable clone[\"KEY\"]: " + GCHandledObjects.GCHandleToObject(Hashtable.bgp(clone, get)));
            Console.WriteLine("Hashtable count: " + GCHandledObjects.GCHandleToObject(Hashtable.bgl(table, null)));
        }
    }
}
