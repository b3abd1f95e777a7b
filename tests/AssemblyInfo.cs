// The historical store is one instance per process and the service uses fixed IPC names, so the
// test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
