/*
 * Holds one measured sample as stored in RavenDB: naming fields, the shard name used to route it,
 * and its list of peaks. The constructors fill subsets of the fields, ToString formats it for the
 * log, and getMs and getVs project the peaks into parallel arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DDBS_test
{
    public class Sample
    {
        private string name;
        private string author;
        private string company;
        private string shard;
        private string originShard;

        private List<Peak> peaks;

        public string Name { get => name; set => name = value; }

        public string Author { get => author; set => author = value; }

        public string Company { get => company; set => company = value; }

        /// <summary>
        /// This is the routing key, and it must equal a shard Name from the config for the sharded
        /// store to place the sample.
        /// </summary>
        public string Shard { get => shard; set => shard = value; }

        public string OriginShard { get => originShard; set => originShard = value; }



        public List<Peak> Peaks { get => peaks; set => peaks = value; }

        /// <summary>
        /// The parameterless constructor lets serializers create an instance and then set its
        /// properties.
        /// </summary>
        public Sample()
        {
        }

        public Sample(string Name)
        {
            this.Name = Name;
        }

        public Sample(string Name, List<Peak> Peaks)
        {
            this.Name = Name;
            this.Peaks = Peaks;


        }

        public Sample(string Name, string Shard, List<Peak> Peaks)
        {
            this.Name = Name;
            this.Shard = Shard;
            this.Peaks = Peaks;


        }

        public override string ToString()
        {
            // Each peak appears through its own ToString; a null Peaks list, as left by the
            // parameterless and name-only constructors, makes Join throw ArgumentNullException.
            string peaks = string.Join("; ", Peaks);
            return String.Format("Name: {0}, Shard: {1} => {2}", Name,Shard, peaks);
        }


        /// <summary>
        /// Index i in getMs and getVs refers to the same peak, since both follow the order of
        /// Peaks.
        /// </summary>
        public double[] getMs()
        {
            return Peaks.Select(p => p.M).ToArray();
        }

        public decimal[] getVs()
        {
            return Peaks.Select(p => p.V).ToArray();
        }


    }
}
