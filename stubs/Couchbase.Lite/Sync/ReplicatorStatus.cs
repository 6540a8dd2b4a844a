// Replacement of the Couchbase.Lite library for this project: the state a Replicator reports to its change listeners.
namespace Couchbase.Lite.Sync
{
    public enum ReplicatorActivityLevel
    {
        /// <summary>Not running: never started, stopped, or a one-pass replication has finished.</summary>
        Stopped,
        /// <summary>The remote could not be reached or answered an error; the replicator retries.</summary>
        Offline,
        /// <summary>Started, no exchange with the remote done yet.</summary>
        Connecting,
        /// <summary>Up to date with the remote, waiting for changes.</summary>
        Idle,
        /// <summary>Sending or receiving documents.</summary>
        Busy,
    }

    public readonly struct ReplicatorStatus
    {
        internal ReplicatorStatus(ReplicatorActivityLevel activity, Exception? error)
        {
            Activity = activity;
            Error = error;
        }

        public ReplicatorActivityLevel Activity { get; }

        /// <summary>The last error, while the remote is unreachable or failing; otherwise null.</summary>
        public Exception? Error { get; }
    }

    public sealed class ReplicatorStatusChangedEventArgs : EventArgs
    {
        internal ReplicatorStatusChangedEventArgs(ReplicatorStatus status) => Status = status;

        public ReplicatorStatus Status { get; }
    }
}
