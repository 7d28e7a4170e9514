// The tests drive one phone stand-in (one main thread, one data folder, one current Application),
// so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
