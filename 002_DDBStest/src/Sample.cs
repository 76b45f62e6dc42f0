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

        private List<Peak> peeks;

        public string Name { get => name; set => name = value; }

        public string Author { get => author; set => author = value; }

        public string Company { get => company; set => company = value; }

        /// <summary>
        /// Selects the target store; must equal a Name from Shard_config.xml.
        /// </summary>
        public string Shard { get => shard; set => shard = value; }

        public string OriginShard { get => originShard; set => originShard = value; }



        /// <summary>
        /// Null unless set, which ToString, getMs and getVs do not allow.
        /// </summary>
        // Stored as Peaks, the name the server's samples and its index map use.
        [Raven.Imports.Newtonsoft.Json.JsonProperty("Peaks")]
        public List<Peak> Peeks { get => peeks; set => peeks = value; }

        public Sample()
        {
        }

        public Sample(string Name)
        {
            this.Name = Name;
        }

        public Sample(string Name, List<Peak> Peeks)
        {
            this.Name = Name;
            this.Peeks = Peeks;


        }

        public Sample(string Name, string Shard, List<Peak> Peeks)
        {
            this.Name = Name;
            this.Shard = Shard;
            this.Peeks = Peeks;


        }

        public override string ToString()
        {
            // Three peaks give "p1; p2; p3", each part from Peak.ToString.
            string peeks = string.Join("; ", Peeks);
            return String.Format("Name: {0}, Shard: {1} => {2}", Name,Shard, peeks);
        }


        /// <summary>
        /// Values come in list order, so getMs()[i] and getVs()[i] belong to the same peak.
        /// </summary>
        public double[] getMs()
        {
            return Peeks.Select(p => p.M).ToArray();
        }

        public decimal[] getVs()
        {
            return Peeks.Select(p => p.V).ToArray();
        }


    }
}
