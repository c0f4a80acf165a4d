namespace XbrlConverter.XbrlCsv
{
    /// <summary>
    /// FINISHED is not treated as terminal by the receive loop.
    /// </summary>
    public enum ProgressStatusEnum
    {
        INIT,

        RUNNING,

        COMPLETED,

        INTERRUPTED,

        FINISHED
    }
}
