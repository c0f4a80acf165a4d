/*
 * Tells existence assertions apart from value assertions in the log.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace XbrlAssertionNet.Log;

public enum AssertionTypeEnum {
        
    EXISTENCE_ASSERTION,
        
    VALUE_ASSERTION,
}    
