/*
 * Maps concept-relation axes into ConceptRelationAxisEnum, either from their hyphenated string
 * names or from the parsed XML enum conceptRelationAxis. Both methods cover the same eleven axes
 * and throw ArgumentException for anything else, so adding an axis means changing both switches.
 */
using System;
using XbrlTaxonomyNet.XML.xbrl_org_2010_concept_relation_filter;

namespace XbrlAssertionNet.Filters
{
    public static class ConceptRelationAxisEnumExtensions
    {
        /// <summary>
        /// Parses the "string" representation of a ConceptRelationAxisEnum.
        /// </summary>
        /// <param name="value">The string representation of the axis.</param>
        /// <returns>The ConceptRelationAxisEnum for the specified string.</returns>
        /// <exception cref="ArgumentException">When an invalid axis string is specified.</exception>
        public static ConceptRelationAxisEnum FromString(string value)
        {
            // Matching is exact and case-sensitive. For example, "Child" or a null value falls to
            // the default case and throws.
            switch (value)
            {
                case "child-or-self":
                    // Enum members drop the hyphens, so "child-or-self" maps to childorself.
                    return ConceptRelationAxisEnum.childorself;

                case "child":
                    return ConceptRelationAxisEnum.child;

                case "descendant-or-self":
                    return ConceptRelationAxisEnum.descendantorself;

                case "descendant":
                    return ConceptRelationAxisEnum.descendant;
                    
                case "parent-or-self":
                    return ConceptRelationAxisEnum.parentorself;

                case "parent":
                    return ConceptRelationAxisEnum.parent;

                case "ancestor-or-self":
                    return ConceptRelationAxisEnum.ancestororself;

                case "ancestor":
                    return ConceptRelationAxisEnum.ancestor;

                case "sibling":
                    return ConceptRelationAxisEnum.sibling;

                case "sibling-or-self":
                    return ConceptRelationAxisEnum.siblingorself;

                // Has no mirrored "ancestor" form; only this combined sibling axis exists.
                case "sibling-or-descendant":
                    return ConceptRelationAxisEnum.siblingordescendant;

                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// A one-to-one mapping by member name. A value outside the eleven listed members, such as
        /// an undefined number cast to the enum, reaches the default case and throws.
        /// </summary>
        public static ConceptRelationAxisEnum FromXml(conceptRelationAxis value)
        {
            switch (value)
            {
                case conceptRelationAxis.childorself:
                    return ConceptRelationAxisEnum.childorself;
                case conceptRelationAxis.child:
                    return ConceptRelationAxisEnum.child;
                case conceptRelationAxis.descendantorself:
                    return ConceptRelationAxisEnum.descendantorself;
                case conceptRelationAxis.descendant:
                    return ConceptRelationAxisEnum.descendant;
                case conceptRelationAxis.parentorself:
                    return ConceptRelationAxisEnum.parentorself;
                case conceptRelationAxis.parent:
                    return ConceptRelationAxisEnum.parent;
                case conceptRelationAxis.ancestororself:
                    return ConceptRelationAxisEnum.ancestororself;
                case conceptRelationAxis.ancestor:
                    return ConceptRelationAxisEnum.ancestor;
                case conceptRelationAxis.sibling:
                    return ConceptRelationAxisEnum.sibling;
                case conceptRelationAxis.siblingorself:
                    return ConceptRelationAxisEnum.siblingorself;
                case conceptRelationAxis.siblingordescendant:
                    return ConceptRelationAxisEnum.siblingordescendant;
                default:
                    // Throws without a message, so callers see only the exception type.
                    throw new ArgumentException();
            }
        }
    }
}
