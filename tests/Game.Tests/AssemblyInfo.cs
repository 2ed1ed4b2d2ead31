using Xunit;

// The game keeps its state in statics, as Unity games do, and saves on a worker thread: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
