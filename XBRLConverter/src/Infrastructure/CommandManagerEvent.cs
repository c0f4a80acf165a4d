/*
 * Names four command events: CanExecute and Executed, each with a Preview counterpart.
 */
namespace XBRLConverter.Infrastructure
{
    public enum CommandManagerEvent
    {
        CanExecute,
        Executed,
        PreviewCanExecute,
        PreviewExecuted,
    }
}
