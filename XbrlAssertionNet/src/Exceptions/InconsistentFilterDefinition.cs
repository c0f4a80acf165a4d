/*
 * Exception with only a parameterless constructor, so it carries no message and no cause.
 */
namespace XbrlAssertionNet.Exceptions
{
    public class InconsistentFilterDefinition : System.Exception
    {
        public InconsistentFilterDefinition()
        {
        }
    }
}
