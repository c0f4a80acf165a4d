/*
 * Keeps or drops facts by the member they carry for one explicit dimension. On each EvaluateFilter
 * call, InitMembers rebuilds the set of allowed member QNames. Each member comes from a literal
 * QName or an XPath expression, and CollectMembers can widen it along taxonomy relationships. With
 * no members the filter tests only for the dimension or a default member; otherwise it tests
 * membership, and falls back to the default when the context lacks the dimension. Complement
 * inverts either test.
 */
using System.Collections.Immutable;
using System.Xml;
using XbrlAssertionNet.Exceptions;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Filters;

public class ExplicitDimensionFilter : DimensionFilter
{

    private bool membersInitialized;

    /// <summary>
    /// Filled once in the constructor, and a null member list in the resource leaves it empty,
    /// which later turns the filter into a presence test only.
    /// </summary>
    public readonly List<MemberModel> memberModels = new();

    /// <summary>
    /// Holds the resolved member QNames that InitMembers, CollectMembers and the fact tests share;
    /// it is rebuilt on each evaluation, so members taken from expressions follow the current
    /// variable values.
    /// </summary>
    private readonly HashSet<XmlQualifiedName> membersQname = new();

    public ExplicitDimensionFilter(ITaxonomyXBRL taxonomy, explicitDimension filterResource, XbrlTaxonomyNet.Resource resource, Arc arc, Link link, IParentChild parent)
        : base(taxonomy, filterResource.dimension, resource, arc, link, parent)
    {
        if (filterResource.member != null)
        {
            foreach (membermodel memberModel in filterResource.member)
            {
                memberModels.Add(new MemberModel(memberModel));
            }
        }
    }

    public List<MemberModel> MemberModels => memberModels;

    private void InitMembers(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        VariableSet variableSet)
    {
        membersQname.Clear();
        foreach (var memberModel in memberModels)
        {
            XmlQualifiedName? memberDimensionQname;
            if (memberModel.Qname != null)
            {
                memberDimensionQname = memberModel.Qname;
            }
            else if (!String.IsNullOrEmpty(memberModel.QnameExpression))
            {
                // Only the variables that the expression references are fetched from the variable
                // set; they are then bound for evaluation against the root of the instance
                // document.
                ISet<XmlQualifiedName> requiredVariables =
                    Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager,
                        memberModel.QnameExpression);
                List<IExpressionVariable> expressionVars = variableSet.GetVariableVals4Expression(
                        xpath2ExpressionEvaluator, Taxonomy, xpath2ExpressionEvaluator.InstanceDocument,
                        requiredVariables,
                        new List<IExpressionVariable>(), false);

                memberDimensionQname = xpath2ExpressionEvaluator.EvaluateExpression(memberModel.QnameExpression,
                        expressionVars, xpath2ExpressionEvaluator.InstanceDocument.XdmNode).GetXmlQName();
            }
            else
            {
                // A member with neither a QName nor a non-empty expression cannot be resolved.
                throw new InconsistentFilterDefinition();
            }

            if (memberDimensionQname != null)
            {
                // Walking relationships needs both a link role and an arc role; if either is
                // missing, the member is taken as it is and the axis is ignored.
                if (!String.IsNullOrEmpty(memberModel.Linkrole) && !String.IsNullOrEmpty(memberModel.ArcRole))
                {
                    foreach (Link link in Taxonomy.GetTaxonomyLinkByRole(memberModel.Linkrole))
                    {
                        CollectMembers(link, memberDimensionQname, memberModel);
                    }
                }
                else
                {
                    membersQname.Add(memberDimensionQname);
                }
            }
        }

