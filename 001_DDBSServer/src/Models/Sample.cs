using System.Collections.Generic;

namespace DDBS_Server.Models
{
    public class Sample
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public string Company { get; set; }
        public string Shard { get; set; }
        public List<Peak> Peaks { get; set; }
    }

    public class Peak
    {
        public double M { get; set; }
        public float V { get; set; }

        public Peak() { }

        public Peak(double m, float v)
        {
            M = m;
            V = v;
        }
    }

    public class SamplesRequest
    {
        public Sample simSample { get; set; }
        public double tolerance { get; set; }
        public float ratioTolerance { get; set; }
    }
}
