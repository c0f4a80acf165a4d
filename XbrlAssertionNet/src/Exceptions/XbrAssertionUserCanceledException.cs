/*
 * Signals that the user cancelled the operation, with a fixed Russian message.
 */
namespace XbrlAssertionNet.Exceptions;

public class XbrAssertionUserCanceledException : XbrAssertionException
{
    public XbrAssertionUserCanceledException() : base("Пользователь прервал операцию")
    {
    }
}
