/*
 * Carries a check outcome that defaults to success: Result is true and ResultDetails is Ok.
 */
namespace XbrlConverter.Export
{
    public class CheckCountOfLeafsRequest
    {
        public bool Result { get; set; } = true;
        public CheckCountOfLeafsResult ResultDetails { get; set; } = CheckCountOfLeafsResult.Ok;

        public CheckCountOfLeafsRequest()
        {
            Result = true;
            ResultDetails = CheckCountOfLeafsResult.Ok;

        }
    }


}
