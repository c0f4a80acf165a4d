/*
 * The user's edit mode: none, table or tree.
 */
namespace XBRLConverter.ViewModel
{
    public enum UserEditModeEnum
    {
        /// <summary>
        /// None uses -1, so Table keeps 0 and Tree keeps 1.
        /// </summary>
        None = -1,
        Table = 0,
        Tree = 1,
    }
}
