/*
 * Sends identity messages as text messages through the Twilio REST client, reading the account id,
 * token and sender number from app settings on each call. The send runs synchronously, its status
 * is traced, and a completed task is returned.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using System.Configuration;
using Microsoft.AspNet.Identity;
using Twilio;

namespace DDBS_Server
{
    public class SmsService : IIdentityMessageService
    {
        public Task SendAsync(IdentityMessage message)
        {
            var twilio = new TwilioRestClient(
                ConfigurationManager.AppSettings["TwilioSid"],
                ConfigurationManager.AppSettings["TwilioToken"]);
            var result = twilio.SendMessage(
                ConfigurationManager.AppSettings["TwilioFromPhone"],
                message.Destination,
                message.Body);

            Trace.TraceInformation(result.Status);

            return Task.FromResult(0);
        }
    }
}
