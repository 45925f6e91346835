using Xunit;

// The tests share the engine's static assembly manager and start local HTTP listeners: they run
// one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
