using Raven.Client;
using Raven.Client.Document;

namespace DDBS_Server.Models
{
    /// <summary>
    /// The server's own database, which holds the Shard documents; its address is the "RavenDB"
    /// connection string.
    /// </summary>
    public static class RavenContext
    {
        public static readonly IDocumentStore ServerDB =
            new DocumentStore { ConnectionStringName = "RavenDB" }.Initialize();

        public static IDocumentSession CreateSession()
        {
            return ServerDB.OpenSession();
        }
    }
}
