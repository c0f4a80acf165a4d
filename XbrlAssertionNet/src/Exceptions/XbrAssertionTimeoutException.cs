/*
 * Assertion error that records the time limit that was exceeded, read back through Timeout. The
 * one-argument constructor builds a Russian message stating that limit in seconds.
 */
namespace XbrlAssertionNet.Exceptions;

public class XbrAssertionTimeoutException : XbrAssertionException
{
    public XbrAssertionTimeoutException(long timeOut, string message) : base(message)
    {
        this.timeOut = timeOut;
    }

    public XbrAssertionTimeoutException(long timeOut)
        : this(timeOut,
            $"Вычисление выражения превысило допустимый лимит {timeOut} сек")
    {
    }

    private readonly long timeOut = -1;

    public long Timeout => timeOut;
}
