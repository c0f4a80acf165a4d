/*
 * Declares a loaded XBRL instance: its contexts, units, facts and footnote links, its root element
 * and path, a settable ThisXdmNode and a string-keyed map of context nodes. It also offers lookups
 * of a context by contextId and of a unit by unitId, and disposal. ArcRole lists the relationship
 * kinds that arcs can carry, from labels through formula, definition and dimension arcroles.
 */
using Saxon.Api;
using XBRLConverter.Assertion.Linkbase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace XBRLConverter.Assertion.Instance {
    public interface IInstance : IDisposable {
        List<Context> Contexts { get; }
        Dictionary<string, XdmNode> ContextsXdmNode { get; }
        List<Fact> Facts { get; }
        List<ExtendedLink> FootnoteLinks { get; }
        string Path { get; }
        XdmNode ThisXdmNode { get; set; }
        List<Unit> Units { get; }
        XElement XbrlRootElement { get; }

        string GetBase();
        Context GetContext(string contextId);
        Unit GetUnit(string unitId);
        void ReadContextsXdmNode();
    }
}
namespace XBRLConverter.Assertion.Linkbase {
    /// <summary>
    /// Members take implicit consecutive values starting at 0; for example, arcRoleElementLabel is
    /// 1 and arcRoleAssertionSatisfiedSeverity is 2, so inserting a member renumbers every later
    /// one.
    /// </summary>
    public enum ArcRole {
        /// <summary>
        /// As the zero value, this is what an unassigned ArcRole field holds.
        /// </summary>
        arcRoleUnknown = 0,
        // Label arcrole values
        arcRoleElementLabel,

        // Formula arcrole values
        arcRoleAssertionSatisfiedSeverity,
        arcRoleAssertionUnsatisfiedSeverity,
        arcRoleVariableSet,
        arcRoleVariableSetPrecondition,
        arcRoleAssertionSatisfiedMessage,
        arcRoleAssertionUnsatisfiedMessage,
        arcRoleVariableFilter,
        arcRoleVariableSetFilter,

        // Definition arcrole values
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
        // Dimensions arcrole values
        arcRoleDomainMember,

        arcRoleHypercubeAll,
        arcRoleHypercubeNotAll,
        arcRoleHypercubeDimension,
        arcRoleDimensionDomain,
        arcRoleDimensionDefault,
        arcRoleFactFootnote,
        arcRoleConceptReference,
        arcRoleConsistencyAssertionParameter,
        arcRoleConsistencyAssertionFormula,
    }
}
