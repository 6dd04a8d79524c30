// The host's part: starts the stand-ins, then makes the calls that the engine and the game's
// scripts make into each part named on the command line (all by default), printing what came back.
using System;
using System.Collections.Generic;
using Stubs.Internet;
using Stubs.Phone;
using Stubs.Services;

namespace Example
{
    internal static partial class Program
    {
        private static readonly Dictionary<string, Action> parts = new Dictionary<string, Action>
        {
            { "Analytics", Analytics },
            { "Facebook", Facebook },
            { "WinPhoneEssentials", WinPhoneEssentials },
            { "WinPhoneSocialNetworking", WinPhoneSocialNetworking },
            { "SOMAWP8", Soma },
            { "SystemCollections", SystemCollections },
        };

        private static int Main(string[] args)
        {
            using (var internet = new LoopbackInternet())
            {
                PhoneHost.Start();
                PushService.Register(internet);
                CollectorService.Register(internet);
                TwitterService.Register(internet);
                FacebookService.Register(internet);
                AdServer.Register(internet);
                foreach (string name in args.Length > 0 ? args : new List<string>(parts.Keys).ToArray())
                {
                    Action part;
                    if (!parts.TryGetValue(name, out part))
                    {
                        Console.WriteLine("unknown part " + name + "; parts: " + string.Join(" ", parts.Keys));
                        return 1;
                    }
                    Console.WriteLine("== " + name);
                    part();
                }
            }
            return 0;
        }
    }
}
