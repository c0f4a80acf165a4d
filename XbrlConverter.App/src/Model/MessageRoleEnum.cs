/*
 * Message roles with explicit values: message 0, verboseMessage 1, terseMessage 2.
 */
namespace XbrlConverter.Model
{
    public enum MessageRoleEnum
    {
        message = 0,
        verboseMessage = 1,
        terseMessage = 2
    }
}
