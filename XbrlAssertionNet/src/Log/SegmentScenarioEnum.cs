/*
 * The context part the dimensions came from; SCENARIO is the default value.
 */
namespace XbrlAssertionNet.Log
{
    public enum SegmentScenarioEnum
    {
        SCENARIO, SEGMENT
    }
}
