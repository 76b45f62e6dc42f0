using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using DDBS_Server.Models;
using DDBS_test;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs against the web app that .ci/run starts on 127.0.0.1:8080 (start-server.sh).
    /// </summary>
    public class WebAppTests
    {
        const string Site = "http://127.0.0.1:8080";
        readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });

        public WebAppTests()
        {
            RavenDBTests.EnsureShards();
        }

        string Get(string path, HttpStatusCode status = HttpStatusCode.OK)
        {
            var response = client.GetAsync(Site + path).Result;
            Assert.Equal(status, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        HttpResponseMessage Post(string path, HttpContent content)
        {
            return client.PostAsync(Site + path, content).Result;
        }

        HttpResponseMessage PostForm(string path, params string[] fields)
        {
            var values = new Dictionary<string, string>();
            for (int i = 0; i < fields.Length; i += 2)
                values[fields[i]] = fields[i + 1];
            return Post(path, new FormUrlEncodedContent(values));
        }

        [Fact]
        public void HomePages_OpenWithLayoutAndBundles()
        {
            var index = Get("/");
            Assert.Contains("Distributed database system for biological samples", index);
            Assert.Contains("/Content/css?v=", index);
            Assert.Contains("/bundles/jquery?v=", index);
            Assert.Contains("Distributed database system for biological samples", Get("/Home/About"));
            Assert.Contains("Contact", Get("/Home/Contact"));
        }

        [Fact]
        public void Databases_NeedSignIn_ThenListAndAddShards()
        {
            Assert.StartsWith("/Account/Login", client.GetAsync(Site + "/Databases").Result.Headers.Location.OriginalString);
            Assert.Contains("Wrong user name or password.",
                PostForm("/Account/Login", "userName", "admin", "password", "wrong").Content.ReadAsStringAsync().Result);
            Get("/Databases/Details/1", HttpStatusCode.Found);

            Assert.Equal(HttpStatusCode.Found, PostForm("/Account/Login?returnUrl=%2FDatabases", "userName", "admin", "password", "ddbs-admin").StatusCode);
            var name = "web" + Guid.NewGuid().ToString("N");
            // A post without the list page's anti-forgery token is refused.
            Assert.Equal(HttpStatusCode.InternalServerError, PostForm("/Databases/Add", "dbName", name, "dbIdentifier", "x", "dbURL", "http://localhost:8082", "dbShard", "DDBS").StatusCode);
            var token = System.Text.RegularExpressions.Regex.Match(Get("/Databases"), "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
            PostForm("/Databases/Add", "__RequestVerificationToken", token, "dbName", name, "dbIdentifier", "id-" + name, "dbURL", "http://localhost:8082", "dbShard", "DDBS");
            try
            {
                var list = Get("/Databases");
                Assert.Contains("<td>JG1</td><td>", list);
                Assert.Contains("<td>" + name + "</td><td>id-" + name + "</td><td>http://localhost:8082</td><td>DDBS</td>", list);
                foreach (var page in new[] { "Details", "Edit", "Delete" })
                    Get("/Databases/" + page + "/1");
                Assert.Equal("/Databases", PostForm("/Databases/Edit/1").Headers.Location.OriginalString);
            }
            finally
            {
                using (var session = RavenContext.CreateSession())
                {
                    foreach (var shard in session.Query<Shard>().ToList().Where(s => s.Name == name))
                        session.Delete(shard);
                    session.SaveChanges();
                }
            }
        }

        [Fact]
        public void SamplesApi_StoresOnNamedShards_AndTakesUploads()
        {
            Assert.Equal("\"SamplesAPIController\"", Get("/api/samples"));
            int id = new Random().Next(100000, 999999);
            Assert.Equal("\"--stored--\"", Get("/api/samples/" + id));
            var json = "[{\"Name\":\"rand" + id + "\",\"Shard\":\"JG\",\"Peaks\":[{\"M\":1,\"V\":3},{\"M\":2,\"V\":2},{\"M\":3,\"V\":1}]}]";
            Assert.Equal("\"stored\"", Post("/api/samples/storeRandSamples", new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Content.ReadAsStringAsync().Result);
            var unknownShard = new StringContent(json.Replace("\"JG\"", "\"nowhere\""), System.Text.Encoding.UTF8, "application/json");
            Assert.Contains("shard id 'nowhere'", Post("/api/samples/storeRandSamples", unknownShard).Content.ReadAsStringAsync().Result);
            var all = Get("/api/samples/getall");
            Assert.Contains("\"Name\":\"Sample " + id + "\",\"Author\":null,\"Company\":null,\"Shard\":\"JG1\"", all);
            Assert.Contains("\"Name\":\"rand" + id + "\"", all);

            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../001_DDBSServer/src/samplesDEF.json");
            int before = Directory.GetFiles(folder).Length;
            var upload = new MultipartFormDataContent { { new StringContent("{\"Name\":\"up\"}"), "file", "up.json" } };
            Assert.Equal(HttpStatusCode.OK, Post("/api/samples/storeSamples", upload).StatusCode);
            Assert.Equal(before + 1, Directory.GetFiles(folder).Length);
        }
    }
}
