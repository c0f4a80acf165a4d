/*
 * Log severity levels. Their ordinal values run from 0 to 2 in the order OK, WARNING, ERROR.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace XbrlAssertionNet.Log;

public enum SeverityEnum {
        
    OK,
        
    WARNING,
        
    ERROR,
}    
