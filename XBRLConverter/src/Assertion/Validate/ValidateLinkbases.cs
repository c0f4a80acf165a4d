/*
 * Runs a fixed sequence of XBRL linkbase checks over one DTS as soon as the object is constructed.
 * Each violation is logged through log4net and clears dts.ValidatedLinkbases; nothing is thrown,
 * so every check still runs after a failure. The checks read the DTS's linkbase documents, network
 * graphs, role and arc-role declarations, role references and base sets. They share helpers such
 * as IsCustomArcRole, LocateConcept, CompileXPointer and GetLabelResources. One check,
 * ValidateOverrideLabelAndReferenceLinkbases, also changes the DTS: it removes prohibited and
 * overridden arcs from the label and reference base sets in dts.BaseSetsArcs. Progress messages go
 * to Controller.Instance.RaiseModelChange as the stages start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Xml.Schema;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using System.Web;

namespace XBRLConverter.Assertion.Validate
{
    /// <summary>
    /// Keeps no result of its own. The outcome is the dts.ValidatedLinkbases flag, and the checks
    /// here only ever assign false to it. Nothing in this class sets it back to true.
    /// </summary>
    public class ValidateLinkbases
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private DTS dts;

        /// <summary>
        /// Shared by all instances and filled once by the static constructor. It is read only
        /// through IsDefaultArcRole to decide which arc roles need no arcroleRef.
        /// </summary>
        private static HashSet<ArcRole> defaultRoles;

        /// <summary>
        /// All validation happens inside the constructor, so creating the object is the same as
        /// validating the DTS. The checks run once, in the order listed. The override/prohibition
        /// stage is the only one in this list that modifies DTS data (base-set arcs); the others
        /// only read and log.
        /// </summary>
        public ValidateLinkbases(DTS dts)
        {
            this.dts = dts;
           
            log.Info("Validating linkbases, count: " + dts.LinkbaseDocuments.Count);
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases, count: " + dts.LinkbaseDocuments.Count));
            ValidateCycleInLinkbase();
            ValidateRoleTypeAndArcRoleType();
            ValidateUsedOnInRoleType();
            ValidateUsedOnInArcRoleType();
            ValidateRoleRefAndArcRoleRef();
            ValidateArcRoleInArcs();
            ValidateBalanceInSummation();
            ValidateCalculationLinkbase();
            ValidateOverrideLabelAndReferenceLinkbases();
            ValidatePreferredLabelAttribute();
            ValidateArcsDuplication();
            ValidateArcsInDefinitionArcRoles();
            ValidateRoleLinkbaseRef();
            ValidateHrefResolution();            
        }

        /// <summary>
        /// Schema-validates each linkbase XDocument against the DTS's taxonomy schemas. A fresh
        /// XmlSchemaSet is built for every linkbase. Exceptions are caught per linkbase, so one
        /// failing document is logged and the loop moves on to the next. Errors reported during
        /// validation arrive through ValidationHandler, not as exceptions.
        /// </summary>
        private void ValidateLinkbaseInstance()
        {
            ValidationEventHandler eventHandler = new ValidationEventHandler(ValidationHandler);
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                try
                {
                    XmlSchemaSet XmlSchemaSet = new XmlSchemaSet();
                    foreach (TaxonomySchema schema in dts.TaxonomySchemas)
                    {
                        XmlSchemaSet.Add(schema.XmlSchema);
                    }

                    // Keeps only the first schema seen for each target namespace before the set is
                    // used for validation.
                    RemoveSchemaDuplicate(XmlSchemaSet);
                    log.Info("Validating linkbase: " + linkbase.FileName + " targetNamespace:" + linkbase.TargetNamespace);
                    // The false argument tells XDocument.Validate not to add schema info (PSVI) to
                    // the tree, so the linkbase document is not annotated by this call.
                    linkbase.ThisXDocument.Validate(XmlSchemaSet, eventHandler, false);
                }
                catch (Exception ex)
                {
                    log.Error("Validation error on ValidateLinkbaseInstance, linkbase: " + linkbase.FileName, ex);
                    dts.ValidatedLinkbases = false;
                }
            }
        }

        /// <summary>
        /// Every event the validator raises is logged and clears the flag; the event's Severity is
        /// not examined. The line number and position come from the event's exception.
        /// </summary>
        private void ValidationHandler(object sender, ValidationEventArgs e)
        {
            log.Error("Validation error on LinkbaseInstance, LineNumber:" + e.Exception.LineNumber + ":"+ e.Exception.LinePosition, new XbrlException(e.Message));
            dts.ValidatedLinkbases = false;
        }

        /// <summary>
        /// Works from an ArrayList snapshot of Schemas(), so removing from the set does not disturb
        /// the list being scanned. For every pair i &lt; j with the same TargetNamespace, the later
        /// schema is removed. Example: A(ns1), B(ns2), C(ns1) leaves A and B.
        /// </summary>
        private static void RemoveSchemaDuplicate(XmlSchemaSet xmlSchemaSet)
        {
            ArrayList list = new ArrayList(xmlSchemaSet.Schemas());
            ArrayList removeSchema = new ArrayList();
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = (i + 1); j < list.Count; j++)
                {
                    if (((XmlSchema)(list[i])).TargetNamespace == ((XmlSchema)(list[j])).TargetNamespace)
                    {
                        xmlSchemaSet.Remove((XmlSchema)(list[j]));
                    }
                }
            }
        }

        /// <summary>
        /// Checks definition and presentation networks for cycles. TupleNG.Item1 is the
        /// extended-link name, Item2 the link role and Item4 the arc-role URI. Networks of any
        /// other link type, such as calculation links, are not examined here.
        /// </summary>
        public void ValidateCycleInLinkbase()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating Cycle arcs network..."));
            foreach (NetworkGraph networkGraph in dts.NetworkGraphs)
            {
                if (networkGraph.TupleNG.Item1.Equals("definitionLink"))
                {
                    // An arc role declared by an arcroleType in the DTS follows its own
                    // cyclesAllowed value. Any other arc role falls to the else branch, which
                    // rejects directed cycles.
                    if (IsCustomArcRole(networkGraph.TupleNG.Item4))
                    {
                        // This lookup uses the same AbsoluteUri comparison that IsCustomArcRole
                        // just matched, so a declaration is found here.
                        ArcRoleType arcRoleType = GetArcToleType(networkGraph.TupleNG.Item4);
                        // "none" forbids every cycle, so HasCycle is used, which also catches
                        // undirected ones.
                        if (arcRoleType.CyclesAllowed.Equals("none"))
                        {
                            if (networkGraph.HasCycle())
                            {
                                log.Error("Validation error on linkbase", new XbrlException("A definition network of " + networkGraph.TupleNG.Item4 + " arc roles that contain a cycle"));
                                dts.ValidatedLinkbases = false;
                            }
                        }
                        // "undirected" tolerates undirected cycles but not directed ones. A value
                        // such as "any" matches neither branch, so no cycle check runs for it.
                        if (arcRoleType.CyclesAllowed.Equals("undirected")){
                             if (networkGraph.HasDirectedCycle())
                            {
                                 log.Error("Validation error on linkbase", new XbrlException("A definition network of " + networkGraph.TupleNG.Item4 + " arc roles that contain a directed cycle"));
                                 dts.ValidatedLinkbases = false;
                             }
                        }
                    }
                    else
                    {
                        // An arc role with no arcroleType declaration is checked only for directed
                        // cycles.
                        if (networkGraph.HasDirectedCycle())
                        {
                            log.Error("Validation error on linkbase", new XbrlException("A definition network of role: " + networkGraph.TupleNG.Item2 + " and arcrole: " + networkGraph.TupleNG.Item4 + " arc roles that contain a directed cycle"));
                            dts.ValidatedLinkbases = false;
                        }
                    }
                }
                else if (networkGraph.TupleNG.Item1.Equals("presentationLink"))
                {
                    if (IsCustomArcRole(networkGraph.TupleNG.Item4))
                    {
                        ArcRoleType arcRoleType = GetArcToleType(networkGraph.TupleNG.Item4);
                        if (arcRoleType.CyclesAllowed.Equals("none"))
                        {
                            if (networkGraph.HasCycle())
                            {
                                log.Error("Validation error on linkbase", new XbrlException("A presentation network of " + networkGraph.TupleNG.Item4 + " arc roles that contain a cycle"));
                                dts.ValidatedLinkbases = false;
                            }
                        }
                        if (arcRoleType.CyclesAllowed.Equals("undirected"))
                        {
                            if (networkGraph.HasDirectedCycle())
                            {
                                log.Error("Validation error on linkbase", new XbrlException("A presentation network of role: " + networkGraph.TupleNG.Item2 + " and arcrole: " + networkGraph.TupleNG.Item4 + " arc roles that contain a directed cycle"));
                                dts.ValidatedLinkbases = false;
                            }
                        }
                    }
                    else
                    {
                        if (networkGraph.HasDirectedCycle())
                        {
                            log.Error("Validation error on linkbase", new XbrlException("A presentation network of role: " + networkGraph.TupleNG.Item2 + " and arcrole: " + networkGraph.TupleNG.Item4 + " arc roles that contain a directed cycle"));
                            dts.ValidatedLinkbases = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over the declared arc-role types, returning the first whose AbsoluteUri
        /// equals the given string, or null when none does.
        /// </summary>
        private ArcRoleType GetArcToleType(string arcRole)
        {
            foreach (ArcRoleType arcRoleType in dts.ArcRoleTypes)
            {
                if (arcRoleType.ArcRoleUri.AbsoluteUri.Equals(arcRole))
                {
                    return arcRoleType;
                }
            }

            return null;
        }

        private void ValidateRoleTypeAndArcRoleType()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases: RoleTypeAndArcRoleType"));
            ValidateRoleType();
            ValidateArcRoleType();
        }

        /// <summary>
        /// Compares every ordered pair of distinct RoleType objects (reference inequality), so each
        /// pair is seen twice. A repeated URI within one schema is reported. A repeated URI across
        /// schemas is reported only when the two declarations are not equivalent by
        /// IsEquivalentRoleType.
        /// </summary>
        private void ValidateRoleType()
        {
            foreach (RoleType roleType1 in dts.RoleTypes)
            {
                // Uses Uri.ToString() here, while the arc-role checks compare AbsoluteUri strings.
                string roleUri = roleType1.RoleUri.ToString();
                foreach (RoleType roleType2 in dts.RoleTypes)
                {
                    if (roleType1 != roleType2)
                    {
                        if(roleType1.UsedOnReferences.Count == 1 && roleType1.UsedOnReferences[0].LocalName.Equals("linkbaseRef")
                         &&roleType2.UsedOnReferences.Count == 1 && roleType2.UsedOnReferences[0].LocalName.Equals("linkbaseRef"))
                        {
                            return;
                        }
                        if (roleType1.Schema == roleType2.Schema && roleType2.RoleUri.ToString().Equals(roleUri))
                        {
                            log.Error("Validation error: DTS contains two role references to the same URI: " + roleUri);
                            dts.ValidatedLinkbases = false;
                            return;
                        }
                        else if (roleType1.Schema != roleType2.Schema && !IsEquivalentRoleType(roleType1, roleType2) && roleType2.RoleUri.ToString().Equals(roleUri))
                        {
                            log.Error("Validation error: DTS contains two role references to the same URI: " + roleUri);
                            dts.ValidatedLinkbases = false;
                        }
                    }
                }
            }
            
            foreach (RoleType roleType in dts.RoleTypes)
            {
                for (int i = 0; i < 1; i++)
                {
                    for (int j = 0; j < (roleType.UsedOnReferences.Count); j++)
                    {
                        if (i != j && roleType.UsedOnReferences[i].LocalName.Equals(roleType.UsedOnReferences[j].LocalName) && roleType.UsedOnReferences[i].Namespace.Equals(roleType.UsedOnReferences[j].Namespace))
                        {
                            log.Error("Validation error: Within a roleType element there MUST NOT be s-equal usedOn elements. UsedOn: " + roleType.UsedOnReferences[i]);
                            dts.ValidatedLinkbases = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pairwise scan as for role types, but with no early exit. Because each ordered pair
        /// is visited, one duplicate pair logs its message twice. Example: schema S declares arc
        /// role X twice, giving two identical errors.
        /// </summary>
        private void ValidateArcRoleType()
        {
            foreach (ArcRoleType arcRoleType1 in dts.ArcRoleTypes)
            {
                string arcRoleUri = arcRoleType1.ArcRoleUri.AbsoluteUri;
                foreach (ArcRoleType arcRoleType2 in dts.ArcRoleTypes)
                {
                    if (arcRoleType1 != arcRoleType2)
                    {
                        if (arcRoleType1.Schema == arcRoleType2.Schema && arcRoleType2.ArcRoleUri.AbsoluteUri.Equals(arcRoleUri))
                        {
                            log.Error("Validation error: The same taxonomy schema document declares a new arc role twice. arcroleURI: " + arcRoleUri);
                            dts.ValidatedLinkbases = false;
                        }
                        else if (arcRoleType1.Schema != arcRoleType2.Schema && !IsEquivalentArcRoleType(arcRoleType1, arcRoleType2) && arcRoleType2.ArcRoleUri.AbsoluteUri.Equals(arcRoleUri))
                        {
                            log.Error("Validation error: Different taxonomy schema document declare a new arc role twice and the declarations are not equivalent. arcroleURI: " + arcRoleUri);
                            dts.ValidatedLinkbases = false;
                        }
                    }
                }
            }
        }           

        /// <summary>
        /// Two role declarations are equivalent only when the URI, the id and the usedOn set all
        /// match.
        /// </summary>
        private bool IsEquivalentRoleType(RoleType roleType, RoleType roleTypeToCompare)
        {
            if (roleType.RoleUri.Equals(roleTypeToCompare.RoleUri) && roleType.Id.Equals(roleTypeToCompare.Id) && IsEquivalentUsedOn(roleType, roleTypeToCompare))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Arc-role declarations also need equal cyclesAllowed strings on top of URI, id and usedOn
        /// to count as equivalent.
        /// </summary>
        private bool IsEquivalentArcRoleType(ArcRoleType arcRoleType, ArcRoleType arcRoleTypeToCompare)
        {
            if (arcRoleType.ArcRoleUri.AbsoluteUri.Equals(arcRoleTypeToCompare.ArcRoleUri.AbsoluteUri)
                && arcRoleType.CyclesAllowed.Equals(arcRoleTypeToCompare.CyclesAllowed)
                && arcRoleType.Id.Equals(arcRoleTypeToCompare.Id)
                && IsEquivalentUsedOn(arcRoleType, arcRoleTypeToCompare))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares counts first, then checks that each usedOn name of the first is present in the
        /// second. Order does not matter: [presentationLink, calculationLink] matches
        /// [calculationLink, presentationLink].
        /// </summary>
        private bool IsEquivalentUsedOn(RoleType roleType, RoleType roleTypeToCompare)
        {
            if (roleType.UsedOnReferences.Count != roleTypeToCompare.UsedOnReferences.Count)
            {
                return false;
            }
            foreach (XName usedOnReference in roleType.UsedOnReferences)
            {
                if(!roleTypeToCompare.UsedOnReferences.Contains(usedOnReference))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Arc-role counterpart of the role-type usedOn comparison, using the same rule of equal
        /// count plus containment.
        /// </summary>
        private bool IsEquivalentUsedOn(ArcRoleType arcRoleType, ArcRoleType arcRoleTypeToCompare)
        {
            if (arcRoleType.UsedOnReferences.Count != arcRoleTypeToCompare.UsedOnReferences.Count)
            {
                return false;
            }
            foreach (XName usedOnReference in arcRoleType.UsedOnReferences)
            {
                if (!arcRoleTypeToCompare.UsedOnReferences.Contains(usedOnReference))
                {
                    return false;
                }
            }
            return true;
        }
        

        /// <summary>
        /// For every extended link, each declared role type is tried in turn. If a standard
        /// extended-link element uses the role URI as its xlink:role, that link's qualified name
        /// must appear in the role's usedOn list. Label and reference resources carrying the role
        /// URI are checked the same way, and that resource check runs whether or not the link is a
        /// standard one.
        /// </summary>
        private void ValidateUsedOnInRoleType()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases: UsedOnInRoleType"));
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                {
                    foreach (RoleType roleType in dts.RoleTypes)
                    {
                        // XName.Get builds the qualified name from local name plus namespace. The
                        // usedOn match therefore needs both parts to agree, not just the local
                        // name.
                        if (IsStandardExtendedLink(extendedLink.LocalName) &&
                            extendedLink.ExtendedLinkRole.Equals(roleType.RoleUri.AbsoluteUri)
                            && !roleType.UsedOnReferences.Contains(XName.Get(extendedLink.LocalName, extendedLink.NamespaceUri)))
                        {
                            log.Error("A new role intended for used on a specific extended Link element, however it is used on a other extended Link element(" + extendedLink.LocalName + ").");
                            dts.ValidatedLinkbases = false;
                        }

                        foreach (Resource resource in extendedLink.Resources)
                        {
                            if (resource.LocalName.Equals("label") || resource.LocalName.Equals("reference"))
                            {
                                if (resource.Role.Equals(roleType.RoleUri.AbsoluteUri)
                                    && !roleType.UsedOnReferences.Contains(XName.Get(resource.LocalName, resource.NamespaceUri)))
                                {
                                    log.Error("A new role intended for used on a specific resource, however it is used on a other resource element(" + resource.LocalName + ").");
                                    dts.ValidatedLinkbases = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each arc of a standard arc element, every declared arc-role type is tested with
        /// Arc.Equals. Where it matches, the arc's qualified name must be among that type's usedOn
        /// names.
        /// </summary>
        private void ValidateUsedOnInArcRoleType()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases: UsedOnInArcRoleType"));
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                {
                    foreach (Arc arc in extendedLink.Arcs)
                    {
                        foreach (ArcRoleType arcRoleType in dts.ArcRoleTypes)
                        {
                            if (IsStandardArc(arc.LocalName) && arc.Equals(arcRoleType)
                                && !arcRoleType.UsedOnReferences.Contains(XName.Get(arc.LocalName, arc.NamespaceUri)))
                            {
                                log.Error("A new arcRole intended for used on a specific arc element, however it is used on a other arc(" + arc.LocalName + ").");
                                dts.ValidatedLinkbases = false;
                            }
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Runs three passes over the DTS. Pass one finds roleRefs that repeat a URI inside the
        /// same linkbase document. Pass two does the same for arcroleRefs. Pass three requires
        /// every arcroleRef to point at a declared arcroleType. The duplicate passes visit ordered
        /// pairs, so each duplicate pair logs twice.
        /// </summary>
        private void ValidateRoleRefAndArcRoleRef()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases: RoleRefAndArcRoleRef"));
            foreach (RoleRef roleRef1 in dts.RoleRefs)
            {
                // roleRefs whose parent is not a linkbase (for example those in a schema) are left
                // out of the duplicate check.
                if (roleRef1.ParentDocument is LinkbaseDocument)
                {
                    String roleUri = roleRef1.roleUri;
                    foreach (RoleRef roleRef2 in dts.RoleRefs)
                    {
                        if (roleRef1 != roleRef2 &&
                            roleRef1.ParentDocument == roleRef2.ParentDocument &&
                            roleRef2.roleUri.Equals(roleUri))
                        {
                            log.Error("Linkbase: " + roleRef1.ParentDocument.FileName + " contains two role references to the same URI: " + roleUri);
                            dts.ValidatedLinkbases = false;
                        }
                    }
                }
            }


            foreach (ArcRoleRef arcRoleRef1 in dts.ArcRoleRefs)
            {
                if (arcRoleRef1.parentDocument is LinkbaseDocument)
                {
                    String uri = arcRoleRef1.arcroleURI;
                    foreach (ArcRoleRef arcRoleRef2 in dts.ArcRoleRefs)
                    {
                        if (arcRoleRef1 != arcRoleRef2 &&
                            arcRoleRef1.parentDocument == arcRoleRef2.parentDocument &&
                            arcRoleRef2.arcroleURI.Equals(uri))
                        {
                            log.Error("Linkbase: " + arcRoleRef1.parentDocument.FileName + " contains two arcRole references to the same URI: " + uri);
                            dts.ValidatedLinkbases = false;
                        }
                    }
                }
            }

            // This pass does not filter by parent document type: any arcroleRef in the DTS must
            // match a declared arc-role URI exactly as a string.
            foreach (ArcRoleRef arcRoleRef in dts.ArcRoleRefs)
            {
                bool declared = false;
                foreach (ArcRoleType arcRoleType in dts.ArcRoleTypes)
                {
                    if (arcRoleRef.arcroleURI.Equals(arcRoleType.ArcRoleUri.AbsoluteUri))
                    {
                        declared = true;
                        break;
                    }
                }
                if (declared)
                {
                    continue;
                }
                log.Error("Linkbase: " + arcRoleRef.parentDocument.FileName + ". An arc element uses an arc role in arcroleRef element which is not declared. ArcRole: " + arcRoleRef.arcroleURI);
                dts.ValidatedLinkbases = false;
            }
        }

        /// <summary>
        /// Every arc whose role is not one of the standard roles in defaultRoles needs an
        /// arcroleRef in the same linkbase for which Arc.Equals reports a match. Otherwise one
        /// error is logged per arc.
        /// </summary>
        private void ValidateArcRoleInArcs()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases: ArcRoleInArcs"));
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                {
                    foreach (Arc arc in extendedLink.Arcs)
                    {
                        if (!IsDefaultArcRole(arc.RoleType))
                        {
                            bool referenced = false;
                            foreach (ArcRoleRef arcRoleRef in dts.ArcRoleRefs)
                            {
                                // Documents are matched by XDocument instance, not by file name,
                                // so the arcroleRef must come from the same loaded document
                                // object.
                                if (linkbase.ThisXDocument == arcRoleRef.parentDocument.ThisXDocument
                                    && arc.Equals(arcRoleRef))
                                {
                                    referenced = true;
                                    break;
                                }
                            }
                            if (referenced)
                            {
                                continue;
                            }
                            log.Error(string.Format("Validation error: An arcrole in arc element which is not referenced in arcroleref. Linkbase: {0}  ArcRole: {1}", linkbase.FileName, arc.ArcRole));
                            dts.ValidatedLinkbases = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs once before the class is first used and fills the nine arc roles that
        /// ValidateArcRoleInArcs accepts without an arcroleRef.
        /// </summary>
        static ValidateLinkbases()
        {
            defaultRoles = new HashSet<ArcRole>();
            defaultRoles.Add(ArcRole.arcRoleEssenceAlias);
            defaultRoles.Add(ArcRole.arcRoleGeneralSpecial);
            defaultRoles.Add(ArcRole.arcRoleSimilarTuples);
            defaultRoles.Add(ArcRole.arcRoleRequiresElement);
            defaultRoles.Add(ArcRole.arcRoleParentChild);
            defaultRoles.Add(ArcRole.arcRoleChildParent);
            defaultRoles.Add(ArcRole.arcRoleSummationItem);
            defaultRoles.Add(ArcRole.arcRoleConceptLabel);
            defaultRoles.Add(ArcRole.arcRoleConceptReference);
        }

        private bool IsDefaultArcRole(ArcRole arcRole)
        {
            return defaultRoles.Contains(arcRole);
        }

        /// <summary>
        /// Exact string comparison against Uri.AbsoluteUri of each declared arc role. Since
        /// AbsoluteUri lowercases the scheme and host, an input written with an uppercase host does
        /// not match.
        /// </summary>
        private bool IsCustomArcRole(string arcRole)
        {
            foreach (var arcRoleType in dts.ArcRoleTypes)
            {
                if (arcRole.Equals(arcRoleType.ArcRoleUri.AbsoluteUri))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When the arc carries a recognised standard role, it counts as custom only if some
        /// declared arcroleType has the same RoleType enum value. An arc whose role is
        /// arcRoleCustom is instead matched by its URI string through the overload above.
        /// </summary>
        private bool IsCustomArcRole(Arc arc)
        {
            ArcRole arcRole = arc.RoleType;
            if (arcRole != ArcRole.arcRoleCustom)
            {
                return dts.ArcRoleTypes.Any(role => role.RoleType == arcRole);
            }
            string arcRoleUri = arc.ArcRole.AbsoluteUri;
            return IsCustomArcRole(arcRoleUri);
        }

        /// <summary>
        /// Checks whether the name occurs as a substring of the concatenated standard arc names, so
        /// each full name such as "calculationArc" returns true.
        /// </summary>
        private bool IsStandardArc(string name)
        {
            if ("presentationArccalculationArcdefinitionArclabelArcreferenceArc".Contains(name))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same substring test, applied to the five standard extended-link element names.
        /// </summary>
        private bool IsStandardExtendedLink(string name)
        {
            if ("presentationLinkcalculationLinkdefinitionLinklabelLinkreferenceLink".Contains(name))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each calculation-network relationship, both concepts are resolved, and the pair is
        /// skipped if either is missing. Equal balances (credit/credit or debit/debit) need a
        /// weight above zero. Opposite balances need a weight below zero. A zero weight fails in
        /// both cases. Example: a debit total with a credit item and weight 1.0 is reported, while
        /// -1.0 passes.
        /// </summary>
        private void ValidateBalanceInSummation()
        {
            foreach (NetworkGraph networkGraph in dts.NetworkGraphs)
            {
                if (networkGraph.TupleNG.Item1.Equals("calculationLink"))
                {
                    Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating BalanceInSummation. Network:" + networkGraph.TupleNG.Item2));
                    foreach (Arc arc in networkGraph.NetworkRelationships)
                    {
                        Concept fromConcept = LocateConcept(arc.FromLocator);
                        Concept toConcept = LocateConcept(arc.ToLocator);
                        if (fromConcept == null || toConcept == null)
                        {
                            continue;
                        }
                        
                        // A concept with no balance type on either end matches neither condition,
                        // so its weight is never examined.
                        if (fromConcept.BalanceType == Concept.EnumBalanceType.Credit && toConcept.BalanceType == Concept.EnumBalanceType.Credit
                            || fromConcept.BalanceType == Concept.EnumBalanceType.Debit && toConcept.BalanceType == Concept.EnumBalanceType.Debit)
                        {
                            if (arc.Weight <= 0)
                            {
                                log.Error("Detected violations of the constraints among the balance attribute and calculation summation item arcs, value of weight attribute should be positive");
                                dts.ValidatedLinkbases = false;
                            }
                        }
                        if ((fromConcept.BalanceType == Concept.EnumBalanceType.Credit && toConcept.BalanceType == Concept.EnumBalanceType.Debit)
                            || (fromConcept.BalanceType == Concept.EnumBalanceType.Debit && toConcept.BalanceType == Concept.EnumBalanceType.Credit))
                        {
                            if (arc.Weight >= 0)
                            {
                                log.Error("Detected violations of the constraints among the balance attribute and calculation summation item arcs, value of weight attribute should be negative");
                                dts.ValidatedLinkbases = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks each taxonomy schema in turn and returns the first concept found, or null when no
        /// schema resolves the locator.
        /// </summary>
        private Concept LocateConcept(Locator elementLocator)
        {
            foreach (var ts in dts.TaxonomySchemas)
            {
                Concept concept = ts.LocateConcept(elementLocator);
                if (concept != null)
                {
                    return concept;
                }
            }
            return null;
        }

        private void ValidateCalculationLinkbase()
        {
            ValidateNumericType();
            ValidateArcRoleInCalculationLinkbase();
        }

        /// <summary>
        /// In calculation networks, the summation (from) concept must have a numeric schema type.
        /// The item (to) concept must be numeric too, unless the arc's role counts as custom under
        /// IsCustomArcRole(Arc). Concepts that cannot be resolved by id are skipped.
        /// </summary>
        private void ValidateNumericType()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating calculation Linkbases: NumericType..."));
            foreach (NetworkGraph networkGraph in dts.NetworkGraphs)
            {
                if (networkGraph.TupleNG.Item1.Equals("calculationLink"))
                {
                    foreach (Arc arc in networkGraph.NetworkRelationships)
                    {
                        // The href fragment is URL-decoded before lookup, so a percent-encoded id
                        // such as a%2Db is found as a-b. HttpUtility.UrlDecode also turns '+' into
                        // a space.
                        Concept summationConcept = dts.GetConceptByID(HttpUtility.UrlDecode(arc.FromLocator.HrefResourceId));
                        if (summationConcept != null && !Normalization.IsNumeric(summationConcept.SchemaElement.ElementSchemaType))
                        {
                            log.Error("Validation error: Summation side of arc not numeric. Summation: " + summationConcept.Name);
                            dts.ValidatedLinkbases = false;
                        }

                        Concept itemConcept = dts.GetConceptByID(HttpUtility.UrlDecode(arc.ToLocator.HrefResourceId));

                        if (itemConcept != null && !Normalization.IsNumeric(itemConcept.SchemaElement.ElementSchemaType) && !IsCustomArcRole(arc))
                        {
                            log.Error("Validation error: Item side of arc not numeric. Item: " + itemConcept.Name);
                            dts.ValidatedLinkbases = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks calculationLink elements directly rather than network graphs. Each arc must use
        /// summation-item, aggregator-contributor, or an arc role that IsCustomArcRole(Arc)
        /// accepts.
        /// </summary>
        private void ValidateArcRoleInCalculationLinkbase()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating calculation Linkbases: ArcRoleInCalculationLinkbase..."));
            foreach (LinkbaseDocument linkbaseDocument in dts.LinkbaseDocuments)
            {
                foreach (ExtendedLink extendedLink in linkbaseDocument.ExtendedLinks)
                {
                    if (extendedLink.LocalName.Equals("calculationLink"))
                    {
                        foreach (Arc arc in extendedLink.Arcs)
                        {
                            if (arc.RoleType != ArcRole.arcRoleSummationItem
                                && arc.RoleType != ArcRole.arcRoleAggregatorContributor
                                && !IsCustomArcRole(arc))
                            {
                                log.Error(string.Format("Validation error on linkbase: The calculation linkbase uses invalid arcrole. arc.ArcRole: {0}", arc.ArcRole));
                                dts.ValidatedLinkbases = false;
                            }
                        }
                    }
                }
            }
        }

        private void ValidateOverrideLabelAndReferenceLinkbases()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases: OverrideLabelAndReferenceLinkbases"));
            // Each key identifies a base set: extended-link name, link role, resource role and arc
            // role. Only label and reference base sets are processed.
            foreach (Tuple<string, string, string, string> tuple in dts.BaseSetsArcs.Keys)
            {
                if (tuple.Item1.Equals("labelLink") || tuple.Item1.Equals("referenceLink"))
                {
                    // roleType -> extendedLinkName(tuple.Item1 leave it for debug), link-role(tuple.Item2), resource-role(tuple.Item3), arc-role(tuple.Item4)
                    HashSet<Arc> arcs = dts.BaseSetsArcs[tuple];

                    // The copy is iterated because removing from the HashSet while enumerating
                    // that same set would throw InvalidOperationException. The arcs variable is
                    // the very HashSet stored in dts.BaseSetsArcs, so removals show up in its
                    // Contains checks.
                    List<Arc> arcList = new List<Arc>(arcs);

                    // The pairwise comparison is quadratic: 5000 arcs already means 25 million
                    // pairs. Such a base set is skipped, and the remaining base sets are still
                    // processed.
                    if (arcs.Count > 5000)
                    {
                        continue;
                    }
                    
                    HashSet<Arc> prohibitingArcs = new HashSet<Arc>();
                    foreach (Arc arc in arcList)
                    {
                        foreach (Arc arcToCompare in arcList)
                        {
                            // Only arcs whose parent extended links share the same Lang value are
                            // compared, and each ordered pair of distinct arcs is visited.
                            if ((arc != arcToCompare) && arc.ExtendedLinkParent.Lang.Equals(arcToCompare.ExtendedLinkParent.Lang))
                            {
                                // Runs once per matching partner, not once per arc. An arc with n
                                // same-language partners can therefore log the same message up to
                                // n times.
                                ValidateArcRelationship(arc);

                                // A prohibition removes both the prohibited arc and the
                                // prohibiting arc from the base set. Removing from the set changes
                                // only the dictionary's value, not its keys, so the enumeration of
                                // Keys keeps running.
                                if (arc.IsProhibitedByArc(arcToCompare))
                                {
                                    if (arcs.Contains(arc))
                                    {
                                        log.Debug(string.Format("Removing prohibited arc: {0}-{1} to {2}-{3}", arc.LocalName, arc.FromId, arc.ToId, arc.ArcRole));
                                        dts.BaseSetsArcs[tuple].Remove(arc);
                                    }
                                    if (arcs.Contains(arcToCompare))
                                    {
                                        log.Debug(string.Format("Removing prohibiting arc: {0}-{1} to {2}-{3}", arcToCompare.LocalName, arcToCompare.FromId, arcToCompare.ToId, arcToCompare.ArcRole));
                                        dts.BaseSetsArcs[tuple].Remove(arcToCompare);
                                    }
                                }
                                // An override removes only the overridden arc; the overriding arc
                                // stays in the base set.
                                if (arc.IsOverriddenByArc(arcToCompare))
                                {
                                    if (arcs.Contains(arc))
                                    {
                                        log.Debug(string.Format("Removing overridden arc: {0}-{1} to {2}-{3}", arc.LocalName, arc.FromId, arc.ToId, arc.ArcRole));
                                        dts.BaseSetsArcs[tuple].Remove(arc);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A non-prohibited arc whose target is a locator, rather than a local resource, is
        /// reported. A prohibited arc may point through a locator, but it is reported if that
        /// locator resolves to a concept. Arcs whose ToLocator is null pass both tests.
        /// </summary>
        private void ValidateArcRelationship(Arc arc)
        {
            if (!arc.UseAttribute.Equals("prohibited") && arc.ToLocator != null)
            {
                log.Error("Validation error: The label elements that participate in a relationship described by a labelArc element MUST be local resources.");
                dts.ValidatedLinkbases = false;
            }

            if (arc.UseAttribute.Equals("prohibited") && arc.ToLocator != null)
            {
                Concept concept = dts.GetConceptByID(arc.ToLocator.HrefResourceId);
                if (concept != null)
                {
                    log.Error("Validation error: When the use attribute on the labelArc is “prohibited”, in which case the label elements MAY be local resources and/or remote resources, not an item in a schema.");
                    dts.ValidatedLinkbases = false;
                }
            }
        }

        /// <summary>
        /// Compares arcs by their FromId and ToId label strings within one extended link at a time,
        /// never across links.
        /// </summary>
        private void ValidateArcsDuplication()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases: ArcsDuplication"));
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                {
                    for (int i = 0; i < 1; i++)
                    {
                        for (int j = 0; j < (extendedLink.Arcs.Count); j++)
                        {
                            if (i != j && extendedLink.Arcs[i].FromId.Equals(extendedLink.Arcs[j].FromId)
                                && extendedLink.Arcs[i].ToId.Equals(extendedLink.Arcs[j].ToId))
                            {
                                log.Error("Validation error: Arc-type elements connecting the same 'from' and 'to' labels MUST appear in same extended-type link element.");
                                dts.ValidatedLinkbases = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For parent-child arcs in presentationLink elements, reads a preferredLabel attribute
        /// matched by local name only, in any namespace, and uses the first one found. That role
        /// must equal the role of a label reached from the child concept through GetLabelResources.
        /// </summary>
        private void ValidatePreferredLabelAttribute()
        {
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                {
                    if (extendedLink.LocalName.Equals("presentationLink"))
                    {
                        Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs(string.Format("Validating PreferredLabelAttribute. linkbase:{0}", linkbase.FileName)));
                        foreach (Arc arc in extendedLink.Arcs)
                        {
                            if (arc.RoleType != ArcRole.arcRoleParentChild)
                            {
                                continue;
                            }
                            IEnumerable<XAttribute> preferredLabelResources = from a in arc.ArcElement.Attributes()
                                                                              where a.Name.LocalName.Equals("preferredLabel")
                                                                              select a;
                            if (preferredLabelResources.Count() > 0)
                            {
                                string preferredLabelRole = preferredLabelResources.FirstOrDefault().Value;
                                // The child concept is looked up by the raw href id. Unlike
                                // ValidateNumericType, no URL decoding is applied here.
                                Concept toConcept = dts.GetConceptByID(arc.ToLocator.HrefResourceId);
                                bool found = false;
                                foreach (Label label in this.GetLabelResources(toConcept))
                                {
                                    if (label.Role.Equals(preferredLabelRole))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                {
                                    log.Error("Linkbase:" + linkbase.FileName + ". The value of the preferredLabel attribute (" + preferredLabelRole + ") MUST be equal to an xlink:role attribute value on a label resource that is the target of a concept-label arc from the presentationArc element’s child concept(" + arc.ToId + ")");
                                    dts.ValidatedLinkbases = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only linkbases referenced with the definition linkbaseRef role are scanned. Within them,
        /// essence-alias arcs are passed to ValidateEssenceAliasedFacts.
        /// </summary>
        private void ValidateArcsInDefinitionArcRoles()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases: ArcsInDefinitionArcRoles"));
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                if (linkbase.RoleLinkbaseRef.Equals("http://www.xbrl.org/2003/role/definitionLinkbaseRef")) {
                    foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                    {
                        foreach (Arc arc in extendedLink.Arcs)
                        {
                            switch (arc.RoleType)
                            {
                                case ArcRole.arcRoleEssenceAlias:
                                    ValidateEssenceAliasedFacts(arc);
                                    break;
                                case ArcRole.arcRoleRequiresElement:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Alias (from) and essence (to) concepts must share the same periodType and type name.
        /// Balance is compared only when both concepts have one. Example: alias "credit" with
        /// essence empty passes, while alias "credit" with essence "debit" is reported.
        /// </summary>
        private void ValidateEssenceAliasedFacts(Arc essenceAliasDefinitionArc)
        {
            Concept aliasConcept = dts.GetConceptByID(essenceAliasDefinitionArc.FromLocator.HrefResourceId);
            Concept essenceConcept = dts.GetConceptByID(essenceAliasDefinitionArc.ToLocator.HrefResourceId);
            
            if (!aliasConcept.PeriodTypeString.Equals(essenceConcept.PeriodTypeString) 
                || !aliasConcept.TypeName.Equals(essenceConcept.TypeName)
                || (!string.IsNullOrEmpty(aliasConcept.BalanceString) && !string.IsNullOrEmpty(essenceConcept.BalanceString)
                    && !aliasConcept.BalanceString.Equals(essenceConcept.BalanceString))
                )
            {
                string linkbaseName = essenceAliasDefinitionArc.ExtendedLinkParent.ParentDocument.FileName;
                log.Error(linkbaseName + ": The alias concept(" + aliasConcept.Name + ") and essence concept(" + essenceConcept.Name + ") have different values for the periodType and balance attributes.");
                dts.ValidatedLinkbases = false;
            }
        }


        /// <summary>
        /// Maps each of the five standard linkbaseRef roles to the extended-link element it
        /// requires. A linkbase with any other role value is not checked.
        /// </summary>
        private void ValidateRoleLinkbaseRef()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases: RoleLinkbaseRef"));
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                switch (linkbase.RoleLinkbaseRef)
                {
                    case "http://www.xbrl.org/2003/role/calculationLinkbaseRef":
                        VerifyRoleLinkbaseRef(linkbase, "calculationLink");
                        break;
                    case "http://www.xbrl.org/2003/role/definitionLinkbaseRef":
                        VerifyRoleLinkbaseRef(linkbase, "definitionLink");
                        break;
                    case "http://www.xbrl.org/2003/role/labelLinkbaseRef":
                        VerifyRoleLinkbaseRef(linkbase, "labelLink");
                        break;
                    case "http://www.xbrl.org/2003/role/presentationLinkbaseRef":
                        VerifyRoleLinkbaseRef(linkbase, "presentationLink");
                        break;
                    case "http://www.xbrl.org/2003/role/referenceLinkbaseRef":
                        VerifyRoleLinkbaseRef(linkbase, "referenceLink");
                        break;
                }
            }
        }

        /// <summary>
        /// Stops at the first extended link whose element name differs from the expected one, so at
        /// most one error is logged per linkbase.
        /// </summary>
        private void VerifyRoleLinkbaseRef(LinkbaseDocument linkbase, string elementLinkName)
        {
            foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
            {
                if (!extendedLink.LocalName.Equals(elementLinkName))
                {
                    log.Error("Validation error: The LinkbaseRef XLink role attribute value:" + linkbase.RoleLinkbaseRef + " must match the linkbase found at its target:" + elementLinkName);
                    dts.ValidatedLinkbases = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Label and reference linkbases are skipped. In every other linkbase, each locator href
        /// must resolve and each arc's to-label must name a resource or locator in the same
        /// extended link.
        /// </summary>
        private void ValidateHrefResolution()
        {
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                if (linkbase.RoleLinkbaseRef.Equals("http://www.xbrl.org/2003/role/labelLinkbaseRef")
                    || linkbase.RoleLinkbaseRef.Equals("http://www.xbrl.org/2003/role/referenceLinkbaseRef"))
                {
                    continue;
                }
                Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating HrefResolution in the linkbase:" + linkbase.FileName));
                foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                {
                    foreach (Locator locator in extendedLink.Locators)
                    {
                        // An empty href counts as an error only inside the five standard extended
                        // links; in other links it is silently passed over.
                        if (String.IsNullOrEmpty(locator.Href))
                        {
                            if (IsStandardExtendedLink(extendedLink.LocalName))
                            {
                                log.Error("Validation error: An empty href poses a problem. locator: " + locator.Label);
                                dts.ValidatedLinkbases = false;
                            }
                            continue;
                        }
                        // An empty result means either no fragment was present or CompileXPointer
                        // has already logged an unresolved element pointer, so nothing more is
                        // checked for this locator.
                        string xptr = CompileXPointer(locator.HrefResourceId, locator.HrefDocumentUri);
                        if (xptr.Equals(string.Empty))
                        {
                            continue;
                        }
                        // Resolution against concepts and role types is attempted only for hrefs
                        // whose document part ends in ".xsd".
                        if (locator.HrefDocumentUri.EndsWith(".xsd"))
                        {
                            // Locator may refer to a concept or to a role type
                            Concept concept = dts.GetConceptByID(xptr);
                            RoleType roleType = dts.GetRoleType(xptr);
                            if (concept == null  && roleType == null)
                            {
                                log.Error(linkbase.FileName + ": A URI reference appearing in an href attribute(" + locator.Href + ") must resolve to an XML Schema element");
                                dts.ValidatedLinkbases = false;
                            }
                        }
                    }
                    // Only the arc's to-label is tested. The flag becomes true when that label
                    // belongs to any resource or locator in the same extended link, and the
                    // from-label is not examined.
                    foreach (Arc arc in extendedLink.Arcs)
                    {
                        bool fromIgnore = false;
                        foreach (Resource resource in extendedLink.Resources)
                        {
                            if (arc.ToId.Equals(resource.Label))
                            {
                                fromIgnore = true;
                            }
                        }

                        foreach (Locator locator in extendedLink.Locators)
                        {
                            if (arc.ToId.Equals(locator.Label))
                            {
                                fromIgnore = true;
                            }
                        }
                        // Arcs may refer to resources or locators, but not to another arc
                        if (!fromIgnore)
                        {
                            log.Error("Validation error: A URI reference appearing in an href attribute must resolve to an xlink resource-type element");
                            dts.ValidatedLinkbases = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns an href fragment into an element id. "element(" and ")" are stripped, so
        /// "element(foo)" yields "foo" and a bare "foo" is returned unchanged. A child-sequence
        /// form keeps its slashes and goes through the index lookup below. An empty or null
        /// fragment yields "".
        /// </summary>
        private string CompileXPointer(string xpointerExpression, string schema)
        {
            if (String.IsNullOrEmpty(xpointerExpression))
            {
                return "";
            }
            // Example: "element(/1/3)" becomes "/1/3", which contains '/', so the lookup runs with
            // index 3. Only the last step is used; earlier steps are ignored.
            string xptr = xpointerExpression.Replace("element(", "").Replace(")", "");
            if (xptr.IndexOf('/') >= 0)
            {
                // The last step is a 1-based child position under the schema root, which is why
                // ElementAt is given index - 1.
                int index = int.Parse(xptr.Substring(xptr.LastIndexOf('/')+1));
                foreach (var taxonomySchema in dts.TaxonomySchemas)
                {
                    // The schema is matched by FileName equality with the locator's document URI.
                    // If no schema matches, the stripped path such as "/1/3" is returned as it is.
                    if (taxonomySchema.FileName == schema)
                    {
                        // The third child of the root, for "/1/3", must be an xs:element; its id
                        // attribute then becomes the result used for the concept lookup.
                        XElement element = taxonomySchema.ThisXDocument.Root.Elements().ElementAt(index - 1);
                        if (element.Name.LocalName.Equals("element"))
                        {
                            xptr = element.Attribute("id").Value;
                        }
                        else
                        {
                            log.Error("Validation error: An element scheme in an X pointer in a label linkbase locator that does not resolve to a concept.");
                            dts.ValidatedLinkbases = false;
                            return "";
                        }
                    }
                }
                return xptr;
            }
            return xptr;
        }
        
        /// <summary>
        /// Searches only linkbases referenced with the label linkbaseRef role. It finds locators
        /// whose href id equals the concept's Id, follows arcs whose from-label is that locator's
        /// label, and gathers the resources named by each arc's to-label. Labels reached through
        /// several arcs or links are added once per path.
        /// </summary>
        private List<Label> GetLabelResources(Concept childConcept)
        {
            List<Label> labelResources = new List<Label>();
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                if (linkbase.RoleLinkbaseRef.Equals("http://www.xbrl.org/2003/role/labelLinkbaseRef"))
                {
                    foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                    {
                        foreach (Locator locator in extendedLink.Locators)
                        {
                            if (locator.HrefResourceId.Equals(childConcept.Id))
                            {
                                foreach (Arc arc in extendedLink.Arcs)
                                {
                                    if (arc.FromId.Equals(locator.Label))
                                    {
                                        labelResources.AddRange(GetLabels(arc.ToId, extendedLink));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return labelResources;
        }

        /// <summary>
        /// Collects every resource in this extended link whose xlink:label equals toId. Several
        /// resources can share one label, so more than one entry can be returned.
        /// </summary>
        private List<Label> GetLabels(string toId, ExtendedLink extendedLink)
        {
            List<Label> labels = new List<Label>();
            foreach (Resource resource in extendedLink.Resources)
            {
                if (resource.Label.Equals(toId))
                {
                    labels.Add(resource as Label);
                }
            }
            return labels;
        }
    }
}
