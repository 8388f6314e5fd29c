/*
 * Runs the Web API program in memory: WebApiConfig.Register wires routes and storage to a
 * per-instance temporary data file and the seed file. An HttpClient built on the HttpServer then
 * sends each request through the full handler pipeline without opening a socket. Send stores the
 * last response code in Status, which tests read right after each call, so calls on one instance
 * must be made one at a time. Stored reads the data file as written, Remote calls RemoteServer.Run
 * directly, and Dispose removes both files. Parallel test runs are turned off for the whole
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Routing;
using BRARENEX.Rush.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRARENEX.Tests
{
    /// <summary>
    /// The program as Application_Start joins it, in memory, on a fresh data file made from the seed.
    /// </summary>
    public class Api : IDisposable
    {
        /// <summary>
        /// Bearer tokens for the Authorization header. Every helper defaults to the admin token, so
        /// a test passes CustomerToken, or null for no header, to act as someone else.
        /// </summary>
        public const string AdminToken = "admin-seed-token";
        public const string CustomerToken = "customer-seed-token";

        /// <summary>
        /// Goes five directories up from the test output folder to the web project, where
        /// App_Data/seed.json lives; a different output depth breaks this path.
        /// </summary>
        private static readonly string WebRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "../../../../../BRARENEX.Rush.Api"));

        private readonly string _dataFile = Path.GetTempFileName();
        private readonly HttpServer _server;
        private readonly HttpClient _client;

        public Api()
        {
            // GetTempFileName creates the file empty; deleting it keeps only a unique path, so
            // Register does not meet an existing empty data file.
            File.Delete(_dataFile);
            var config = new HttpConfiguration();
            WebApiConfig.Register(config, Routes, _dataFile, Path.Combine(WebRoot, "App_Data/seed.json"));
            // Error details are always included, so a failing response carries the exception text
            // in its JSON.
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            _server = new HttpServer(config);
            _client = new HttpClient(_server);
        }

        public HttpStatusCode Status { get; private set; }

        /// <summary>
        /// The MVC routes of the trigger screens.
        /// </summary>
        public RouteCollection Routes { get; } = new RouteCollection();

        /// <summary>
        /// Sends the call and returns the JSON it answered; Status holds the status code.
        /// </summary>
        public JToken Send(HttpMethod method, string path, object body = null, string token = AdminToken)
        {
            var request = new HttpRequestMessage(method, "http://localhost/" + path);
            if (token != null)
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            if (body != null)
            {
                // Anonymous objects are serialized by Json.NET with their property names exactly
                // as written in the tests.
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            // Blocks on .Result so the tests stay synchronous.
            var response = _client.SendAsync(request).Result;
            Status = response.StatusCode;
            // A missing or empty body yields null instead of reaching JToken.Parse; a non-JSON
            // body would throw there.
            var text = response.Content == null ? "" : response.Content.ReadAsStringAsync().Result;
            return text.Length == 0 ? null : JToken.Parse(text);
        }

        public JToken Get(string path, string token = AdminToken)
        {
            return Send(HttpMethod.Get, path, null, token);
        }

        public JToken Post(string path, object body, string token = AdminToken)
        {
            return Send(HttpMethod.Post, path, body, token);
        }

        public JToken Put(string path, object body, string token = AdminToken)
        {
            return Send(HttpMethod.Put, path, body, token);
        }

        public JToken Delete(string path, string token = AdminToken)
        {
            return Send(HttpMethod.Delete, path, null, token);
        }

        public JObject Stored()
        {
            return JObject.Parse(File.ReadAllText(_dataFile));
        }

        /// <summary>
        /// Runs a command on a managed server's stand-in directly, as something done outside the panel.
        /// </summary>
        public List<Dictionary<string, object>> Remote(string server, string command, object parameters)
        {
            // The JObject round trip turns an anonymous object into a string-keyed dictionary;
            // nested values stay Json.NET tokens.
            return RemoteServer.Run(server, command, JObject.FromObject(parameters).ToObject<Dictionary<string, object>>());
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
            File.Delete(_dataFile);
            // Also removes the sibling file Register may create, e.g. tmp1A.tmp gives
            // tmp1A.servers.json; File.Delete does not throw when it is absent.
            File.Delete(Path.ChangeExtension(_dataFile, ".servers.json"));
        }
    }
}
