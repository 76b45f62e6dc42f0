/*
 * Defines a RavenDB index that maps each sample to the masses of its three highest-intensity peaks
 * and to two ratios between those intensities, so samples can be queried by their top peaks.
 */
using System.Linq;
using System.Web;
using Raven.Client.Indexes;

namespace DDBS_Server.Models
{
	public class SamplesByTopPeaks : AbstractIndexCreationTask<Sample, SamplesByTopPeaks.Result>
	{
		public class Result
		{
			public double P1 { get; set; }
			public double P2 { get; set; }
			public double P3 { get; set; }
			public float R1 { get; set; }
			public float R2 { get; set; }
		}

		public SamplesByTopPeaks()
		{
			Map = samples => from sample in samples
			                 select new
			                 {
				                 sample = sample,
				                 toppeaks = sample.Peaks.OrderByDescending(p => p.V).Take(3).ToList()
			                 }
			                 into z
			                 select new
			                 {
				                 // Peaks are ranked by V, highest first; for V of 10, 5 and 2, R1
				                 // is 2 and R2 is 2.5.
				                 P1 = z.toppeaks[0].M,
				                 P2 = z.toppeaks[1].M,
				                 P3 = z.toppeaks[2].M,
				                 R1 = z.toppeaks[0].V/z.toppeaks[1].V,
				                 R2 = z.toppeaks[1].V/z.toppeaks[2].V
			                 };
		}
	}
}
