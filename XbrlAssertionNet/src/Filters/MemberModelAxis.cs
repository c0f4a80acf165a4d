/*
 * Member axes: the children or the descendants, each with or without the starting member.
 */
namespace XbrlAssertionNet.Filters
{
    public enum MemberModelAxis
    {
        childorself,

        child,

    descendant,

    descendantorself,
}
}
