/*
 * Severity levels for results; OK is the default value.
 */
namespace XbrlAssertionNet.Log
{
    public enum SeverityEnum
    {
        OK, WARNING, ERROR
    }
}
