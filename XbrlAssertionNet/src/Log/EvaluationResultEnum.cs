using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace XbrlAssertionNet.Log;

/// <summary>
/// NOT_EVALUATED is separate from FALSE, so skipped assertions are not counted as failures.
/// </summary>
public enum EvaluationResultEnum {
        
    TRUE,
        
    FALSE,
        
    NOT_EVALUATED,

    // The names the program compares against; Failed is the not satisfied outcome it logs.
    Satisfied = TRUE,

    NotSatsified = FALSE,

    Failed = FALSE,
}    
