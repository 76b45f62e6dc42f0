/*
 * Serves sample data over Web API, handing each action to a new RavenDB wrapper that is disposed
 * when the action returns, so no database state is kept between requests. Get(id) builds a
 * synthetic sample and stores it. storeRandSamples stores a posted batch and joins the failure
 * messages. GetSamples searches by top peaks within the posted tolerances. StoreSamples reads an
 * uploaded multipart form to disk.
 */
using DDBS_Server.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace DDBS_Server.APIControllers
{
    public class SamplesController : ApiController
    {
        // GET api/samples
        public string Get()
        {
            return "SamplesAPIController";
        }
        
        [HttpGet]
        [Route("api/samples/putindexes")]
        public string[] PutIndexes()
        {
            using (RavenDB raven = new RavenDB())
                return raven.PutIndexes();
        }
        
        [Route("api/samples/shardlist")]
        [HttpGet]
        public string ShardList()
        {
            using (RavenDB raven = new RavenDB())
                return string.Join(";", raven.GetShardNames());
        }

        [Route("api/samples/getall")]
        [HttpGet]
        public List<Sample> GetAll()
        {
            using (RavenDB raven = new RavenDB())
                return raven.GetAllSamples();
        }
        
        // GET api/samples/5
        public string Get(int id)
        {
            Random rand = new Random();

            Sample newSample = new Sample();
            newSample.Name = "Sample " + id;
            // Every generated sample goes to the fixed shard "JG1", whatever the id.
            newSample.Shard = "JG1";
            // First arguments run from id-0.87 up to id+0.3, e.g. 4.13 to 5.3 for id 5; second
            // arguments are random integers from 1 to 199, since Next excludes its upper bound.
            newSample.Peaks = new List<Peak>()
            {
                new Peak(id, rand.Next(1, 200)),
                new Peak(id + 0.2, rand.Next(1, 200)),
                new Peak(id + 0.3, rand.Next(1, 200)),
                new Peak(id - 0.05, rand.Next(1, 200)),
                new Peak(id - 0.38, rand.Next(1, 200)),
                new Peak(id - 0.4, rand.Next(1, 200)),
                new Peak(id - 0.52, rand.Next(1, 200)),
                new Peak(id - 0.8, rand.Next(1, 200)),
                new Peak(id - 0.83, rand.Next(1, 200)),
                new Peak(id - 0.87, rand.Next(1, 200))
            };

            using (RavenDB raven = new RavenDB())
                return raven.StoreSample(newSample);
        }

        [Route("api/samples/getsamplesbtp")]
        [HttpPost]
        public List<Sample> GetSamples([FromBody] SamplesRequest request)
        {
            using (RavenDB raven = new RavenDB())
                return raven.GetSamplesByTopPeaks(request.simSample, request.tolerance, request.ratioTolerance);
        }

        [Route("api/samples/storeRandSamples")]
        [HttpPost]
        public string storeRandSamples([FromBody] List<Sample> samples)
        {
            // Each sample's error text is answered in place of "stored".
            var errors = new List<string>();
            using (RavenDB raven = new RavenDB())
                foreach (Sample samp in samples)
                {
                    string result = raven.StoreSample(samp);
                    // Any result other than the exact text "--stored--" counts as a failure and is
                    // kept for the reply.
                    if (result != "--stored--")
                        errors.Add(result);
                }

            // An empty or fully stored batch answers "stored"; otherwise one failure message per
            // line, e.g. two failures out of five give two lines.
            return errors.Count == 0 ? "stored" : string.Join(Environment.NewLine, errors);
        }

        // POST api/samples/storeSamples
        [HttpPost]
        [Route("api/samples/storeSamples")]
        public async Task<HttpResponseMessage> StoreSamples()
        {
            string path = HttpContext.Current.Server.MapPath("~/samplesDEF.json");
            // The provider writes uploaded file parts under the mapped path as its root, while
            // reading the request body.
            MultipartFormDataStreamProvider streamProvider = new MultipartFormDataStreamProvider(path);
            await Request.Content.ReadAsMultipartAsync(streamProvider);

            // OK is sent only after the whole multipart body has been read; a read failure throws
            // before this line.
            return this.Request.CreateResponse(HttpStatusCode.OK);
        }
    }
}
