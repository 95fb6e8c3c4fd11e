// The game keeps its state in the static Utility class, so no two tests may run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
