/*
 * Parses an XBRL 2010 message role URI into MessageRoleEnum by exact, case-sensitive match;
 * TaxonomyMessage.MessageRoleString maps the value back to its URI.
 */
using System;

namespace XbrlAssertionNet.Log
{
    public static class MessageRoleExtensions
    {
        public static MessageRoleEnum From(this string messageRoleString) 
        {
            switch (messageRoleString)
            {
                case "http://www.xbrl.org/2010/role/message":
                    return MessageRoleEnum.STANDARD_MESSAGE;
                case "http://www.xbrl.org/2010/role/verboseMessage":
                    return MessageRoleEnum.VERBOSE_MESSAGE;
                case "http://www.xbrl.org/2010/role/terseMessage":
                    return MessageRoleEnum.TERSE_MESSAGE;
                // Any other string, null included, throws ArgumentException.
                default:
                    throw new ArgumentException();
            }
        }
    }
}
