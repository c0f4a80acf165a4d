/*
 * Kinds of documentation entry: table, tree role, concept, axis and member.
 */
namespace XbrlConverter.Services
{
    public enum DocInfoType
    {
        Table,
        TreeRole,
        Concept,
        Axis,
        Member,
    }

}
