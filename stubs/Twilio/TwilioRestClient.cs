// Stand-in for the old Twilio helper library and Twilio's SMS service, which can't be reached here.
// It hands each message to Trace instead of sending it, and answers a status as the service would.
using System.Diagnostics;

namespace Twilio
{
    public class Message
    {
        public string Status { get; set; }
    }

    public class TwilioRestClient
    {
        private readonly string accountSid;
        private readonly string authToken;

        public TwilioRestClient(string accountSid, string authToken)
        {
            this.accountSid = accountSid;
            this.authToken = authToken;
        }

        public Message SendMessage(string from, string to, string body)
        {
            Trace.WriteLine(string.Format("SMS from {0} to {1}: {2}", from, to, body));
            bool complete = !string.IsNullOrEmpty(accountSid) && !string.IsNullOrEmpty(authToken)
                && !string.IsNullOrEmpty(from) && !string.IsNullOrEmpty(to);
            return new Message { Status = complete ? "queued" : "failed" };
        }
    }
}
