/*
 * Holds one assertion message text with its role and language; the role is stored as an enum and
 * turned back into its role URI on demand.
 */
namespace XbrlAssertionNet.Log
{
    public class TaxonomyMessage
    {
        private string taxonomyMessageString;
        private MessageRoleEnum messageRoleEnum;
        private string lang;

        public TaxonomyMessage(string taxonomyMessageString, MessageRoleEnum messageRoleEnum, string lang)
        {
            this.taxonomyMessageString = taxonomyMessageString;
            this.messageRoleEnum = messageRoleEnum;
            this.lang = lang;
        }

        public string TaxonomyMessageString
        {
            get { return taxonomyMessageString; }
        }

        public MessageRoleEnum MessageRole
        {
            get { return messageRoleEnum; }
        }

        /// <summary>
        /// Inverse of the string From extension; an enum value outside the three named ones falls
        /// back to the standard message URI.
        /// </summary>
        public string MessageRoleString
        {
            get
            {
                switch (messageRoleEnum)
                {
                    case MessageRoleEnum.STANDARD_MESSAGE:
                        return "http://www.xbrl.org/2010/role/message";
                    case MessageRoleEnum.VERBOSE_MESSAGE:
                        return "http://www.xbrl.org/2010/role/verboseMessage";
                    case MessageRoleEnum.TERSE_MESSAGE:
                        return "http://www.xbrl.org/2010/role/terseMessage";
                    default:
                        return "http://www.xbrl.org/2010/role/message";
                }
            }
        }

        public string Lang
        {
            // A null language reads as "ru"; an empty string is returned unchanged.
            get { return lang == null ? "ru" : lang; }
        }
    }

}
