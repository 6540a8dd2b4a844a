// Replacement of the Couchbase.Lite library for this project: the replication target, a Sync Gateway URL.
namespace Couchbase.Lite.Sync
{
    /// <summary>A replication target.</summary>
    public interface IEndpoint
    {
    }

    /// <summary>
    /// A remote database at a ws:// URL (host, port and database name, e.g.
    /// ws://127.0.0.1:4984/branchpos_client_db). This replacement reaches it over plain HTTP on
    /// the same host and port.
    /// </summary>
    public sealed class URLEndpoint : IEndpoint
    {
        public URLEndpoint(Uri url) => Url = url;

        public Uri Url { get; }
    }
}
