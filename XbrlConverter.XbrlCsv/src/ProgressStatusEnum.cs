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

        FINISHED,

        // The phases the program shows while a check starts, finishes, stops or is cancelled.
        Start,

        Finish,

        Stop,

        Cancelled
    }
}