        // The flag is set here, yet EvaluateFilter calls this on every evaluation; the member set
        // is cleared at the start of each call and rebuilt.
        membersInitialized = true;
    }

    private void CollectMembers(Link link, XmlQualifiedName startConceptQname, MemberModel model)
    {
        CollectMembers(link, startConceptQname, model, 0);
    }

    private void CollectMembers(Link link, XmlQualifiedName startConceptQname, MemberModel model,
        int generations)
    {
        // The start concept itself is added only at the first level and only for the or-self axes.
        // For start A with arcs A to B and B to C: child gives {B}, child-or-self gives {A, B},
        // descendant gives {B, C}, and descendant-or-self gives {A, B, C}.
        if ((model.Axis == MemberModelAxis.childorself ||
             model.Axis == MemberModelAxis.descendantorself) && generations == 0)
        {
            membersQname.Add(startConceptQname);
        }

        IConcept tt = this.Taxonomy.GetConceptByQname(startConceptQname);
        if (tt != null)
            foreach (Locator locator in Taxonomy.GetLocatorByHref(link, tt.href))
            {
                IList<Arc> arcs = Taxonomy.GetArcByStartLabel(link, locator.label);
                if (arcs != null)
                    foreach (Arc arc in arcs.Where(p => p.arcrole.Equals(model.ArcRole)).ToList())
                    {
                        foreach (IElement element in Taxonomy.GetElementByLabel(link,
                                     arc.to))
                        {
                            if (element is Concept concept)
                            {
                                membersQname.Add(concept.Qname);
                                if (model.Axis == MemberModelAxis.descendant ||
                                    model.Axis == MemberModelAxis.descendantorself)
                                {
                                    // For the descendant axes the walk recurses from each child
                                    // with a higher generation count, so deeper concepts are added
                                    // but the self step does not repeat.
                                    CollectMembers(link, concept.Qname, model, generations + 1);
                                }
                            }
                        }
                    }
            }
    }


    private bool IsFactDimensionAndMemberExist(Fact fact)
    {
        if (fact.Context.DimensionExplicitMembers.Any(
                m => Dimension.Equals(m.Dimension) && membersQname.Contains(m.Member)))
        {
            return true;
        }

        // Once IsFactDimensionExist reports the dimension in the context, a member that did not
        // match is final and the default member is not considered.
        if (IsFactDimensionExist(fact))
        {
            return false;
        }

        XmlQualifiedName? defaultMemberQname =
            Taxonomy.Dimensions.DefaultMembers.GetDefaultMember(Dimension);

        // When the dimension is absent, the fact matches only if the taxonomy's default member is
        // in the set and the variable set accepts that default for the dimension.
        if (defaultMemberQname != null && membersQname.Contains(defaultMemberQname) &&
            VariableSet.IsMemberAppliedForDim(Dimension, defaultMemberQname))
        {
            return true;
        }

        return false;
    }

    private bool IsFactExplicitDimensionExist(Fact fact, XmlQualifiedName dimension)
    {
        if (IsFactDimensionExist(fact))
        {
            return true;
        }

        // A fact without the dimension still counts as having it when the taxonomy defines a
        // default member for Dimension.
        return Taxonomy.Dimensions.DefaultMembers.GetDefaultMember(Dimension) != null;
    }


    public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        IList<IFactItem> itemList)
    {
        base.EvaluateFilter(xpath2ExpressionEvaluator, itemList);
        InitMembers(xpath2ExpressionEvaluator, VariableSet);

        // The set can be empty because no members are defined or because none resolved; either way
        // the filter switches to a presence test.
        if (!membersQname.Any())
        {
            if (!IsComplement)
            {
                return itemList.Where(p => p is Fact fact && IsFactExplicitDimensionExist(fact, Dimension))
                    .ToList();
            }
            else
            {
                return itemList.Where(p => p is Fact fact && !IsFactExplicitDimensionExist(fact, Dimension))
                    .ToList();
            }
        }

        // just equals on members. 
        if (!IsComplement)
        {
            // Both branches drop items that are not Fact instances, so even the complement result
            // never holds them.
            return itemList.Where(p => p is Fact fact && IsFactDimensionAndMemberExist(fact)).ToList();
        }

        return itemList.Where(p => p is Fact fact && !IsFactDimensionAndMemberExist(fact)).ToList();
    }
}
