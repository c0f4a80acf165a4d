/*
 * Filters facts by a typed dimension in their context and, when a test expression is present,
 * evaluates that XPath test against the typed member's node. The constructor takes the dimension
 * and test from the typedDimension resource, records whether the test refers to variables, and
 * finds the owning FactVariable. EvaluateFilter handles whole candidate lists, CheckMatch handles
 * one fact against a combination of dependent values, and CheckSequence handles variables bound as
 * sequences. All of them route through CheckFactDimensionAndTestInt, and IsComplement inverts each
 * per-fact result.
 */
using System.Xml;
using XbrlTaxonomyNet;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Filters;

public class TypedDimensionFilter : DimensionFilter {
    #region Constructors

    /// <summary>
    /// The base receives the resource's dimension. An empty test means only the presence of the
    /// dimension is checked.
    /// </summary>
    public TypedDimensionFilter(ITaxonomyXBRL taxonomy,
        typedDimension filterResource, Resource resource, Arc arc, Link link, IParentChild parent
    ) : base(taxonomy, filterResource.dimension, resource, arc, link, parent) {
        test = filterResource.test;

        // True only when a test exists and GetVaribles finds at least one variable reference in
        // it.
        testContainsVars = !string.IsNullOrEmpty(Test) && Utils.GetVaribles(Taxonomy.NamespaceManager,
            Test).Any();

        // Uses the parent if it is a FactVariable, and otherwise the nearest ancestor of that
        // type. If none is found this stays null and the sequence branch below is never taken.
        if (parent is FactVariable factVariable)
            this.factVariable = factVariable;
        else
            this.factVariable = parent.GetParentOfType<FactVariable>();
    }

    #endregion

    #region Fields

    private readonly string test;
    private ISet<XmlQualifiedName> dependOnVariable;
    /// <summary>
    /// Filled lazily on the first check, using the evaluator's namespace manager, and reused for
    /// later checks.
    /// </summary>
    private ISet<XmlQualifiedName> variableQnames;
    private readonly bool testContainsVars;
    private FactVariable factVariable;

    #endregion

    #region Properties & Indexers

    public string Test => test;

    /// <summary>
    /// On first access, adds the test's variable references to the base dependency set and then
    /// caches that set. Later calls return the cached set without parsing the test again.
    /// </summary>
    public override ISet<XmlQualifiedName> DependOnVariables {
        get {
            if (dependOnVariable == null) {
                if (!string.IsNullOrEmpty(Test))
                    AddDependOnVariables(Utils.GetVaribles(Taxonomy.NamespaceManager, Test));

                dependOnVariable = base.DependOnVariables;
            }

            return dependOnVariable;
        }
    }

    #endregion

    #region Methods

    private bool CheckFactDimensionAndTest(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, Fact fact,
        XmlQualifiedName dimension, IList<IExpressionVariable> variables) {
        return CheckFactDimensionAndTestInt(xpath2ExpressionEvaluator, fact, dimension, variables, false);
    }

    private bool CheckFactDimensionAndTestInSequence(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        Fact fact,
        XmlQualifiedName dimension, IList<IExpressionVariable> variables) {
        return CheckFactDimensionAndTestInt(xpath2ExpressionEvaluator, fact, dimension, variables, true);
    }

    /// <summary>
    /// Resolves the values of the test's variables into exprVars before checking the timeout. In
    /// the sequence case it checks every fact in the bound sequence, not only the given one. A fact
    /// whose context has no typed member for the dimension yields false, whatever the test.
    /// </summary>
    private bool CheckFactDimensionAndTestInt(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        Fact fact,
        XmlQualifiedName dimension, IList<IExpressionVariable> variables, bool checkSequence) {
        if (variableQnames == null) variableQnames = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager, Test);

