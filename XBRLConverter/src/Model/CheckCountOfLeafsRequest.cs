/*
 * Result of a leaf-count check; it starts as passing, with Result true and the details set to Ok.
 */
namespace XBRLConverter.Model
{
    public class CheckCountOfLeafsRequest
    {
        public CheckCountOfLeafsRequest()
        {
            Result = true;
            ResultDetails = CheckCountOfLeafsResult.Ok;
        }

        public bool Result { get; set; }

        public CheckCountOfLeafsResult ResultDetails { get; set; }
    }
}
