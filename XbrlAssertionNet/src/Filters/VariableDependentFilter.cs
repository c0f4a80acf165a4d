/*
 * Base for filters that compare a candidate fact with the value bound to one other variable.
 * EvaluateFilter passes lists through unchanged, and the comparison happens in
 * CheckMatchFactToModel while combinations are checked. A subclass must call SetVariable before
 * VariableIndex or the dependency sets are used, because they are null until then. The covered
 * aspect is fixed at construction and is reported only when IsCover is true.
 */
using System.Collections.Immutable;
using System.Xml;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Utilities;
using XbrlAssertionNet.Exceptions;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Filters;

public abstract class VariableDependentFilter : Filter, IAspectsCovered {
    #region Constructors
    
    public VariableDependentFilter(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, Link link,
        AspectCoverAspectEnum aspectCovered, IParentChild parent) : base(
        taxonomy, resource, arc, link, parent) {
        this.aspectCovered = ImmutableHashSet.Create(aspectCovered);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns the same list instance unchanged, because matching needs the other variable's value.
    /// </summary>
    public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        IList<IFactItem> itemList) {
        return itemList;
    }

    public XmlQualifiedName Variable => variable;

    /// <summary>
    /// Resolves the prefixed name to a QName with its full namespace. The dependency set then holds
    /// exactly that one name.
    /// </summary>
    protected void SetVariable(string variable, XmlNamespaceManager xmlNamespaceManager) {
        this.variable = Utilities.Utils.GetQNameWithFullNamespaceUri(xmlNamespaceManager, variable);
        dependOnFactVariables = ImmutableHashSet.Create(this.variable);
    }

    /// <summary>
    /// Looked up once in the evaluation order map and cached. It selects this variable's value from
    /// dependentVariableValues.
    /// </summary>
    protected int VariableIndex => variableIndex ??= VariableSet.VariableEvaluationOrderMap[variable];

    /// <summary>
    /// The predicate receives the candidate and the model fact in that order, and complement
    /// inverts its result. A non-Fact candidate gives false, while a non-Fact model value throws
    /// FactVariableValueNotFound.
    /// </summary>
    protected bool CheckMatchFactToModel(IFactItem itemToFilter,
        IList<IFactItem> dependentVariableValues, Func<Fact, Fact, bool> checkFactToModelPredicate) {
        if (itemToFilter is Fact fact)
            if (dependentVariableValues[VariableIndex] is Fact fact1) {
                var res = checkFactToModelPredicate(fact, fact1);
                return !IsComplement ? res : !res;
            } else {
                throw new FactVariableValueNotFound();
            }

        return false;
    }

    #endregion

    #region Fields

    private XmlQualifiedName variable;
    private ISet<XmlQualifiedName> dependOnFactVariables;
    private readonly ISet<AspectCoverAspectEnum> aspectCovered;
    private int? variableIndex;

    #endregion

    #region Properties & Indexers

    public override bool IsDependOnVariables => true;

    public override bool IsDependOnFactVariables => true;

    public override ISet<XmlQualifiedName> DependOnVariables => dependOnFactVariables;

    public override ISet<XmlQualifiedName> DependOnFactVariables => dependOnFactVariables;

    public ISet<AspectCoverAspectEnum> AspectsCovered =>
        IsCover ? aspectCovered : ImmutableHashSet<AspectCoverAspectEnum>.Empty;


    #endregion
}
