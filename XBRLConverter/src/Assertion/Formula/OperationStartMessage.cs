/*
 * Callback type that receives a text message when an operation starts.
 */
using XBRLConverter.Assertion.Formula;

namespace XBRLConverter.Assertion.Formula {
    public delegate void OperationStartMessage(string message);
}
