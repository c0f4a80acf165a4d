/*
 * The roles a logged message can have: standard, verbose or terse.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace XbrlAssertionNet.Log;

public enum MessageRoleEnum {
        
    STANDARD_MESSAGE,
        
    VERBOSE_MESSAGE,
        
    TERSE_MESSAGE,
}    
