using Xunit;

// The tests change the current directory (064 works in it) and write the alias file beside the
// test assembly (063 reads it): they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
