// Replacement of the Couchbase.Lite library for this project: the replication target, a Sync Gateway URL.
namespace Couchbase.Lite.Sync
{
    /// <summary>A replication target.</summary>
    public interface IEndpoint
    {
    }

    /// <summary>
    /// A remote database at a ws:// or wss:// URL (host, port and database name, e.g.
    /// ws://127.0.0.1:4984/branchpos_client_db). This replacement reaches it over plain HTTP(S) on
    /// the same host and port.
    /// </summary>
    public sealed class URLEndpoint : IEndpoint
    {
        public URLEndpoint(Uri url)
        {
            ArgumentNullException.ThrowIfNull(url);
            if (!url.IsAbsoluteUri || (url.Scheme != "ws" && url.Scheme != "wss"))
                throw new ArgumentException($"Invalid scheme for URLEndpoint url ({url}); must be either ws or wss", nameof(url));
            if (url.AbsolutePath.Trim('/').Length == 0)
                throw new ArgumentException($"URLEndpoint url ({url}) names no database", nameof(url));
            Url = url;
        }

        public Uri Url { get; }
    }
}