        var exprVars = VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator, Taxonomy,
            xpath2ExpressionEvaluator.InstanceDocument,
            variableQnames, variables, false);
        VariableSet.CheckTimeout();
        // Taken only for a non-sequence check on a fact-variable-dependent filter whose owning
        // variable is bound as a sequence. It picks the first sequence whose first item has an XDM
        // value equal to the given fact's; if none matches, an empty list is used and the result
        // is false.
        if (!checkSequence && IsDependOnFactVariables && factVariable != null && factVariable.IsBindAsSequence) {
            var firstFactFromSeqFinal = fact;
            // check all items of sequence
            foreach (var item in VariableSet.VariableSequences[factVariable.Name]
                .Where(seq => seq.Any() && firstFactFromSeqFinal != null &&
                              firstFactFromSeqFinal.GetXdmValue.Equals(seq[0].GetXdmValue())
                     ).FirstOrDefault() ?? new List<IFactItem>()) {
                VariableSet.CheckTimeout();
                // Items that are not Facts and facts without the dimension are skipped. The first
                // fact whose typed member passes the test returns true.
                if (item is not Fact fact1) continue;
                var dimensionTypedMember = fact1.Context.DimensionTypedMembers
                    .Where(m => dimension.Equals(m.Dimension)).FirstOrDefault();
                if (dimensionTypedMember is null) continue;
                if (!xpath2ExpressionEvaluator.EvaluateBooleanExpression(Test, exprVars,
                        dimensionTypedMember.XdmNode)) continue;
                return true;
            }

            // we found nothing
            return false;
        }

        // Only the first typed member for this dimension is tested.
        var typedDimensionMember = fact.Context.DimensionTypedMembers
            .Where(m => dimension.Equals(m.Dimension))
            .FirstOrDefault();
        if (typedDimensionMember is not null)
            return xpath2ExpressionEvaluator.EvaluateBooleanExpression(Test, exprVars,
                typedDimensionMember.XdmNode);
        return false;
    }

    /// <summary>
    /// Returns only Fact items in every branch. If the filter depends on fact variables, a test
    /// without variables is applied here with an empty variable list; otherwise only the
    /// dimension's presence is checked, leaving variable-dependent tests to CheckMatch or
    /// CheckSequence. For example, if fact A carries the dimension with a member that passes the
    /// test and fact B lacks the dimension, a normal filter keeps A and a complement filter keeps
    /// B.
    /// </summary>
    public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        IList<IFactItem> itemList) {
        base.EvaluateFilter(xpath2ExpressionEvaluator, itemList);
        if (IsDependOnFactVariables) {
            var factList = new List<IFactItem>();
            foreach (var item in itemList)
                if (!testContainsVars && !string.IsNullOrEmpty(Test)) {
                    if (IsComplement) {
                        if (item is Fact fact && !CheckFactDimensionAndTest(xpath2ExpressionEvaluator, fact,
                                Dimension, new List<IExpressionVariable>())) factList.Add(item);
                    } else {
                        if (item is Fact fact && CheckFactDimensionAndTest(xpath2ExpressionEvaluator, fact,
                                Dimension, new List<IExpressionVariable>())) factList.Add(item);
                    }
                } else {
                    if (IsComplement) {
                        if (item is Fact fact && !IsFactDimensionExist(fact)) factList.Add(item);
                    } else {
                        if (item is Fact fact && IsFactDimensionExist(fact)) factList.Add(item);
                    }
                }

            return factList;
        }

        // Without a test, the result depends only on whether the fact's context has the dimension.
        if (string.IsNullOrEmpty(Test)) {
            if (!IsComplement)
                return itemList.Where(p => p is Fact fact && IsFactDimensionExist(fact)).ToList();

            return itemList.Where(p => p is Fact fact && !IsFactDimensionExist(fact)).ToList();
        }

        if (!IsComplement)
            return itemList.Where(p => p is Fact fact &&
                                       CheckFactDimensionAndTest(xpath2ExpressionEvaluator, fact,
                                           Dimension, new List<IExpressionVariable>())).ToList();

        return itemList.Where(p => p is Fact fact &&
                                   !CheckFactDimensionAndTest(xpath2ExpressionEvaluator, fact, Dimension,
                                       new List<IExpressionVariable>())).ToList();
    }

    /// <summary>
    /// Returns true at once when there are no fact-variable dependencies, because EvaluateFilter
    /// has already applied the whole filter. Otherwise the dimension is resolved against the
    /// current variable combination, so it can vary from one combination to the next. A non-Fact
    /// item returns false even in complement mode.
    /// </summary>
    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        IFactItem itemToFilter,
        IList<IFactItem> dependentVariableValues) {
        if (!IsDependOnFactVariables)
            return true;

        var expressionVariables = GetExpressionVarsFromCombination(dependentVariableValues);
        var dimension = GetDimension(xpath2ExpressionEvaluator, expressionVariables);
        if (itemToFilter is Fact fact)
            if (string.IsNullOrEmpty(Test)) {
                var isExist = IsFactDimensionExist(fact, dimension);
                return !IsComplement ? isExist : !isExist;
            } else {
                var res = CheckFactDimensionAndTest(xpath2ExpressionEvaluator, fact, dimension,
                    expressionVariables);

                return !IsComplement ? res : !res;
            }

        return false;
    }

    /// <summary>
    ///     Checks sequence
    /// </summary>
    /// <param name="xpath2ExpressionEvaluator"></param>
    /// <param name="itemsToFilter"></param>
    /// <param name="dependentVariableValues"></param>
    /// <returns></returns>
    public override IList<IFactItem> CheckSequence(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        IList<IFactItem> itemsToFilter,
        IList<IExpressionVariable> dependentVariableValues) {
        if (!IsDependOnFactVariables)
            return itemsToFilter;

        var dimension = GetDimension(xpath2ExpressionEvaluator, dependentVariableValues);
        return itemsToFilter.Where(p => p is Fact fact && (!IsComplement
            ? CheckFactDimensionAndTestInSequence(xpath2ExpressionEvaluator, fact,
                dimension, dependentVariableValues)
            : !CheckFactDimensionAndTestInSequence(xpath2ExpressionEvaluator, fact,
                dimension, dependentVariableValues))).ToList();
    }

    #endregion Methods
}
