/*
 * Results a message box can return: yes, no, cancel or ok.
 */
namespace XbrlConverter.Services;

public enum MessageBoxResult
{
    Yes,
    No,
    Cancel,
    Ok
}
