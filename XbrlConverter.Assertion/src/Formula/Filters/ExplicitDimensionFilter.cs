/*
 * Filters facts by one explicit dimension. The constructor reads that dimension from a qname or
 * qnameExpression child of the resource's dimension element and turns each member element into a
 * MemberModel. EvaluateFilter then keeps or drops facts by comparing the explicit members in each
 * fact's context, and the DTS default dimension values, against that dimension and those members.
 * With no member elements a fact passes if it carries the dimension at all. With members, one of
 * three paths is taken per member: by network relationship when linkrole, arcrole and axis are all
 * set, by the values of a bound variable, or by a fixed or evaluated member qname. Complement
 * inverts each test, and in complement mode a fact that matches through any one comparison is
 * stripped from the result even if another comparison added it.
 */
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using Saxon.Api;
using System;
using System.Collections.Generic;
using XbrlConverter.Assertion.Taxonomy;
using System.Linq;
using XbrlConverter.Assertion.Utilities;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Cover, Complement, Id and Label are inherited; only Dimension and MembersModel are filled
    /// here, and evaluation also needs the DTS passed to EvaluateFilter.
    /// </summary>
    public class ExplicitDimensionFilter : DimensionsCoverFilter
    {
        /// <summary>
        /// Qualified name of the filtered dimension as prefix:local text; most comparisons below
        /// use only its local name, while HasExplicitDimension and the qname path compare the whole
        /// string.
        /// </summary>
        public string Dimension { get; set; }

        /// <summary>
        /// One entry per member element found under the resource, in document order; when empty,
        /// EvaluateFilter falls back to the plain dimension-presence check.
        /// </summary>
        public List<MemberModel> MembersModel { get; set; }


        /// <summary>
        /// Null unless Cover is set; otherwise a one-element list holding Dimension, built on first
        /// read and cached, so a later change to Dimension is not reflected in it.
        /// </summary>
        public override List<string> AspectIncludeDimension { get
            {
                if (Cover)
                    return aspectIncludeDimension ?? (aspectIncludeDimension = new List<string> { Dimension });
                else
                    return null;
            }
        }

        private List<string> aspectIncludeDimension;

        /// <summary>
        /// Parsing order matters: a qnameExpression under dimension is read after the qname and
        /// overwrites Dimension when both exist, and it is evaluated at once with a null variable
        /// set.
        /// </summary>
        public ExplicitDimensionFilter(Resource resource, VariableSet variableSet, DTS dts) : base(resource, dts)
        {
            MembersModel = new List<MemberModel>();

            // Only the first qname whose parent is a dimension element counts; Descendants
            // searches at any depth.
            XElement memberElement = resource.ResourceXElement.Descendants().Where(d => d.Parent.Name.LocalName.Equals("dimension") && d.Name.LocalName.Equals("qname")).FirstOrDefault();
            if (memberElement != null)
            {
                // resolve prefix
                string dimPrefix = memberElement.Value.GetPrefix();
                string dimLocalName = memberElement.Value.GetLocalName();
                // All whitespace is removed, not just trimmed, so a value written with surrounding
                // spaces and a line break becomes ex:Region.
                Dimension = Regex.Replace(memberElement.Value, @"\s+", "");
            }

            XElement qnameExpression = resource.ResourceXElement.Descendants().Where(d => d.Parent.Name.LocalName.Equals("dimension") && d.Name.LocalName.Equals("qnameExpression")).FirstOrDefault();

            if (qnameExpression != null)
            {
                string tmpqnameExpression = qnameExpression.Value;
                tmpqnameExpression = tmpqnameExpression.TrimEnd().TrimStart();
                // Leading and trailing whitespace goes and each inner run of whitespace becomes
                // one space, so the expression keeps its token breaks.
                tmpqnameExpression = Regex.Replace(tmpqnameExpression, @"\s+", " ");
                Dimension = EvaluateExpression<string>(tmpqnameExpression, null);
            }

            // Member elements are matched at any depth by local name only, so their namespace is
            // not checked.
            List<XElement> ems = resource.ResourceXElement.Descendants().Where(d => d.Name.LocalName.Equals("member")).ToList();
            if (ems.Count() > 0)
            {
                foreach (XElement memItem in ems)
                {
                    // Each child is optional; a missing one leaves that property null, and which
                    // properties are set decides the path EvaluateFilter takes for this member.
                    MemberModel memberModel = new MemberModel();

                    XElement variable = memItem.Elements().Where(d => d.Name.LocalName.Equals("variable")).FirstOrDefault();
                    if (variable != null)
                    {
                        memberModel.Variable = variable.Value;
                    }

                    XElement qnameExpr = memItem.Elements().Where(d => d.Name.LocalName.Equals("qnameExpression")).FirstOrDefault();
                    if (qnameExpr != null)
                    {
                        string tmpqnameExpr = qnameExpr.Value;
                        tmpqnameExpr = tmpqnameExpr.TrimEnd().TrimStart();
                        tmpqnameExpr = Regex.Replace(tmpqnameExpr, @"\s+", " ");
                        // Stored unevaluated; EvaluateFilter evaluates it against the variable set
                        // when filtering.
                        memberModel.QnameExpression = tmpqnameExpr;
                    }

                    XElement qName = memItem.Elements().Where(d => d.Name.LocalName.Equals("qname")).FirstOrDefault();
                    if (qName != null)
                    {
                        memberModel.QName = qName.Value;
                    }

                    XElement linkrole = memItem.Elements().Where(d => d.Name.LocalName.Equals("linkrole")).FirstOrDefault();
                    if (linkrole != null)
                    {
                        memberModel.Linkrole = linkrole.Value;
                    }

                    XElement arcrole = memItem.Elements().Where(d => d.Name.LocalName.Equals("arcrole")).FirstOrDefault();
                    if (arcrole != null)
                    {
                        memberModel.Arcrole = arcrole.Value;
                    }

                    XElement axis = memItem.Elements().Where(d => d.Name.LocalName.Equals("axis")).FirstOrDefault();
                    if (axis != null)
                    {
                        memberModel.Axis = axis.Value;
                    }
                    else
                    {
                        // revert axis if missing on member it will be placed on dimension element parent
                        axis = memItem.Parent.Elements().Where(d => d.Name.LocalName.Equals("dimension")).FirstOrDefault();

                        // Without its own axis child, the member takes the trimmed text of a
                        // dimension sibling under the same parent, which is the concatenated text
                        // of that element's children, such as its qname.
                        if (axis != null)
                        {
                            memberModel.Axis = axis.Value.Trim();
                        }
                    }
                    MembersModel.Add(memberModel);
                }
            }
        }

        /// <summary>
        /// Returns a new list of kept facts in input order, without duplicates. Members are tried
        /// in turn: the first member that has linkrole, arcrole and axis, or that has a variable,
        /// returns immediately, while a member on the qname path adds to the shared lists and the
        /// loop moves on to the next member.
        /// </summary>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            // Stored because HasExplicitDimension and GetDimensionValue read the field rather than
            // the argument.
            this.dts = dts;

            List<FactItem> finalItems = new List<FactItem>();
            // finalItems collects accepted facts; factItems collects facts that matched while
            // Complement is set, and these are subtracted at the end.
            List<FactItem> factItems = new List<FactItem>();

            string variableName = GetVariableName(this.Label, variableSet);

            //// check if filter has member elements
            if (MembersModel.Count > 0)
            {
                foreach (MemberModel member in MembersModel)
                {
                    // gets relationsship between concepts based on role, arcrole and axis
                    if (member.Linkrole != null && member.Arcrole != null && member.Axis != null)
                    {
                        // The first network whose key holds this linkrole and arcrole; when none
                        // exists GetLocator yields null and no fact passes this path.
                        HashSet<Arc> networkRelationship = GetNetworkRelationship(dts, member);

                        foreach (FactItem item in itemsToFilter)
                        {
                            Context context = item.ContextRef;
                            List<XElement> explicitMembers = context.ExplicitMembers;
                            // itereate through all explicit members on fact

                            foreach (XElement explicitMem in explicitMembers)
                            {
                                // A missing dimension attribute is read as an empty string rather
                                // than null, so the comparisons below never receive a null.
                                string itemDimensionValue = (string)explicitMem.Attribute("dimension") ?? string.Empty;

                                if (member.QnameExpression != null)
                                {
                                    // Re-evaluated for every explicit member of every fact and
                                    // written back to the MemberModel, so QName keeps the last
                                    // result after the call.
                                    member.QName = EvaluateExpression<string>(member.QnameExpression, variableSet);
                                }
                                
                                if (member.Variable != null)
                                {
                                    // Each fact bound to the variable supplies a member value for
                                    // the filtered dimension; a bound fact without one is skipped.
                                    // The breaks below leave only this loop, so later explicit
                                    // members of the same fact are still checked.
                                    foreach (FactItem iitem in variableSet.variableItems[member.Variable])
                                    {
                                        member.QName = this.GetDimensionValue(iitem, this.Dimension);
                                        if (member.QName == null)
                                        {
                                            continue;
                                        }

                                        string qnamePrefix = member.QName.GetPrefix();
                                        // The prefix is resolved first in the namespace scope of
                                        // the linkbase document holding the variable set, then in
                                        // the DTS scope when that yields nothing.
                                        string qnameNamespace = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(qnamePrefix);
                                        if (string.IsNullOrEmpty(qnameNamespace))
                                        {
                                            qnameNamespace = dts.NamsepaceManager.LookupNamespace(qnamePrefix);
                                        }

                                        // The concept's Id is what GetLocator matches against
                                        // locator hrefs.
                                        Concept conceptM = dts.GetConceptByName(qnameNamespace, member.QName.GetLocalName());

                                        // get locator on arc
                                        Locator explicitMemberLocator = GetLocator(conceptM.Id, networkRelationship);

                                        // checks if is satisfies the specified axis
                                        // if complement is true it will check if dimension name in fact does not match specified dimension name or the axis is not satisfied
                                        // if not true, it will check if dimensions matches specified dimension name and the axis is satisfied
                                        if (explicitMemberLocator != null)
                                        {
                                            // With Complement the fact is added when this explicit
                                            // member is on another dimension (by local name) or
                                            // fails the axis test; without Complement, when
                                            // dimension and axis both match. Example: Complement
                                            // is set and a fact has explicit members on X and on
                                            // the filtered dimension, with the axis satisfied. X
                                            // puts the fact into finalItems, the second member
                                            // puts it into factItems, and the final Except drops
                                            // it.
                                            if (Complement == true && (itemDimensionValue.GetLocalName().Equals(this.Dimension.GetLocalName()) == false || !IsAxisSatisfied(member, explicitMemberLocator, conceptM, item, explicitMem.Value)) || /* negation */
                                                Complement == false && itemDimensionValue.GetLocalName().Equals(this.Dimension.GetLocalName()) == true && IsAxisSatisfied(member, explicitMemberLocator, conceptM, item, explicitMem.Value)) /* no negation */
                                            {
                                                finalItems.Add(item);
                                                // Without Complement one acceptance is enough, so
                                                // the loop stops; with Complement a later check may
                                                // still mark the fact for removal.
                                                if (Complement == false)
                                                    break;
                                            }
                                            // A complement-mode match records the fact for removal
                                            // from the result.
                                            if (Complement == true && itemDimensionValue.GetLocalName().Equals(this.Dimension.GetLocalName()) && IsAxisSatisfied(member, explicitMemberLocator, conceptM, item, explicitMem.Value))
                                            {
                                                factItems.Add(item);
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Same test as the variable path, but using the member's fixed
                                    // or evaluated QName; here the breaks leave the loop over the
                                    // fact's explicit members.
                                    string qnamePrefix = member.QName.GetPrefix();
                                    string qnameNamespace = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(qnamePrefix);
                                    if (string.IsNullOrEmpty(qnameNamespace))
                                    {
                                        qnameNamespace = dts.NamsepaceManager.LookupNamespace(qnamePrefix);
                                    }

                                    Concept conceptM = dts.GetConceptByName(qnameNamespace, member.QName.GetLocalName());

                                    // get locator on arc
                                    Locator explicitMemberLocator = GetLocator(conceptM.Id, networkRelationship);


                                    // checks if is satisfies the specified axis
                                    // if complement is true it will check if dimension name in fact does not match specified dimension name or the axis is not satisfied
                                    // if not true, it will check if dimensions matches specified dimension name and the axis is satisfied
                                    if (explicitMemberLocator != null)
                                    {
                                        if (Complement == true && (itemDimensionValue.GetLocalName().Equals(this.Dimension.GetLocalName()) == false || !IsAxisSatisfied(member, explicitMemberLocator, conceptM, item, explicitMem.Value)) || /* negation */
                                            Complement == false && itemDimensionValue.GetLocalName().Equals(this.Dimension.GetLocalName()) == true && IsAxisSatisfied(member, explicitMemberLocator, conceptM, item, explicitMem.Value)) /* no negation */
                                        {
                                            finalItems.Add(item);
                                            if (Complement == false)
                                                break;
                                        }
                                        if (Complement == true && itemDimensionValue.GetLocalName().Equals(this.Dimension.GetLocalName()) && IsAxisSatisfied(member, explicitMemberLocator, conceptM, item, explicitMem.Value))
                                        {
                                            factItems.Add(item);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Returns with factItems removed, and duplicates from several matching
                        // members dropped.
                        return finalItems.Except(factItems).Distinct().ToList();
                    }
                    else if (member.Variable != null)
                    {
                        // Variable path without a full network: each bound fact gives a member
                        // value, and each fact to filter is compared with it by the local names of
                        // both dimension and member.
                        foreach (FactItem vitem in variableSet.variableItems[member.Variable])
                        {
                            // Overwrites QName with the bound fact's value for this dimension, or
                            // the DTS default when the bound fact has none.
                            member.QName = this.GetDimensionValue(vitem, this.Dimension);

                            foreach (FactItem item in itemsToFilter)
                            {
                                Context context = item.ContextRef;
                                List<XElement> explicitMembers = context.ExplicitMembers;
                                // check if complement is true start with true, othervise start with without it
                                bool hasExplicitDimension = false;


                                // With Complement the fact starts accepted and flips to rejected
                                // on the first explicit member matching both dimension and member;
                                // without Complement it starts rejected and flips on a match.
                                if(this.Complement == true)
                                {
                                    hasExplicitDimension = true;
                                }


                                // iterate over explicit members on fact
                                foreach (XElement explicitMem in explicitMembers)
                                {
                                    string itemDimensionValue = (string)explicitMem.Attribute("dimension") ?? string.Empty;


                                    if(this.Complement == true)
                                    {
                                        // if complennt start with true and after first failure it changes to false
                                        if(itemDimensionValue.GetLocalName().Equals(this.Dimension.GetLocalName()) && member.QName.GetLocalName().Equals(explicitMem.Value.GetLocalName()))
                                        {
                                            hasExplicitDimension = false;
                                            // The removal entry drops this fact even if another
                                            // bound fact added it. Example: the variable is bound
                                            // to facts with members M1 and M2, Complement is set,
                                            // and the fact carries M1. The M2 round adds it, the
                                            // M1 round records it here, and it is left out.
                                            factItems.Add(item);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // if complement start with false and after first match it changes to true
                                        if (itemDimensionValue.GetLocalName().Equals(this.Dimension.GetLocalName()) && member.QName.GetLocalName().Equals(explicitMem.Value.GetLocalName()))
                                        {
                                            hasExplicitDimension = true;
                                            break;
                                        }
                                    }
                                }                              

                                // Without Complement a fact matching several bound facts is added
                                // several times; the final Distinct keeps one.
                                if(hasExplicitDimension == true)
                                {
                                    finalItems.Add(item);
                                }

                            }
                        }

                        // The removals recorded in factItems and the Distinct are applied here as
                        // well.
                        return finalItems.Except(factItems).Distinct().ToList();
                    }
                    else
                    {
                        // Qname path: an expression is evaluated once per member, before the loop,
                        // with the variable set; without one, the QName read from the member
                        // element is used as is.
                        if (member.QnameExpression != null)
                        {
                            member.QName = EvaluateExpression<string>(member.QnameExpression, variableSet);
                        }

                        foreach (FactItem item in itemsToFilter)
                        {
                            Context context = item.ContextRef;

                            List<XElement> explicitMembers = context.ExplicitMembers;

                            // checks if explicit members has specified dimension or member
                            XElement explicitValueOfaspect = explicitMembers.FirstOrDefault(em => em.Attribute("dimension").Value == member.Axis);
                            // A fact takes the default route only when no explicit member is on
                            // the member's Axis and none has text equal to QName.
                            if (explicitValueOfaspect == null && explicitMembers.FirstOrDefault(em => em.Value == member.QName) == null)
                            {
                                // fact does not have the explicit member, just default dim
                                // gets default dimension
                                string explicitDefaultValueOfaspect = "";
                                // The DTS default value counts only when non-empty and accepted by
                                // IsMemberAppliedForDim for Dimension; otherwise the default stays
                                // an empty string.
                                string explicitTypedValueOfaspect = dts.GetDimensionValueDefault(item.Concept, this.Dimension);

                                if (!string.IsNullOrEmpty(explicitTypedValueOfaspect) &&
                                    dts.DtsDimension.IsMemberAppliedForDim(this.Dimension, explicitTypedValueOfaspect))
                                {
                                    explicitDefaultValueOfaspect = explicitTypedValueOfaspect;
                                }

                                // Compares the member's local name with that default text: without
                                // Complement the fact passes when the concept defaults to the
                                // filtered member; with Complement it passes when it does not,
                                // including when no usable default exists.
                                if (Complement == true)
                                {

                                    if (member.QName.GetLocalName().Equals(explicitDefaultValueOfaspect) == false)
                                    {
                                        finalItems.Add(item);
                                    }

                                }
                                else
                                {
                                    if (member.QName.GetLocalName().Equals(explicitDefaultValueOfaspect) == true)
                                    {
                                        finalItems.Add(item);
                                    }
                                }
                                


                                // Facts handled by the default route skip the explicit comparison.
                                continue;
                            }




                            // Explicit route: the same start-and-flip scheme as the variable path,
                            // but the dimension is compared as the whole string and the member
                            // text after trimming, so differing prefixes do not match.
                            bool hasMatchingExplMembers2 = false;


                            if(Complement == true)
                            {
                                hasMatchingExplMembers2 = true;
                            }

                            foreach (XElement explicitMem in explicitMembers)
                            {
                                string itemDimensionValue = (string)explicitMem.Attribute("dimension") ?? string.Empty;

                                //if complement is true
                                if (Complement == true)
                                {                                    
                                    if (itemDimensionValue.Equals(this.Dimension) && member.QName.Trim().Equals(explicitMem.Value.Trim()))
                                    {
                                        hasMatchingExplMembers2 = false;
                                        factItems.Add(item);
                                        break;
                                    }

                                }
                                else
                                {                                    

                                    if (itemDimensionValue.Equals(this.Dimension) && member.QName.Trim().Equals(explicitMem.Value.Trim()))
                                    {
                                        hasMatchingExplMembers2 = true;
                                        break;
                                    }
                                }
                                
                            }

                            if (hasMatchingExplMembers2 == true)
                            {
                                finalItems.Add(item);
                            }


                        }
                    }
                }
            }
            else // no members elements, just cover true
            {
                {
                    // No member elements: only the presence of the dimension, explicit or by
                    // default, decides.
                    foreach (FactItem item in itemsToFilter)
                    {
                        Context context = item.ContextRef;

                        if (Complement == false)
                        {
                            if (HasExplicitDimension(item, context))
                                finalItems.Add(item);
                        }
                        else
                        {
                            if (!HasExplicitDimension(item, context))
                                finalItems.Add(item);
                        }

                    }
                }
            }
            // Except subtracts every fact recorded as a complement-mode match, whichever
            // comparison added it to finalItems.
            return finalItems.Except(factItems).Distinct().ToList();

        }

        /// <summary>
        /// Returns the arcs of the first network key, in dictionary key order, whose Item2 equals
        /// the linkrole and Item4 equals the arcrole; Item1, Item3 and the member's Axis play no
        /// part, and null means no such network.
        /// </summary>
        private static HashSet<Arc> GetNetworkRelationship(DTS dts, MemberModel memberModel)
        {
            // gets relationsship between concepts based on role, arcrole and axis
            foreach (Tuple<string, string, string, string> networkKeyRelationship in dts.NetworkRelationships.Keys)
            {
                if (networkKeyRelationship.Item2.Equals(memberModel.Linkrole) && networkKeyRelationship.Item4.Equals(memberModel.Arcrole))
                {
                    return dts.NetworkRelationships[networkKeyRelationship];
                }
            }

            return null;
        }

        /// <summary>
        /// True when any explicit member's dimension attribute equals Dimension as a whole string,
        /// or when the DTS gives the fact's concept a non-empty default for it, so a fact whose
        /// context lacks the member can still count.
        /// </summary>
        private bool HasExplicitDimension(FactItem item, Context context)
        {
            foreach (XElement explicitMem in context.ExplicitMembers)
            {
                string itemDimensionValue = (string)explicitMem.Attribute("dimension") ?? string.Empty;
                
                if (itemDimensionValue.Equals(this.Dimension))
                    return true;
            }

            //// this is happening if typed dimenstion has default value at element
            //// when it is not instanced on fact
            if (!string.IsNullOrEmpty(dts.GetDimensionValueDefault(item.Concept, this.Dimension)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the text of the first explicit member whose dimension local name equals that of
        /// the argument, ignoring prefixes; otherwise the DTS default for the fact's concept, and
        /// the variable path skips a bound fact when this is null.
        /// </summary>
        private string GetDimensionValue(FactItem item, string dimension)
        {
            Context context = item.ContextRef;

            foreach (XElement explicitMem in context.ExplicitMembers)
            {
                string itemDimensionValue = (string)explicitMem.Attribute("dimension") ?? string.Empty;

                string itemPrefix = itemDimensionValue.GetPrefix();
                string itemLocalName = itemDimensionValue.GetLocalName();
                XNamespace itemNamespaces = explicitMem.GetNamespaceOfPrefix(itemPrefix);

                if (itemDimensionValue.GetLocalName().Equals(dimension.GetLocalName()))
                {
                    return explicitMem.Value;
                }
            }

            //// this is happening if typed dimenstion has default value at element
            //// when it is not instanced on fact
            return dts.GetDimensionValueDefault(item.Concept, dimension);
        }

        /// <summary>
        /// Returns the first locator whose href points at the concept, whether it is the source or
        /// the target of the arc. A null network has no locator.
        /// </summary>
        public Locator GetLocator(string id, HashSet<Arc> networkRelationship)
        {
            if (networkRelationship == null)
                return null;
            foreach (Arc arc in networkRelationship)
            {
                if (arc.FromLocator.HrefResourceId.Equals(id))
                {
                    return arc.FromLocator;
                }
                else if (arc.ToLocator.HrefResourceId.Equals(id))
                {
                    return arc.ToLocator;
                }
            }
            return null;
        }

        /// <summary>
        /// Identifies the filter by its Id.
        /// </summary>
        public override string ToString()
        {
            return this.Id;
        }
    }
}
