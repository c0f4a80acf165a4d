/*
 * Marks whether a logged item comes from the segment or the scenario.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace XbrlAssertionNet.Log;

public enum SegmentScenarioEnum {
        
    SEGMENT,
        
    SCENARIO,
}    
