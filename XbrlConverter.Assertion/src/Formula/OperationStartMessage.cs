/*
 * Callback signature that receives a text message when an operation starts.
 */
namespace XbrlConverter.Assertion.Formula
{
    public delegate void OperationStartMessage(string message);
}
