// UserDoc.Init, RfhThread.Init and GlbObj.Init are the program's shared state: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
