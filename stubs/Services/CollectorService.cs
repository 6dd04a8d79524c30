// Stand-in for the analytics collector, on the loopback internet at the host of the analytics
// part's default endpoint: records each POSTed report body and answers 200, or the status the
// host sets.
using System.Collections.Generic;
using Stubs.Internet;

namespace Stubs.Services
{
    public static class CollectorService
    {
        public const string Host = "data.collector.example";
        private static readonly List<byte[]> reports = new List<byte[]>();

        /// <summary>The status the collector answers with.</summary>
        public static int Status = 200;

        public static List<byte[]> Reports
        {
            get { lock (reports) { return new List<byte[]>(reports); } }
        }

        public static void Register(LoopbackInternet internet)
        {
            internet.Register(Host, request =>
            {
                if (request.Method != "POST")
                {
                    return LoopbackResponse.Text("", "text/plain", 405);
                }
                lock (reports)
                {
                    reports.Add(request.Body);
                }
                return LoopbackResponse.Text("", "text/plain", Status);
            });
        }
    }
}
