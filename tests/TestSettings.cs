using Xunit;

// The engine stand-in keeps one scene and one frame loop per process, as the engine does, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
