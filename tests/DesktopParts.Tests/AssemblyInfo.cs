using Xunit;

// The grids, image lists and property grids draw through Mono's libgdiplus, which is not safe for
// tests running at the same time: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
