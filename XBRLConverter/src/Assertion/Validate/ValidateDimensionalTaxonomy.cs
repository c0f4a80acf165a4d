/*
 * Checks a loaded DTS against the XBRL Dimensions constraints and records each breach by logging
 * an error and setting dts.ValidatedDimension to false. The constructor runs every check in a
 * fixed sequence, and no check stops the others, so one pass can log many errors. The arc-level
 * checks walk the definitionLink network graphs, resolve each arc's from and to labels to locators
 * and then to concepts, and test the concepts' substitution groups. Other checks walk the
 * dimension model in dts.DtsDimension. The cycle check stores each relationship set's locators in
 * a field that the topological sort and the label lookup then read.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XBRLConverter.Assertion.Global;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using XBRLConverter.Assertion.XPath;
using XBRLConverter.Assertion.XPath.Functions;

namespace XBRLConverter.Assertion.Validate
{
    using XBRLConverter.Assertion.XbrlDimension;

    /// <summary>
    /// All validation happens in the constructor. Its only results are log entries, progress events
    /// and the ValidatedDimension flag on the DTS passed in, which this class sets to false on
    /// failure and never sets back to true.
    /// </summary>
    public class ValidateDimensionalTaxonomy
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The DTS under check; every check reads from it and writes failures into its
        /// ValidatedDimension flag.
        /// </summary>
        private DTS dts;
        /// <summary>
        /// Locators of the relationship set currently being tested for cycles. ValidateCycleInDRS
        /// overwrites it for each set, and HasDirectedCycle and GetLocator(string) read it; after
        /// the loop it still holds the last set.
        /// </summary>
        private List<Locator> distinctLocators;

        /// <summary>
        /// Taken from the DTS and passed to HyperlinkReference when a typedDomainRef value is
        /// resolved to an element id.
        /// </summary>
        public IAddressChanger AddressChanger { get; set; }

        public ValidateDimensionalTaxonomy(DTS dts)
        {
            this.dts = dts;
            // Must be set before the checks below run, because the typedDomainRef check uses it to
            // parse attribute values.
            AddressChanger = dts.AddressChanger;

            log.Info("Validating Dimensional Taxonomy, count(DRS):" + dts.DtsDimension.DimensionalRelationshipSets.Count );
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating Dimensional Taxonomy, count(DRS):" + dts.DtsDimension.DimensionalRelationshipSets.Count));

            // None of the checks reads ValidatedDimension, so this sequence only fixes the order
            // of log messages and progress events; every check runs even after an earlier one has
            // failed.
            ValidateTargetRoleInArcs();
            ValidateHypercubeIsAbstract();
            ValidateDimensionIsAbstract();
            ValidateConstraintsOnDimensionArcs();
            ValidateCycleInPrimaryItem();
            VerifyOccurrencesOnDimensionDefaultArcs();
            ValidateConstraintsOnTypedDomainRefAttribute();
            ValidateCycleInDRS();
        }

        private void ValidateTargetRoleInArcs()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating Dimensional Taxonomy: TargetRoleInArcs"));
            foreach (NetworkGraph ng in dts.NetworkGraphs)
            {
                // Only definitionLink graphs whose arcrole (Item4) is among the DTS's declared
                // arcrole types are checked; Item1 holds the link element name.
                if (ng.TupleNG.Item1.Equals("definitionLink") && isCustomArcRole(ng.TupleNG.Item4)  )
                    {
                        foreach (Arc arc in ng.NetworkRelationships)
                        {
                            // The standard link role needs no roleRef, so only other target roles
                            // are looked up.
                            if (arc.TargetRole != null && !isDefaultRole(arc.TargetRole.AbsoluteUri))
                            {
                                bool found = false;
                                foreach (RoleRef rr in dts.RoleRefs)
                                {
                                    // The roleRef must sit in the same document as the arc's
                                    // extended link and carry exactly the target role URI; a
                                    // matching roleRef elsewhere in the DTS does not count.
                                    if (rr.ParentDocument == arc.ExtendedLinkParent.ParentDocument && rr.roleUri.Equals(arc.TargetRole.AbsoluteUri))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                {
                                    log.Error("Validation error on dimensional taxonomy: There is no a roleRef declaration to the targetRole attribute . TargetRole: " + arc.TargetRole);
                                    dts.ValidatedDimension = false;
                                }
                            }
                        }
                    }
            }
            foreach (NetworkGraph ng in dts.NetworkGraphs)
            {
               if (ng.TupleNG.Item1.Equals("definitionLink") && isCustomArcRole(ng.TupleNG.Item4)  )
                    {
                        foreach (Arc arc in ng.NetworkRelationships)
                        {
                            if (arc.TargetRole!=null)
                            {
                                foreach (NetworkGraph ng2 in dts.NetworkGraphs)
                                {
                                    if (ng2.TupleNG.Item2.Equals(arc.TargetRole.AbsoluteUri))
                                        return;
                                }
                            }
                        }
                    }
            }
            
        }

        private void ValidateConstraintsOnDimensionArcs()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating Dimensional Taxonomy: ConstraintsOnDimensionArcs"));

            foreach (NetworkGraph ng in dts.NetworkGraphs)
            {
                // Same graph filter as the target-role check; each arc in a matching graph is then
                // routed by its RoleType to the check for that arcrole.
                if (ng.TupleNG.Item1.Equals("definitionLink") && isCustomArcRole(ng.TupleNG.Item4)) 
                    {
                        foreach (Arc arc in ng.NetworkRelationships)
                        {
                            // The from and to labels are resolved through the locators of the
                            // arc's own extended link, and each locator's href resource id gives
                            // the concept.
                            Locator from = GetLocator(arc.ExtendedLinkParent.Locators, arc.FromId);
                            Concept conceptFrom = dts.GetConceptByID(from.HrefResourceId);
                            Locator to= GetLocator(arc.ExtendedLinkParent.Locators, arc.ToId);
                            Concept conceptTo = dts.GetConceptByID(to.HrefResourceId);
                            // An arc whose RoleType matches none of these six arcroles passes
                            // without any check.
                            if (arc.RoleType == XBRLConverter.Assertion.Linkbase.ArcRole.arcRoleHypercubeAll)
                            {
                                ValidateConstraintsOnAllArcs(arc, from, conceptFrom, to, conceptTo);
                            }
                            if (arc.RoleType == XBRLConverter.Assertion.Linkbase.ArcRole.arcRoleHypercubeNotAll)
                            {
                                ValidateConstraintsOnNotAllArcs(arc, from, conceptFrom, to, conceptTo);
                            }
                            if (arc.RoleType == XBRLConverter.Assertion.Linkbase.ArcRole.arcRoleHypercubeDimension)
                            {
                                ValidateConstraintsOnHypercubeDimensionArcs(arc, from, conceptFrom, to, conceptTo);
                            }
                            if (arc.RoleType == XBRLConverter.Assertion.Linkbase.ArcRole.arcRoleDimensionDomain)
                            {
                                ValidateConstraintsOnDimensionDomainArcs(arc, from, conceptFrom, to, conceptTo);
                            }
                            if (arc.RoleType == XBRLConverter.Assertion.Linkbase.ArcRole.arcRoleDomainMember)
                            {
                                ValidateConstraintsOnDomainMemberArcs(arc, from, conceptFrom, to, conceptTo);
                            }
                            if (arc.RoleType == XBRLConverter.Assertion.Linkbase.ArcRole.arcRoleDimensionDefault)
                            {
                                ValidateConstraintsOnDimensionDefaultArcs(arc, from, conceptFrom, to, conceptTo);
                            }
                        } 
                    }
            }
        }

        private void ValidateConstraintsOnAllArcs(Arc arc, Locator from, Concept conceptFrom, Locator to, Concept conceptTo)
        {
            // A concept declared directly in a known group carries that group. A Null group means
            // its head element is something else, so the else branch looks up that head concept by
            // qualified name and tests its group instead. Any other known group fails at once.
            if (conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
            {
                log.Error("Validation error on dimensional taxonomy: "+" if the source of an all arc is not a primary item declaration. Id of source: " + from.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptFrom.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    // Only one level is followed: if the head concept's own group is also Null, it
                    // is not Item and the error is logged. Example: an element whose head is a
                    // custom element declared in the item group passes, while an element two
                    // substitution steps away from item is reported.
                    Concept ff = dts.GetConceptByName(conceptFrom.SchemaElement.SubstitutionGroup.Namespace, conceptFrom.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
                    {
                        log.Error("Validation error on dimensional taxonomy: " + " if the source of an all arc is not a primary item declaration. Id of source: " + from.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }


            // The target must be a hypercube, tested the same way: HypercubeItem directly, or a
            // head concept in HypercubeItem.
            if (conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.HypercubeItem)
            {
                log.Error("Validation error on dimensional taxonomy: the target of an 'all' arc is not a hypercube declaration. Id of target: " + to.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptTo.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    Concept ff = dts.GetConceptByName(conceptTo.SchemaElement.SubstitutionGroup.Namespace, conceptTo.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.HypercubeItem)
                    {
                        log.Error("Validation error on dimensional taxonomy: the target of an 'all' arc is not a hypercube declaration. Id of target: " + to.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }

            // The contextElement attribute must be present on this arcrole; its value is not
            // checked here.
            if (arc.ContextElement == null)
            {
                log.Error("Validation error on dimensional taxonomy: " + " A has-hypercube arc MUST have an @xbrldt:contextElement attribute. Id of source: " + from.HrefResourceId + " Id of source: " + to.HrefResourceId);
                dts.ValidatedDimension = false;
            }
        }

        /// <summary>
        /// Checks a 'notAll' arc. Like the 'all' check, a Null group is resolved through its head
        /// element.
        /// </summary>
        private void ValidateConstraintsOnNotAllArcs(Arc arc, Locator from, Concept conceptFrom, Locator to, Concept conceptTo)
        {
            // The source, target and contextElement checks are independent, so a single arc can
            // log up to three errors.
            if (conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
            {
                log.Error("Validation error on dimensional taxonomy: " + " if the source of an 'not all' arc is not a primary item declaration. Id of source: " + from.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptFrom.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    Concept ff = dts.GetConceptByName(conceptFrom.SchemaElement.SubstitutionGroup.Namespace, conceptFrom.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
                    {
                        log.Error("Validation error on dimensional taxonomy: " + " if the source of an 'not all' arc is not a primary item declaration. Id of source: " + from.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }

            if (conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.HypercubeItem)
            {
                log.Error("Validation error on dimensional taxonomy: the target of an 'not all' arc is not a hypercube declaration. Id of target: " + to.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptTo.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    Concept ff = dts.GetConceptByName(conceptTo.SchemaElement.SubstitutionGroup.Namespace, conceptTo.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.HypercubeItem)
                    {
                        log.Error("Validation error on dimensional taxonomy: the target of an 'not all' arc is not a hypercube declaration. Id of target: " + to.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }

            if (arc.ContextElement == null)
            {
                log.Error("Validation error on dimensional taxonomy: " + " A has-hypercube arc MUST have an @xbrldt:contextElement attribute. Id of source: " + from.HrefResourceId + " Id of source: " + to.HrefResourceId);
                dts.ValidatedDimension = false;
            }
        }

        /// <summary>
        /// Requires a hypercube as source and a dimension as target. Each end is accepted either
        /// directly in its group or through one level of head element; contextElement is not
        /// checked for this arcrole.
        /// </summary>
        private void ValidateConstraintsOnHypercubeDimensionArcs(Arc arc, Locator from, Concept conceptFrom, Locator to, Concept conceptTo)
        {
            if (conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.HypercubeItem)
            {
                log.Error("Validation error on dimensional taxonomy: " + "The source of a hypercube-dimension arc MUST be a hypercube declaration. Id of source: " + from.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptFrom.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    Concept ff = dts.GetConceptByName(conceptFrom.SchemaElement.SubstitutionGroup.Namespace, conceptFrom.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.HypercubeItem)
                    {
                        log.Error("Validation error on dimensional taxonomy: " + "The source of a hypercube-dimension arc MUST be a hypercube declaration. Id of source: " + from.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }

            if (conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.DimensionItem)
            {
                log.Error("Validation error on dimensional taxonomy: " + "The target of a hypercube-dimension arc MUST be a dimension declaration. Id of target: " + to.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptTo.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    Concept ff = dts.GetConceptByName(conceptTo.SchemaElement.SubstitutionGroup.Namespace, conceptTo.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.DimensionItem)
                    {
                        log.Error("Validation error on dimensional taxonomy: " + "The target of a hypercube-dimension arc MUST be a dimension declaration. Id of target: " + to.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }

                }
        }
        /// <summary>
        /// Requires an explicit dimension as source and an item as target. A dimension that carries
        /// xbrldt:typedDomainRef is typed and fails here even though its group is DimensionItem.
        /// </summary>
        private void ValidateConstraintsOnDimensionDomainArcs(Arc arc, Locator from, Concept conceptFrom, Locator to, Concept conceptTo)
        {
            XmlAttribute attrDomRef = null;
            // Fetched once and used in both branches; a non-null attribute on its own is enough to
            // fail the source check.
            attrDomRef = GetTypedDomainRef(conceptFrom);
            
            if ((conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.DimensionItem)
                || attrDomRef != null)
            {
                log.Error("Validation error on dimensional taxonomy: " + "The source of a dimension-domain arc MUST be a  explicit dimension declaration. Id of source: " + from.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptFrom.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    Concept ff = dts.GetConceptByName(conceptFrom.SchemaElement.SubstitutionGroup.Namespace, conceptFrom.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.DimensionItem || attrDomRef != null)
                    {
                        log.Error("Validation error on dimensional taxonomy: " + "The source of a dimension-domain arc MUST be a  explicit dimension declaration. Id of source: " + from.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }

            // The target of a dimension-domain arc is tested against the item group, directly or
            // through its head concept.
            if (conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
            {
                log.Error("Validation error on dimensional taxonomy: " + "The target of a dimension-domain arc MUST be a domain member declaration. Id of target: " + to.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptTo.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    Concept ff = dts.GetConceptByName(conceptTo.SchemaElement.SubstitutionGroup.Namespace, conceptTo.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
                    {
                        log.Error("Validation error on dimensional taxonomy: " + "The target of a dimension-domain arc MUST be a domain member declaration. Id of target: " + to.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }
        }
        /// <summary>
        /// Both ends of a domain-member arc must resolve to the item group, the same group that
        /// primary items use.
        /// </summary>
        private void ValidateConstraintsOnDomainMemberArcs(Arc arc, Locator from, Concept conceptFrom, Locator to, Concept conceptTo)
        {
            if (conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
            {
                log.Error("Validation error on dimensional taxonomy: " + " if the source of an 'domain-member' arc is not a primary item declaration. Id of source: " + from.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptFrom.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    Concept ff = dts.GetConceptByName(conceptFrom.SchemaElement.SubstitutionGroup.Namespace, conceptFrom.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
                    {
                        log.Error("Validation error on dimensional taxonomy: " + " if the source of an 'domain-member' arc is not a primary item declaration. Id of source: " + from.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }

            if ( conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
            {
                log.Error("Validation error on dimensional taxonomy: " + "the target of a domain-member arc is not a primary item declaration. Id of target: " + to.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptTo.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
            
                     Concept ff = dts.GetConceptByName(conceptTo.SchemaElement.SubstitutionGroup.Namespace, conceptTo.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
                    {
                        log.Error("Validation error on dimensional taxonomy: " + "the target of a domain-member arc is not a primary item declaration. Id of target: " + to.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }
        }
        /// <summary>
        /// The source must resolve to the dimension group and the target to the item group, each
        /// directly or through one level of head element.
        /// </summary>
        private void ValidateConstraintsOnDimensionDefaultArcs(Arc arc, Locator from, Concept conceptFrom, Locator to, Concept conceptTo)
        {
            if (conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptFrom.SubstitutionGroup != Concept.EnumSubstitutionGroup.DimensionItem)
            {
                log.Error("Validation error on dimensional taxonomy: " + "the source of the arc is not an explicit dimension declaration. Id of source: " + from.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptFrom.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    Concept ff = dts.GetConceptByName(conceptFrom.SchemaElement.SubstitutionGroup.Namespace, conceptFrom.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.DimensionItem)
                    {
                        log.Error("Validation error on dimensional taxonomy: " + "the source of the arc is not an explicit dimension declaration. Id of source: " + from.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }

            if (conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && conceptTo.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
            {
                log.Error("Validation error on dimensional taxonomy: " + "the target of the arc is not a domain member declaration . Id of target: " + to.HrefResourceId);
                dts.ValidatedDimension = false;
            }
            else
                if (conceptTo.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                {
                    Concept ff = dts.GetConceptByName(conceptTo.SchemaElement.SubstitutionGroup.Namespace, conceptTo.SchemaElement.SubstitutionGroup.Name);
                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.Item)
                    {
                        log.Error("Validation error on dimensional taxonomy: " + "the target of the arc is not a domain member declaration . Id of target: " + to.HrefResourceId);
                        dts.ValidatedDimension = false;
                    }
                }
        }
        /// <summary>
        /// For each consecutive relationship set, the hypercube's primary item must not appear
        /// among the set's domain members, and neither may any primary item it inherits. Concepts
        /// are compared by their Name strings.
        /// </summary>
        private void ValidateCycleInPrimaryItem()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating Dimensional Taxonomy: ValidateCycleInPrimaryItem"));
            foreach (DimensionalRelationshipSet  drs in dts.DtsDimension.DimensionalRelationshipSets)
            {
                foreach (ConsecutiveRelationshipsSet crs in drs.ConsecutiveRelationshipsSets)
                {
                    foreach (Concept cm in crs.Members)
                    {
                        // Example: a primary item named Revenue, with a member also named Revenue,
                        // logs one error for that member.
                        if(crs.HasHypercube.PrimaryItem.Name.Equals(cm.Name))
                            {
                                log.Error("Validation error on dimensional taxonomy: There is a cycle in which the Primary Item source of the hypercube is also a member of the domain of valid members." );
                                dts.ValidatedDimension = false;
                            }                       
                    }

                    // Inheritance entries are matched to the set by comparing primary items with
                    // ==, while inherited items and members are matched by Name; each matching
                    // pair logs its own error.
                    foreach (Inheritance inh in  dts.DtsDimension.Inheritances)
                    {
                        if (inh.PrimaryItem == crs.HasHypercube.PrimaryItem)
                        {
                            foreach(Concept cpi in inh.PrimaryItemsInherited)
                            {
                                foreach (Concept cm in crs.Members)
                                {
                                    if (cpi.Name.Equals(cm.Name))
                                    {
                                        log.Error("Validation error on dimensional taxonomy: There is a cycle in which the Primary Item source of the hypercube is also a member of the domain of valid members.");
                                        dts.ValidatedDimension = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles dimension-default graphs in two passes. The first looks for a second default for
        /// the same dimension; the second rejects a default member that also appears in a
        /// dimension's domain. Unlike the arc checks above, graphs are chosen by arcrole alone,
        /// with no definitionLink or declared-arcrole filter.
        /// </summary>
        private void  VerifyOccurrencesOnDimensionDefaultArcs()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating Dimensional Taxonomy: VerifyOccurrencesOnDimensionDefaultArcs"));
	        foreach (NetworkGraph ng in dts.NetworkGraphs)
	        {
		        // count starts at 1 and rises by one for each other dimension-default arc, in any
		        // graph, whose source locator points to the same resource as the current arc's
		        // source but whose target points elsewhere. As soon as it passes 1, the graph is
		        // reported and its remaining arcs are skipped by the break.
		        int count=1;
		        if (ng.TupleNG.Item4.Equals("http://xbrl.org/int/dim/arcrole/dimension-default" ))
		        {
			        foreach (Arc arc in ng.NetworkRelationships)
			        {
				        foreach (NetworkGraph ng2 in dts.NetworkGraphs)
				        {
					        if (ng2.TupleNG.Item4.Equals("http://xbrl.org/int/dim/arcrole/dimension-default"))
					        {
						        foreach (Arc arc2 in ng2.NetworkRelationships)
						        {
							        // An arc is never compared with itself. Two arcs with the same
							        // source and the same target do not raise the count.
							        if (arc!=arc2)
							        {
								        // Each arc's labels resolve through its own extended link,
								        // and the comparison uses href resource ids, so locators
								        // in different links that point to the same dimension
								        // match. Example: one arc from dimA to memX and another
								        // from dimA to memY give count 2 and one error naming the
								        // first arc's from label.
								        Locator lFrom1 = GetLocator(arc.ExtendedLinkParent.Locators, arc.FromId);
								        Locator lTo2 = GetLocator(arc.ExtendedLinkParent.Locators, arc.ToId);
							
								        Locator lFrom22 = GetLocator(arc2.ExtendedLinkParent.Locators, arc2.FromId);
								        Locator lTo22 = GetLocator(arc2.ExtendedLinkParent.Locators, arc2.ToId);
							
								        if (lFrom1.HrefResourceId.Equals(lFrom22.HrefResourceId) && !lTo2.HrefResourceId.Equals(lTo22.HrefResourceId))
								        {
									        count++;
								        }
							        }
						        }
					        }
				        }
				        if (count>1)
				        {
					        log.Error("Validation error on dimensional taxonomy: " +"A dimension MUST NOT have more than one default member. Dimension: " + arc.FromId);
					        dts.ValidatedDimension = false;
					        break;
				        }
			        }
			        // This second pass runs over every arc of the graph, whether or not the break
			        // above was taken.
			        foreach (Arc arc in ng.NetworkRelationships)
			        {
				        // Every dimension whose Domains holds the default concept yields its own
				        // error, so one default member can be reported several times.
				        foreach (XbrlDimension.Dimension dim in dts.DtsDimension.Dimensions)
				        {
					        // The concept is looked up through the locator the arc's to-label names.
					        // Domains.Contains then compares concept references.
					        if (dim.Domains.Contains( dts.GetConceptByID(GetLocator(arc.ExtendedLinkParent.Locators, arc.ToId).HrefResourceId)))
					        {
						        log.Error("Validation error on dimensional taxonomy: " +"The default member indicated in a dimension-default arc is used in other arc dimension-domain. Default member: " + arc.ToId);
						        dts.ValidatedDimension = false;
					        }
				        }
			        }
		        }
	        }
        }
        /// <summary>
        /// Returns the last attribute on the schema element whose prefixed name is exactly
        /// xbrldt:typedDomainRef. It returns null when there is no such attribute or the element
        /// has no unhandled attributes. The match is on the literal prefixed name, not on the
        /// namespace.
        /// </summary>
        private static XmlAttribute GetTypedDomainRef(Concept conceptFrom)
        {
            XmlAttribute attrDomRef = null;
            if (conceptFrom.SchemaElement.UnhandledAttributes != null)
                foreach (XmlAttribute xmlAttr in conceptFrom.SchemaElement.UnhandledAttributes)
                {
                    if (xmlAttr.Name.Equals("xbrldt:typedDomainRef"))
                        attrDomRef = xmlAttr;
                }
            return attrDomRef;
        }

        /// <summary>
        /// True when the given arcrole equals the string form of any arcrole URI declared in the
        /// DTS; string.Equals compares ordinally and case-sensitively. If no arcrole types are
        /// declared, every graph fails this filter, and the checks that use it do nothing.
        /// </summary>
        private bool isCustomArcRole(String arcRole)
        {
            foreach (ArcRoleType art in dts.ArcRoleTypes)
            {
                if (arcRole.Equals( art.ArcRoleUri.ToString()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only the standard XBRL link role counts as default, matched by exact string equality on
        /// the absolute URI.
        /// </summary>
        private bool isDefaultRole(String role)
        {
            if (role.Equals("http://www.xbrl.org/2003/role/link"))
                return true;
            return false;
        }

        /// <summary>
        /// Every hypercube declaration must be abstract; each non-abstract one logs one error, and
        /// no progress event is raised for this check.
        /// </summary>
        private void ValidateHypercubeIsAbstract()
        {
            foreach (Hypercube hypercube in dts.DtsDimension.Hypercubes)
            {
                if (!hypercube.Concept.SchemaElement.IsAbstract)
                {
                     log.Error("Validation error on dimensional taxonomy: The hypercube declaration is not abstract. Hypercube: "+ hypercube.Concept.Name);
                     dts.ValidatedDimension = false;
                }
            }

        }

        /// <summary>
        /// The same abstract rule applied to each dimension declaration in the dimension model.
        /// </summary>
        private void ValidateDimensionIsAbstract()
        {
            foreach (XbrlDimension.Dimension dimension in dts.DtsDimension.Dimensions)
            {
                if (!dimension.Concept.SchemaElement.IsAbstract)
                {
                    log.Error("Validation error on dimensional taxonomy: The dimension declaration is not abstract. Hypercube: " + dimension.Concept.Name);
                    dts.ValidatedDimension = false;
                }
            }
        }
        /// <summary>
        /// Runs in two passes. The first rejects the typedDomainRef attribute on any concept that
        /// is not a dimension, directly or through one level of head element. The second takes each
        /// known dimension that carries the attribute, resolves the value to a concept, and
        /// requires that concept to exist in the DTS and not be abstract.
        /// </summary>
        private void ValidateConstraintsOnTypedDomainRefAttribute()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating Dimensional Taxonomy: ConstraintsOnTypedDomainRefAttribute"));
            
            foreach (Concept c in dts.GetAllConcepts())
            {
                    // Unlike GetTypedDomainRef, this checks every matching attribute on the
                    // element, and each one can log separately.
                    if (c.SchemaElement.UnhandledAttributes != null)
                    foreach (XmlAttribute xmlAttr in c.SchemaElement.UnhandledAttributes)
                    {
                        if (xmlAttr.Name.Equals("xbrldt:typedDomainRef"))
                        {
                            if (c.SubstitutionGroup != Concept.EnumSubstitutionGroup.Null && c.SubstitutionGroup != Concept.EnumSubstitutionGroup.DimensionItem)
                            {
                                log.Error("Validation error on dimensional taxonomy: " +"The @xbrldt:typedDomainRef attribute appears on an XML Schema element declaration that is not a dimension declaration. concept: " + c.Name);
                                dts.ValidatedDimension = false;
                            }
                            else
                                if (c.SubstitutionGroup == Concept.EnumSubstitutionGroup.Null)
                                {
                                     // A concept in a Null group is judged by its head concept's
                                     // group, as in the arc checks.
                                     Concept ff = dts.GetConceptByName(c.SchemaElement.SubstitutionGroup.Namespace, c.SchemaElement.SubstitutionGroup.Name);
                                    if (ff.SubstitutionGroup != Concept.EnumSubstitutionGroup.DimensionItem)
                                    {
                                        log.Error("Validation error on dimensional taxonomy: " +"The @xbrldt:typedDomainRef attribute appears on an XML Schema element declaration that is not a dimension declaration. concept: " + c.Name);
                                        dts.ValidatedDimension = false;                                       
                                    }
                                }

                        }
                    }                              
            }
            
            // Only dimensions known to the dimension model are followed here, so an attribute on a
            // non-dimension concept is reported by the first pass alone.
            foreach (XbrlDimension.Dimension dim in dts.DtsDimension.Dimensions)
            {
                if (dim.Concept.SchemaElement.UnhandledAttributes != null)
                    foreach(XmlAttribute xmlAttr in dim.Concept.SchemaElement.UnhandledAttributes)
                    {
                        if (xmlAttr.Name.Equals("xbrldt:typedDomainRef"))
                        {                          
                            // The attribute value is parsed as a hyperlink reference with the DTS
                            // address changer applied. Only its element id is used for the lookup
                            // below.
                            HyperlinkReference href = new HyperlinkReference(xmlAttr.Value, AddressChanger);
                            
                            Concept c = dts.GetConceptByID(href.ElementId);
                            // A null concept means no concept with that id was loaded, and this is
                            // reported as a schema outside the DTS. The abstract flag is tested
                            // only when the concept is found.
                            if (c==null)
                            {
                                log.Error("Validation error on dimensional taxonomy: " + "The attribute points to a schema that is not included in the taxonomy DTS. concept: " + dim.Concept.Name);
                                dts.ValidatedDimension = false; 
                            }
                            else
                            if (c.SchemaElement.IsAbstract)
                            {
                                 log.Error("Validation error on dimensional taxonomy: " +"The attribute points to a global abstract element declaration. concept: " + dim.Concept.Name);
                                 dts.ValidatedDimension = false;
                            }                                                                        
                        }
                    }

            }
        }

        /// <summary>
        /// Resolves a label within one extended link. The index is keyed by the label's hash code,
        /// and null is returned when no locator has that key.
        /// </summary>
        private Locator GetLocator(IndexedList<Locator> locators, string label)
        {
            if (!locators.ContainsKeyByName(label.GetHashCode()))
                return null;
            return locators.GetItemByName(label.GetHashCode());
        }

        /// <summary>
        /// Each dimensional relationship set gets its own cycle test; a cyclic set logs one error
        /// however many cycles it holds.
        /// </summary>
        private void ValidateCycleInDRS()
        {
            foreach (DimensionalRelationshipSet drs in dts.DtsDimension.DimensionalRelationshipSets)
            {
                // HasDirectedCycle takes its input only from this field, so the field must be
                // assigned before each call.
                distinctLocators = dts.GetDistinctLocators(drs.ArcRelationshipSet);
                if (HasDirectedCycle())
                {
                     log.Error("Validation error on dimensional taxonomy: A consecutive relationship set contains a directed cycle.");
                     dts.ValidatedDimension = false;
                }
            }
        }
        // Topological sort
        // return true if there is any cycle
        public bool HasDirectedCycle()
        {
            // An unset or empty locator list is treated as having no cycle.
            if (distinctLocators == null || distinctLocators.Count == 0)
                return false;

            Queue<Locator> toBeProcessed;
            long processedCount = 0;
            // InDegree is stored on the Locator objects and may be left over from an earlier call,
            // so it is cleared first. The sort then changes it and leaves it in its final state
            // afterwards.
            foreach (Locator locator in distinctLocators)
                locator.InDegree = 0;

            // Counts incoming arcs per locator from each locator's OutArcs, which must already be
            // filled. An arc whose target label is not found among distinctLocators adds nothing.
            foreach (Locator locator in distinctLocators)
                foreach (Arc arc in locator.OutArcs)
                {
                    Locator locatorTo = GetLocator(arc.ToLocator.Label);
                    if (locatorTo != null)
                        locatorTo.InDegree++;
                }

            toBeProcessed = new Queue<Locator>();
            foreach (Locator locator in distinctLocators)
                if (locator.InDegree == 0)
                    toBeProcessed.Enqueue(locator);

            // If every locator has an incoming arc, there is no starting point, and with finitely
            // many locators that can only happen when the arcs form a cycle.
            if (toBeProcessed.Count == 0)
                return true;

            processedCount = 0;
            // Kahn's algorithm: a locator is queued when its remaining in-degree drops to zero, so
            // locators on a cycle never reach zero and are never processed.
            while (toBeProcessed.Count != 0)
            {
                Locator v = toBeProcessed.Dequeue();

                foreach (Arc arc in v.OutArcs)
                {
                    Locator outLocator = GetLocator(arc.ToLocator.Label);

                    if (outLocator != null)
                    {
                        outLocator.InDegree--;
                        if (outLocator.InDegree == 0)
                            toBeProcessed.Enqueue(outLocator);
                    }
                }

                ++processedCount;
            }

            // Example: arcs A to B, B to C and C to B give in-degrees A 0, B 2 and C 1. Processing
            // A lowers B to 1, the queue then empties after one locator, and 1 differs from 3, so
            // a cycle is reported.
            if (processedCount != distinctLocators.Count)
                return true;

            return false;
        }

        private void SetLocatorArcs(Locator loc, List<Arc> networkRelationship)
        {
            foreach (Arc arc in networkRelationship)
            {
                if (loc.Label.Equals(arc.FromId)) // A 'from' locator
                    if (!loc.OutArcs.Contains(arc))
                        loc.OutArcs.AddLast(arc);

                if (loc.Label.Equals(arc.ToId)) // A 'to' locator
                    if (!loc.InArcs.Contains(arc))
                        loc.InArcs.AddLast(arc);
            }
        }

        /// <summary>
        /// Linear search of distinctLocators by exact label. It returns the first match, or null if
        /// none, so the sort ignores arcs that lead out of the set.
        /// </summary>
        private Locator GetLocator(string label)
        {

            foreach (Locator loc in distinctLocators)
            {
                if(loc.Label.Equals(label))
                    return loc;
            }
            return null;
        }
    }
}
