using Xunit;

// The engine stand-in, the control tree and the log are process-wide, as in Unity: tests that boot
// the game run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
