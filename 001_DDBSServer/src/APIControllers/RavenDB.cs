/*
 * Gives the server's RavenDB access to sample documents split over several database shards. Each
 * constructor first reads the list of Shard documents through RavenContext, falling back to one
 * local shard when that read fails or finds none. The parameterless constructor then builds a
 * sharded store that routes each Sample by its Shard property, while the string constructor opens
 * a plain store on one named shard. PutIndexes writes the same index definitions to each shard
 * separately, and the store, query and load methods all open short sessions on whichever store the
 * constructor built. Most methods report failure through return values instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Raven.Client;
using Raven.Client.Shard;
using Raven.Client.Connection;
using System.Linq.Expressions;
using DDBS_Server.Models;
using DDBS_test;
using Raven.Client.Document;
using Raven.Abstractions.Indexing;
using System.IO;
using System.Diagnostics;

namespace DDBS_Server.APIControllers
{
    public class RavenDB : IDisposable
    {
        /// <summary>
        /// Per-shard document stores keyed by shard name; they become the shard map of the sharded
        /// store.
        /// </summary>
        private Dictionary<string, IDocumentStore> shardStores;
        /// <summary>
        /// Shard list loaded by the constructor; PutIndexes and GetShardNames follow its order.
        /// </summary>
        private List<Shard> shards;

        private ShardStrategy shardStrategy;
        /// <summary>
        /// Either the initialized sharded store or a single-shard store, depending on which
        /// constructor ran; every data method goes through it.
        /// </summary>
        private IDocumentStore store;      
        private Raven.Client.FileSystem.IFilesStore fstore;

        public RavenDB()
        {
            using (var session = RavenContext.CreateSession())
            {
                try
                {
                    // An empty result is turned into an exception so that it takes the same
                    // fallback path as a failed query.
                    shards = session.Query<Shard>().ToList();
                    if (shards.Count == 0)
                        throw new Exception();
                }
                catch
                {
                    // The fallback shard is named "local" and points at the RavenContext server
                    // URL with database "DDBS".
                    shards = new List<Shard> { new Shard("local", RavenContext.ServerDB.Url, "DDBS") };
                }
            };

            //create a shardstore for each of the shard's URLs
            shardStores = new Dictionary<string, IDocumentStore>();
            foreach (Shard shard in shards)
            {
                // Dictionary.Add throws if two Shard documents share a name, so shard names must
                // be unique.
                shardStores.Add(shard.Name, new DocumentStore { Url = shard.URL, DefaultDatabase = shard.DB });
            }

            // Each Sample goes to the store whose key equals its Shard value, so a sample's Shard
            // must match one of the shard names.
            shardStrategy = new ShardStrategy(shardStores)
              .ShardingOn<Sample>(s => s.Shard);

            // Disable the sharding error handling, otherwise, call to index won't be sent.
            shardStrategy.ShardAccessStrategy = new SequentialShardAccessStrategy();
            // The handler returns false for failing requests that carry no query and true for
            // those that do, so queries and other commands get different handling of a shard
            // error.
            shardStrategy.ShardAccessStrategy.OnError += (failingCommands, requestData, exception) =>
            {
                if (requestData.Query == null)
                    return false;
                return true;
            };

            //create a shardedDocumentStore, based on the defined shardstores & shardstrategy
            store = new ShardedDocumentStore(shardStrategy).Initialize();
        }

        /// <summary>
        /// Connects to a single shard chosen by name, with no sharding strategy, using the same
        /// shard list and fallback as the parameterless constructor.
        /// </summary>
        public RavenDB(string selShard)
        {
            using (var session = RavenContext.CreateSession())
            {
                try
                {
                    shards = session.Query<Shard>().ToList();
                    if (shards.Count == 0)
                        throw new Exception();
                }
                catch
                {
                    shards = new List<Shard> { new Shard("local", RavenContext.ServerDB.Url, "DDBS") };
                }
            }

            try
            {
                // If the name matches no shard, First throws; the exception is traced and
                // rethrown, so no instance is left without a store.
                var shard = shards.Where(s => s.Name.Equals(selShard)).First();
                // The database is always "DDBS" here, whatever the shard's DB field says.
                store = new DocumentStore { Url = shard.URL, DefaultDatabase = "DDBS" }.Initialize();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                throw;
            }

        }

        // Disposes the store and, for the sharded store, every shard's store.
        public void Dispose()
        {
            store.Dispose();
        }

        //Put Indexes into all shards
        public string[] PutIndexes()
        {
            // One message per shard, in the same order as shards, so the caller can match each
            // result to its shard.
            string[] message = new string[shards.Count];
            var i = 0;
            foreach (Shard shard in shards)
            {
                try
                {
                    // A separate store per shard, because an index definition has to be put on
                    // each database on its own.
                    IDocumentStore store = new DocumentStore { Url = shard.URL, DefaultDatabase = shard.DB };
                    
                    //Create APIController's indexes
                    using (store)
                    {
                        store.Initialize();

                        // Indexes each sample by its three highest peaks by V: P1–P3 hold their M
                        // values and R1, R2 the ratios of neighbouring V values; for V values 100,
                        // 50 and 25, R1 = 2 and R2 = 2.
                        store.DatabaseCommands.PutIndex("SamplesByTopPeaks",
                            new IndexDefinition
                            {
                                Map = @"from sample in docs.samples
                                let toppeaks = sample.Peaks.OrderByDescending(p => p.V).Take(3)
                                select new
                                {
                                    P1 = toppeaks[0].M,
                                    P2 = toppeaks[1].M,
                                    P3 = toppeaks[2].M,
                                    R1 = toppeaks[0].V / toppeaks[1].V,
                                    R2 = toppeaks[1].V / toppeaks[2].V,
                                };"
                            });

                        // Map/reduce that counts samples per distinct Name, Company and Shard
                        // triple; it mirrors the Map_NameCompanyShard class.
                        store.DatabaseCommands.PutIndex("Map_NameCompanyShard",
                            new IndexDefinition
                            {
                                Map = @"from sample in docs.samples
                                select new
                                {
                                    sample.Name,
                                    sample.Company,
                                    sample.Shard,
                                    Count = 1
                                };",
                                Reduce = @"from result in results
                                    group result by new { result.Name, result.Company, result.Shard } into g
                                    select new
                                    {
                                        Name = g.Key.Name,
                                        Company = g.Key.Company,
                                        Shard = g.Key.Shard,
                                        Count = g.Sum(x => x.Count)
                                    };"
                            });

                        store.DatabaseCommands.PutIndex("SamplesByName",
                            new IndexDefinition
                            {
                                Map = @"from sample in docs.samples
                                    select new { sample.Name };",
                            });

                        store.DatabaseCommands.PutIndex("SamplesByAuthor",
                            new IndexDefinition
                            {
                                Map = @"from sample in docs.samples
                                    select new { sample.Author };",
                            });

                        store.DatabaseCommands.PutIndex("SamplesByCompany",
                            new IndexDefinition
                            {
                                Map = @"from sample in docs.samples
                                    select new { sample.Company };",
                            });

                        store.DatabaseCommands.PutIndex("SampleById",
                            new IndexDefinition
                            {
                                Map = @"from sample in docs.samples
                                    select new { sample.Id };"
                            });
                    };

                    message[i] = "--Indexes created--";
                }
                catch (Exception e)
                {
                    // A failure on one shard is recorded as exception text and the loop goes on to
                    // the next shard.
                    message[i] = e.ToString();
                }
                i++;
            }
            return message;
        }
        
        public List<string> GetShardNames()
        {
            return shards.Select(s => s.Name).ToList();

        }


        /// <summary>
        /// Returns "--stored--" on success or the exception text on failure; it never throws for
        /// storage errors.
        /// </summary>
        public string StoreSample(Sample sample)
        {
            using (var session = store.OpenSession())
            {
                try
                {
                    session.Store(sample);
                    session.SaveChanges();
                    return "--stored--";
                }
                catch (Exception e)
                {
                    return e.ToString();
                }
            }
        }

        public string StoreSample(Sample sample, FileStream data)
        {
            using (var session = store.OpenSession())
            {
                try
                {
                    // Store must come first so that sample.Id has been set before the attachment
                    // key is built from it.
                    session.Store(sample);
                    // The attachment is written straight away through the database commands,
                    // separately from the session's SaveChanges.
                    store.DatabaseCommands.PutAttachment(sample.Id, null, data, null);
                    session.SaveChanges();
                    return "--stored--";
                }
                catch (Exception e)
                {
                    return e.ToString();
                }
            }
        }

        public List<Sample> GetAllSamples()
        {
            using (var session = store.OpenSession())
            {
                List<Sample> samples = new List<Sample>();
                try
                {
                    // Any query failure gives an empty list, so callers can't tell an error from
                    // having no samples.
                    samples = session.Query<Sample>().ToList();
                    return samples;
                }
                catch
                {
                    return samples;
                }
            }
        }


        public List<Sample> GetSamplesByTopPeaks(Sample simSample, double tolerance, float ratioTolerance)
        {
            // The reference sample needs at least three peaks; with fewer, the indexing below
            // throws before the try block, so the exception reaches the caller.
            var simPeaks = simSample.Peaks.OrderByDescending(p => p.V).Take(3).ToList();
            // Ratios are computed as float and widened to double only for the range bounds; peaks
            // V 90, 30, 10 give tmpR1 = 3 and tmpR2 = 3.
            float tmpR1 = simPeaks[0].V / simPeaks[1].V;
            float tmpR2 = simPeaks[1].V / simPeaks[2].V;
            List<Sample> samples;

            using (var session = store.OpenSession())
            {
                samples = new List<Sample>();
                try
                {
                    // Each of the three peak masses must lie within ±tolerance (M = 100 with
                    // tolerance 0.5 gives 99.5 to 100.5) and each ratio within ±ratioTolerance,
                    // with all five ranges combined by And.
                    samples = session
                        .Advanced.DocumentQuery<Sample, SamplesByTopPeaks>()
                        .WhereBetweenOrEqual("P1_Range", simPeaks[0].M - tolerance, simPeaks[0].M + tolerance)
                        .WhereBetweenOrEqual("P2_Range", simPeaks[1].M - tolerance, simPeaks[1].M + tolerance)
                        .WhereBetweenOrEqual("P3_Range", simPeaks[2].M - tolerance, simPeaks[2].M + tolerance)
                        .WhereBetweenOrEqual("R1_Range", (double)(tmpR1 - ratioTolerance), (double)(tmpR1 + ratioTolerance))
                        .WhereBetweenOrEqual("R2_Range", (double)(tmpR2 - ratioTolerance), (double)(tmpR2 + ratioTolerance))
                        .UsingDefaultOperator(Raven.Abstractions.Data.QueryOperator.And)
                        .ToList();

                    foreach (Sample item in samples)
                    {
                        // Sets each result's Id from the session's record of the loaded document.
                        item.Id = session.Advanced.GetDocumentId(item);
                    }
                    return samples;
                }
                catch (Exception)
                {
                    // On failure this returns the empty list created above, because samples is
                    // only replaced once the whole query succeeds.
                    return samples;
                }
            }
        }

        //Return a single sample object
        public Sample GetSampleByID(string sid)
        {
            using (var session = store.OpenSession())
            {
                Sample sample = new Sample();
                try
                {
                    // A missing id gives Load's null; only an exception gives the empty Sample
                    // created above.
                    sample = session.Load<Sample>(sid);
                    return sample;
                }
                catch (Exception)
                {
                    return sample;
                }
            }
        }

        public Raven.Abstractions.Data.Attachment GetSampleAtch(string sid)
        {
            using (var session = store.OpenSession())
            {
                try
                {
                    // Fetches the attachment stored under the sample id by StoreSample; any error
                    // gives null.
                    return store.DatabaseCommands.GetAttachment(sid);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

    }
}
