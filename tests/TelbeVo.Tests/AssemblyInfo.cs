using Xunit;

// The designers and controls under test share the runtime environment's static state (model source,
// runtime paths), and a run with test classes at the same time once hung under Mono: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
