namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// Reindexing is -1, below Unprocessed, so it never counts as any processing outcome.
    /// </summary>
    public enum ProcessingState
    {
        Reindexing = -1,
        Unprocessed = 0,
        Processed = 1,
        CompletedWithWarnings = 2,
        Failed = 3,
        Counted = 4,

        /// <summary>
        /// Other names the services use: a new event is unprocessed, a partly processed one
        /// completed with warnings.
        /// </summary>
        Created = Unprocessed,
        PartialProcessed = CompletedWithWarnings,
        FailedToProcess = Failed
    }
}
