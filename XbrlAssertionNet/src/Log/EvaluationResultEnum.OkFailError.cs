/*
 * Evaluation outcomes; NOT_EVALUATED marks results not yet evaluated.
 */
namespace XbrlAssertionNet.Log
{
    public enum EvaluationResultEnum
    {
        OK, FAIL, ERROR, NOT_EVALUATED
    }
}
