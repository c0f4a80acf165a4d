/*
 * Lists the arc roles the linkbase code tells apart: labels, assertion severity and messages,
 * variable sets and filters, summation, definition, presentation and dimensional relationships,
 * footnotes, references and consistency assertion links. arcRoleUnknown comes first, so it is the
 * zero default.
 */
namespace XbrlConverter.Assertion.Linkbase
{
	public enum ArcRole
	{
		arcRoleUnknown,
		arcRoleElementLabel,
		arcRoleAssertionSatisfiedSeverity,
		arcRoleAssertionUnsatisfiedSeverity,
		arcRoleVariableSet,
		arcRoleVariableSetPrecondition,
		arcRoleAssertionSatisfiedMessage,
		arcRoleAssertionUnsatisfiedMessage,
		arcRoleVariableFilter,
		arcRoleVariableSetFilter,
		arcRoleSummationItem,
		arcRoleEssenceAlias,
		arcRoleGeneralSpecial,
		arcRoleSimilarTuples,
		arcRoleRequiresElement,
		arcRoleParentChild,
		arcRoleChildParent,
		arcRoleAggregatorContributor,
		arcRoleConceptLabel,
		arcRoleBooleanFilter,

		// dimensions
		arcRoleDomainMember,
		arcRoleHypercubeAll,
		arcRoleHypercubeNotAll,
		arcRoleHypercubeDimension,
		arcRoleDimensionDomain,
		arcRoleDimensionDefault,

		arcRoleFactFootnote,
		arcRoleConceptReference,
        arcRoleConsistencyAssertionParameter,
        arcRoleConsistencyAssertionFormula
    }
}
