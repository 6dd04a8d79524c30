/*
 * Provides the shared test environment: one loopback internet, the started phone host, and the
 * stub push, collector, Twitter, Facebook and ad services registered on that internet. xUnit
 * creates it once for every class in the hosts collection and disposes it after them. A small test
 * checks that a plain HttpClient reaches handlers registered on the loopback internet.
 */
using System;
using System.Net.Http;
using Stubs.Internet;
using Stubs.Phone;
using Stubs.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The process-wide hosts every part runs on: started once for the whole run.
    /// </summary>
    public sealed class Hosts : IDisposable
    {
        /// <summary>
        /// Every stub service registers on this instance, and tests read the requests it records.
        /// </summary>
        public readonly LoopbackInternet Internet = new LoopbackInternet();

        public Hosts()
        {
            PhoneHost.Start();
            PushService.Register(Internet);
            CollectorService.Register(Internet);
            TwitterService.Register(Internet);
            FacebookService.Register(Internet);
            AdServer.Register(Internet);
        }

        public void Dispose()
        {
            // Only the loopback internet is disposed here.
            Internet.Dispose();
        }
    }

    /// <summary>
    /// Binds the hosts collection name to the Hosts fixture, so xUnit builds one Hosts for all
    /// classes marked with that collection.
    /// </summary>
    [CollectionDefinition("hosts")]
    public sealed class HostsCollection : ICollectionFixture<Hosts>
    {
    }

    [Collection("hosts")]
    public class LoopbackInternetTests
    {
        private readonly Hosts hosts;

        public LoopbackInternetTests(Hosts hosts)
        {
            this.hosts = hosts;
        }

        [Fact]
        public void AnUnchangedHttpClientReachesTheHandlerOfAFixedHttpsHost()
        {
            // The handler echoes method, path with query and body, so the reply shows what the
            // request carried.
            hosts.Internet.Register("fixed.example", r => LoopbackResponse.Text(r.Method + " " + r.Path + r.Url.Query + " " + r.BodyText));

            using (var client = new HttpClient())
            {
                // The URL is https, yet the registered handler answers, so a registered host is
                // served by the loopback for HTTPS as well.
                HttpResponseMessage answer = client.PostAsync("https://fixed.example/a/b?x=1", new StringContent("body")).Result;

                Assert.Equal("POST /a/b?x=1 body", answer.Content.ReadAsStringAsync().Result);
                // An unregistered host gets a 404 instead of a network error.
                Assert.Equal(404, (int)client.GetAsync("http://unknown.example/").Result.StatusCode);
            }
        }
    }
}
