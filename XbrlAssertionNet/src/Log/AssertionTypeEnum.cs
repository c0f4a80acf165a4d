/*
 * The two assertion kinds a logged evaluation result can come from.
 */
namespace XbrlAssertionNet.Log
{
    public enum AssertionTypeEnum
    {
        EXISTENCE_ASSERTION, VALUE_ASSERTION
    }
}
