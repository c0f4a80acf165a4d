/*
 * Tells explicit dimension axes apart from typed ones in the log.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace XbrlAssertionNet.Log;

public enum AxisTypeEnum {
        
    EXPLICIT,
        
    TYPED,
}    
