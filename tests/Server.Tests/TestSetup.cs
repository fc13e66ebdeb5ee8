using Xunit;

// Manager is one static class with background threads, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
