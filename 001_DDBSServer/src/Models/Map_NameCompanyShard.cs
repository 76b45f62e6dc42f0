/*
 * Declares, as a typed index class, the same map/reduce index that RavenDB.PutIndexes puts as
 * strings: it counts samples per Name, Company and Shard. The map emits one entry per sample with
 * Count 1, the reduce groups those entries by the triple and sums the counts, and Result describes
 * the shape of each entry.
 */
using System;
using System.Linq;
using System.Web;

namespace DDBS_Server.Models
{
    using Raven.Client.Indexes;

    /// <summary>
    /// Original index name: Map_NameCompanyShard
    /// </summary>
    public class Map_NameCompanyShard : AbstractIndexCreationTask<Sample, Map_NameCompanyShard.Result>
    {
        public Map_NameCompanyShard()
        {
            // Each sample yields a single entry with Count 1, so the reduce can add up counts
            // instead of counting rows.
            this.Map = samples => from sample in samples
                                  select new
                                  {
                                      sample.Name,
                                      sample.Company,
                                      sample.Shard,
                                      Count = 1
                                  };
            // Entries with equal Name, Company and Shard merge into one; three such samples reduce
            // to Count 3, and reducing already-reduced results keeps the same sum.
            this.Reduce = results => from result in results
                                     group result by new { result.Name, result.Company, result.Shard }
                                 into g
                                     select new
                                     {
                                         Name = g.Key.Name,
                                         Company = g.Key.Company,
                                         Shard = g.Key.Shard,
                                         Count = g.Sum(x => x.Count)
                                     };
        }
        
        /// <summary>
        /// The index-entry created by the index
        /// </summary>
        public class Result
        {
            public string Name { get; set; }
            
            public string Company { get; set; }
            
            public string Shard { get; set; }
            
            /// <summary>
            /// Number of samples that share this Name, Company and Shard.
            /// </summary>
            public int Count { get; set; }
        }
    }
}
