/*
 * Message roles matching the XBRL 2010 message role URIs.
 */
namespace XbrlAssertionNet.Log
{
    public enum MessageRoleEnum
    {
        STANDARD_MESSAGE, VERBOSE_MESSAGE, TERSE_MESSAGE
    }
}
