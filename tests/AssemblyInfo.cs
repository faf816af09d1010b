// The rules in force (GlobalRules) and the match service's hooks are process-wide, so the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
