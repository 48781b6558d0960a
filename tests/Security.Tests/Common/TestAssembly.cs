// The tests share static state (QUAVITROHelper, the Mono store, SoftHSM2 tokens, WinForms' message loop):
// run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
