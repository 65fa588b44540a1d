// The Unity stand-in's engine state (objects, frames, time) is global, so the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
