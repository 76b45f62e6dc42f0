using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DDBS_Server.APIControllers;
using DDBS_Server.Models;
using DDBS_test;
using Raven.Client.Document;
using Xunit;
using Sample = DDBS_Server.Models.Sample;
using Peak = DDBS_Server.Models.Peak;

namespace Tests
{
    /// <summary>
    /// Runs the RavenDB class against the RavenDB stand-ins on 8081 (server database, shard JG)
    /// and 8082 (shard JG1) that .ci/run starts.
    /// </summary>
    public class RavenDBTests
    {
        internal static void EnsureShards()
        {
            using (var session = RavenContext.CreateSession())
            {
                var names = session.Query<Shard>().ToList().Select(s => s.Name).ToList();
                if (!names.Contains("JG"))
                    session.Store(new Shard("JG", "http://localhost:8081", "DDBS"));
                if (!names.Contains("JG1"))
                    session.Store(new Shard("JG1", "http://localhost:8082", "DDBS"));
                session.SaveChanges();
            }
        }

        internal static Sample NewSample(string name, string shard, double m, params float[] vs)
        {
            return new Sample { Name = name, Shard = shard, Peaks = vs.Select((v, i) => new Peak(m + i, v)).ToList() };
        }

        internal static void IndexesPut(string message)
        {
            Assert.True(message == "--Indexes created--" || message.Contains("index already exists"), message);
        }

        public RavenDBTests()
        {
            EnsureShards();
            new RavenDB().PutIndexes();
        }

        [Fact]
        public void PutIndexesAndShardList_CoverEveryShard()
        {
            var raven = new RavenDB();
            Assert.Equal(new[] { "JG", "JG1" }, raven.GetShardNames());
            // A second put of the same index is refused by the client, so an earlier test may have put them.
            Assert.All(raven.PutIndexes(), IndexesPut);
            foreach (var url in new[] { "http://localhost:8081", "http://localhost:8082" })
                using (var store = new DocumentStore { Url = url, DefaultDatabase = "DDBS" }.Initialize())
                    Assert.NotNull(store.DatabaseCommands.GetIndex("SamplesByTopPeaks"));
        }

        [Fact]
        public void StoredSamples_LandOnTheirShard_AndGetAllBringsBoth()
        {
            var name = Guid.NewGuid().ToString();
            var raven = new RavenDB();
            Assert.Equal("--stored--", raven.StoreSample(NewSample(name + "a", "JG", 1, 10, 5, 2)));
            var onJG1 = NewSample(name + "b", "JG1", 1, 10, 5, 2);
            Assert.Equal("--stored--", raven.StoreSample(onJG1));

            Assert.Equal(name + "b", new RavenDB("JG1").GetSampleByID(onJG1.Id).Name);
            Assert.Null(new RavenDB("JG").GetSampleByID(onJG1.Id));
            var all = new RavenDB().GetAllSamples().Select(s => s.Name).ToList();
            Assert.Contains(name + "a", all);
            Assert.Contains(name + "b", all);
        }

        [Fact]
        public void GetSamplesByTopPeaks_MatchesWithinTolerancesOnBothShards()
        {
            double m = new Random().Next(10000, 900000);
            var name = Guid.NewGuid().ToString();
            var raven = new RavenDB();
            raven.StoreSample(NewSample(name + "same", "JG", m, 100, 50, 20, 1));
            raven.StoreSample(NewSample(name + "near", "JG1", m + 0.05, 101, 50, 20));
            raven.StoreSample(NewSample(name + "shifted", "JG1", m + 0.5, 100, 50, 20));
            raven.StoreSample(NewSample(name + "ratio", "JG", m, 100, 20, 10));
            raven.StoreSample(NewSample(name + "order", "JG", m, 20, 50, 100));

            var found = raven.GetSamplesByTopPeaks(NewSample("q", null, m, 100, 50, 20), 0.1, 0.2f);

            Assert.Equal(new[] { name + "near", name + "same" }, found.Select(s => s.Name).OrderBy(n => n));
            Assert.All(found, s => Assert.Matches("^JG1?/samples/", s.Id));
        }

        [Fact]
        public void GetSamplesByTopPeaks_NeedsThreePeaks()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                new RavenDB().GetSamplesByTopPeaks(NewSample("q", null, 1, 100, 50), 0.1, 0.2f));
        }

        [Fact]
        public void OneShard_StoresSampleWithAttachment()
        {
            var raven = new RavenDB("JG1");
            var sample = NewSample("with data", "JG1", 1, 10, 5, 2);
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4 });
            using (var data = File.OpenRead(file))
                Assert.Equal("--stored--", raven.StoreSample(sample, data));

            Assert.Equal("with data", raven.GetSampleByID(sample.Id).Name);
            var attachment = raven.GetSampleAtch(sample.Id);
            var bytes = new MemoryStream();
            attachment.Data().CopyTo(bytes);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, bytes.ToArray());
        }

        [Fact]
        public void UnknownShardName_FailsTheConstructor()
        {
            Assert.Throws<InvalidOperationException>(() => new RavenDB("nowhere"));
        }

        [Fact]
        public void UnreachableShard_SkippedByQueries_ReportedByOtherCommands()
        {
            var down = new Shard("down", "http://localhost:8089", "DDBS");
            using (var session = RavenContext.CreateSession())
            {
                session.Store(down);
                session.SaveChanges();
                try
                {
                    var raven = new RavenDB();
                    var name = Guid.NewGuid().ToString();
                    raven.StoreSample(NewSample(name, "JG1", 1, 10, 5, 2));

                    Assert.Contains(name, raven.GetAllSamples().Select(s => s.Name));
                    Assert.NotEqual("--stored--", raven.StoreSample(NewSample(name, "down", 1, 10, 5, 2)));
                    var messages = raven.PutIndexes();
                    IndexesPut(messages[1]);
                    Assert.NotEqual("--Indexes created--", messages[2]);
                }
                finally
                {
                    session.Delete(down);
                    session.SaveChanges();
                }
            }
        }
    }
}
