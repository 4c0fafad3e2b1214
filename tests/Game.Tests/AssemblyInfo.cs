using Xunit;

// The stand-in's world and the game's static state are shared by the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
