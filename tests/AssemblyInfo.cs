using Xunit;

// The farm stand-in and the programs' static state are one per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
