// Replacement of the Couchbase.Lite library for this project: what a Replicator replicates, with whom and how.
namespace Couchbase.Lite.Sync
{
    public enum ReplicatorType
    {
        /// <summary>Local changes go to the remote and remote changes come to the local database.</summary>
        PushAndPull,
    }

    public sealed class ReplicatorConfiguration
    {
        public ReplicatorConfiguration(IEndpoint target) => Target = target;

        public IEndpoint Target { get; }

        public ReplicatorType ReplicatorType { get; set; } = ReplicatorType.PushAndPull;

        /// <summary>True: keep replicating until Stop() (the only way this replacement replicates).</summary>
        public bool Continuous { get; set; }

        internal Collection? Collection { get; private set; }

        /// <summary>Adds the collection to replicate. This replacement replicates one collection.</summary>
        public void AddCollection(Collection collection) => Collection = collection;
    }
}
