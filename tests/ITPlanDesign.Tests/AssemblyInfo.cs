using Xunit;

// The handlers under test share the engine's static state (assembly manager, runtime environment) and
// some start local HTTP listeners; a run with test classes at the same time crashed the Mono test host
// once: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
