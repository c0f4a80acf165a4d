/*
 * Holds a settable flag for whether the content cover is visible.
 */
namespace XbrlConverter.Services
{
    public interface IContentCoverVisible
    {
        bool IsContentCoverVisible { get; set; }
    }
}
