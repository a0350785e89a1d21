// The tests share process-wide state (device stand-ins, static viewer state), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
