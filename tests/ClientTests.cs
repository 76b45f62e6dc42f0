extern alias client;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DDBS_Server.APIControllers;
using Xunit;
using Form1 = client::DDBS_test.Form1;

namespace Tests
{
    /// <summary>
    /// Shows the client's Form1 under Xvfb (DISPLAY set by .ci/run) and reads its log box.
    /// </summary>
    public class ClientTests : MarshalByRefObject
    {
        static readonly string ClientFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../002_DDBStest/src/bin/Debug/net48"));

        public string ReadLogOfShownForm()
        {
            Application.EnableVisualStyles();
            using (var form = new Form1())
            {
                form.Show();
                Application.DoEvents();
                return ((TextBox)typeof(Form1).GetField("log", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text;
            }
        }

        // The client runs from a copy of its folder, where the server's assembly can't be found, as in
        // its own program.
        static string ShowAndReadLog(Func<string, string> editConfig)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            foreach (var file in Directory.GetFiles(ClientFolder).Concat(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*xunit*.dll")).Concat(new[] { typeof(ClientTests).Assembly.Location }))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var config = Path.Combine(folder, "Shard_config.xml");
            File.WriteAllText(config, editConfig(File.ReadAllText(config)));
            var domain = AppDomain.CreateDomain("client", null, new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "DDBS_test.exe.config") });
            return ((ClientTests)domain.CreateInstanceAndUnwrap("Tests", typeof(ClientTests).FullName)).ReadLogOfShownForm();
        }

        [Fact]
        public void Start_LogsTheSamplesOfEveryShard()
        {
            RavenDBTests.EnsureShards();
            var name = Guid.NewGuid().ToString();
            var raven = new RavenDB();
            raven.StoreSample(RavenDBTests.NewSample(name + "a", "JG", 1, 10, 5, 2));
            raven.StoreSample(RavenDBTests.NewSample(name + "b", "JG1", 7, 3));

            var log = ShowAndReadLog(config => config);

            Assert.Contains("Name: " + name + "a, Shard: JG => 1:10.0; 2:5.0; 3:2.0\r\n", log);
            Assert.Contains("Name: " + name + "b, Shard: JG1 => 7:3.0\r\n", log);
            Assert.DoesNotContain("--offline--", log);
        }

        [Fact]
        public void Start_WithNoShardReachable_LogsOffline()
        {
            Assert.Contains("--offline--", ShowAndReadLog(config => config.Replace(":8081", ":8091").Replace(":8082", ":8092")));
        }
    }
}
