using System.Diagnostics;
using System.IO;
using DDBS_Server;
using Microsoft.AspNet.Identity;
using Xunit;

namespace Tests
{
    public class SmsServiceTests
    {
        [Fact]
        public void SendAsync_SendsBodyFromConfiguredNumberAndTracesStatus()
        {
            var written = new StringWriter();
            var listener = new TextWriterTraceListener(written);
            Trace.Listeners.Add(listener);
            try
            {
                new SmsService().SendAsync(new IdentityMessage { Destination = "+15550199", Body = "code 1234" }).Wait();
                Trace.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("SMS from +15550100 to +15550199: code 1234", written.ToString());
            Assert.Contains("queued", written.ToString());
        }
    }
}
