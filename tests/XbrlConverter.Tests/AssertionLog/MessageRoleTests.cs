using System.Linq;
using Xunit;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Tests.AssertionLog
{
    public class MessageRoleTests
    {
        // The settings dialog reads the stored role by its taxonomy name and lists every role,
        // before any role field has been touched.
        [Fact]
        public void SettingsFindStoredRoleAndListAllRoles()
        {
            var role = MessageRole.Parse("http://www.xbrl.org/2010/role/verboseMessage");

            Assert.Same(MessageRole.ROLE_VERBOSE, role);
            Assert.Equal(new[] { "http://www.xbrl.org/2010/role/message", "http://www.xbrl.org/2010/role/terseMessage", "http://www.xbrl.org/2010/role/verboseMessage" },
                MessageRole.GetValues().Select(r => r.TaxonomyName));
        }
    }
}
