using Xunit;

// The stand-ins read their state folders from process-wide environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
