/*
 * Hosts the WCS program in memory through WebApplicationFactory, with its connection string
 * pointed at a new SQLite file and its MES URL overridable. It also owns the PlcServer instances
 * that tests start. Tests post JSON to controller routes through Post, seed rows with Add, and
 * rely on Dispose to close the service, drop PLC links and stop the servers, in that order. Test
 * parallelization is off because WCSService, Helper.Token and the fixed loopback endpoints are
 * shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using DORDEBEX_Core.EFDbContext;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using PlcDevice;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORVOBEX.Tests
{
    /// <summary>
    /// The program as its start joins it, on a fresh SQLite file, with stand-in PLCs started on demand.
    /// </summary>
    public sealed class WcsHost : IDisposable
    {
        private readonly WebApplicationFactory<Program> _factory;
        /// <summary>
        /// Every server started through StartPlc is stopped on Dispose.
        /// </summary>
        private readonly List<PlcServer> _plcs = new List<PlcServer>();

        /// <summary>
        /// The MES URL defaults to port 1 on loopback; ServiceTests passes a live one.
        /// </summary>
        public WcsHost(string mesUrl = "http://127.0.0.1:1")
        {
            // A unique folder per host gives each test its own database file.
            Folder = Path.Combine(Path.GetTempPath(), "wcs-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b
                .UseSetting("ConnectionStrings:DefaultConnection", "Data Source=" + Path.Combine(Folder, "wcs.db"))
                .UseSetting("MES:Url", mesUrl));
            Client = _factory.CreateClient();
            // A new program starts with no MES token.
            DORDEBEX.Helper.Token = null;
        }

        public string Folder { get; }

        public HttpClient Client { get; }

        /// <summary>
        /// Starts a stand-in PLC at the endpoint, e.g. "127.0.0.2:102".
        /// </summary>
        public PlcServer StartPlc(string endPoint)
        {
            var plc = new PlcServer();
            plc.Start(IPEndPoint.Parse(endPoint));
            _plcs.Add(plc);
            return plc;
        }

        public T Post<T>(string route, object body = null)
        {
            // A null body is sent as empty JSON content rather than the text null.
            var content = new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            HttpResponseMessage response = Client.PostAsync(route, content).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            // A non-success status fails the test with the route and the response text.
            Assert.True(response.IsSuccessStatusCode, route + ": " + text);
            return JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>
        /// Adds rows through the program's own context.
        /// </summary>
        public void Add(params object[] rows)
        {
            // SaveChanges fills store-generated keys on the passed rows, which AddPlc reads back.
            using var context = new VOLContext();
            context.AddRange(rows);
            context.SaveChanges();
        }

        public void Dispose()
        {
            // The service and its PLC links close before the servers stop, since WCSService is
            // static and would otherwise carry into the next test.
            WCSService.CloseService();
            WCSService.DisconnectServer();
            _plcs.ForEach(p => p.Stop());
            Client.Dispose();
            _factory.Dispose();
        }
    }
}
