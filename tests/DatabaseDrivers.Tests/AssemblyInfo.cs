using Xunit;

// Mono's test host at times crashes when test classes load the drivers' classes side by side:
// the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
