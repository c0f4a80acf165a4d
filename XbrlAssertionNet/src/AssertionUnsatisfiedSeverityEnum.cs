/*
 * Severity levels used when an assertion is not satisfied: error, ok or warning.
 */
using System.Xml.Serialization;

namespace XbrlAssertionNet
{
    public enum AssertionUnsatisfiedSeverityEnum {
        
        error,
        
        ok,
        
        warning,
    }    
}
