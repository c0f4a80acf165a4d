/*
 * Builds and runs an XBRL formula variable set. The constructor walks the resource's arcs to
 * collect preconditions, variables and set-level filters. EvaluateFactVariables must run first: it
 * filters the instance facts, orders the variables by dependency and stores each fact variable's
 * items or grouped sequences. GetCombinationsInt0, GetCombinationsInt1 and
 * CheckCombinationsReestrInt then join those items variable by variable into fact combinations,
 * using fallback values for gaps. With implicit filtering, the join only pairs facts whose
 * uncovered aspects agree, which is tested by cached FactAspectsChecker objects.
 * GetVariableVals4Expression turns one combination plus parameters and general variables into
 * expression bindings.
 */
using System.Collections.Immutable;
using System.Xml;

using log4net;
using Saxon.Api;

using XbrlAssertionNet.Exceptions;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Filters;
using XbrlAssertionNet.ImplicitFilter;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

using XPath2ExpressionNet;

using Arc = XbrlTaxonomyNet.Arc;
using Fact = XbrlAssertionNet.Instance.Fact;
using Filter = XbrlAssertionNet.Filters.Filter;
using Link = XbrlTaxonomyNet.Link;
using Resource = XbrlTaxonomyNet.Resource;
using XdmItem = Saxon.Api.XdmItem;
using XdmValue = Saxon.Api.XdmValue;

namespace XbrlAssertionNet {
	/// <summary>
	/// Holds per-evaluation state in mutable fields, so one instance should not be evaluated
	/// concurrently.
	/// </summary>
	public class VariableSet : FormulaResource {
		public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly Link link;
		private readonly string aspectModel;
		private readonly bool implicitFiltering;
		private readonly FormulaProcessor formulaProcessor;
		private readonly List<Precondition> preconditions = new List<Precondition>();
		private readonly List<Variable> variables = new List<Variable>();
		private readonly List<Filter> filters = new List<Filter>();
		private readonly List<FactVariable> factVariables = new List<FactVariable>();
		private readonly List<GeneralVariable> generalVariables = new List<GeneralVariable>();
		/// <summary>
		/// The first variable read under a name wins; later ones with the same name are dropped by
		/// CreateVariable.
		/// </summary>
		private readonly Dictionary<XmlQualifiedName, Variable> variableByNameMap = new Dictionary<XmlQualifiedName, Variable>();
		/// <summary>
		/// This field and the next three are replaced with new instances at the start of each
		/// EvaluateFactVariables call, so earlier snapshots keep the old data.
		/// </summary>
		private Dictionary<XmlQualifiedName, int> variableEvaluationOrderMap = new Dictionary<XmlQualifiedName, int>();
		private List<XmlQualifiedName> variableEvaluationOrder = new List<XmlQualifiedName>();
		private Dictionary<XmlQualifiedName, IList<IFactItem>> variableItems = new Dictionary<XmlQualifiedName, IList<IFactItem>>();
		private Dictionary<XmlQualifiedName, IList<IList<IFactItem>>> variableSequences = new Dictionary<XmlQualifiedName, IList<IList<IFactItem>>>();
		private Graph dependencyGraph = new Graph();
		/// <summary>
		/// Cache of checkers keyed by the variable pair in the order first requested;
		/// GetFactAspectsChecker also looks up the reverse order, and GetCombinationsInt1 clears it
		/// after each variable step.
		/// </summary>
		private Dictionary<Variable, Dictionary<Variable, FactAspectsChecker>> variableFactsCheckers = new();
		/// <summary>
		/// Maps each sequence value built in GetVariableVals4Expression back to the facts it was
		/// made from; entries accumulate across calls.
		/// </summary>
		private Dictionary<IGetXdmValue, IList<IFactItem>> factXdmArrayToOriginalSequenceFacts = new Dictionary<IGetXdmValue, IList<IFactItem>>();

		/// <summary>
		/// Requires the resource's element to be a variableSettype, otherwise ArgumentException.
		/// Preconditions, variables and filters are then read in that order, each by following arcs
		/// of its own arcrole from this resource.
		/// </summary>
		public VariableSet(ITaxonomyXBRL taxonomy, Resource resource, Link link, FormulaProcessor formulaProcessor, IParentChild parent) : base(taxonomy, resource, parent) {
			this.link = link;
			this.formulaProcessor = formulaProcessor;
			variableSettype? variableSettype = resource.ElementObject as variableSettype;
			if (variableSettype != null) {
				aspectModel = variableSettype.aspectModel;
				implicitFiltering = variableSettype.implicitFiltering;
			} else {
				throw new ArgumentException();
			}

			ReadPreconditions();
			ReadVariables();
			ReadFilters();
		}

		private void ReadPreconditions() {
			// Each resource reached through a precondition arc becomes a Precondition whose parent
			// is this set.
			XbrlAssertionNet.Utilities.Utils.TraverseArcs(Taxonomy, Resource, "http://xbrl.org/arcrole/2008/variable-set-precondition",
			(taxonomyXBRL, resource, arc, link, parentChild) => {
				Precondition precondition = new Precondition(Taxonomy, resource, arc, this);
				preconditions.Add(precondition);
			}, this);
		}

		/// <summary>
		/// Builds the variable and registers it only if its name is new. Fact and general variables
		/// also go into their typed lists; any other Variable subtype is kept only in variables and
		/// the name map.
		/// </summary>
		private void CreateVariable(Resource variableRsrc, Arc arc, Link link, IParentChild parent) {
			Variable var = Variable.CreateVariable(Taxonomy, variableRsrc, arc, link, this);
			if (!variableByNameMap.Keys.Contains(var.Name)) {
				variables.Add(var);
				variableByNameMap.Add(var.Name, var);
				if (var is FactVariable factVariable) {
					factVariables.Add(factVariable);
				} else if (var is GeneralVariable generalVariable) {
					generalVariables.Add(generalVariable);
				}
			}
		}

		private void ReadVariables() {
			XbrlAssertionNet.Utilities.Utils.TraverseArcs(Taxonomy, Resource, "http://xbrl.org/arcrole/2008/variable-set",
				(taxonomyXBRL, resource, arc, link, parentChild) => {
					CreateVariable(resource, arc, link, this);
				}, this);
		}

		private void ReadFilters() {
			XbrlAssertionNet.Utilities.Utils.TraverseArcs(Taxonomy, Resource, "http://xbrl.org/arcrole/2008/variable-set-filter",
				(taxonomyXBRL, resource, arc, link, parentChild) => {
					// The filter is created with the parent supplied by the traversal, not with
					// this set directly.
					Filter filter = Filter.CreateFilter(taxonomyXBRL, resource, arc, link, parentChild);
					filters.Add(filter);
				}, this);
		}

		/// <summary>
		/// The result depends only on whether the member is in the processor's UsedMembersSet. The
		/// dimension argument is not consulted.
		/// </summary>
		public bool IsMemberAppliedForDim(XmlQualifiedName dimension, XmlQualifiedName member) {
			return formulaProcessor.UsedMembersSet.Contains(member);
		}

		public string getAspectModel() {
			return this.aspectModel;
		}


		public bool ImplicitFiltering {
			get { return this.implicitFiltering; }
		}

		public List<Precondition> Preconditions {
			get { return this.preconditions; }
		}

		public List<Variable> Variables {
			get { return this.variables; }
		}

		public List<Filter> Filters {
			get { return this.filters; }
		}

		public Link Link {
			get { return this.link; }
		}

		public FormulaProcessor FormulaProcessor {
			get { return this.formulaProcessor; }
		}

		/// <summary>
		/// Returns null for an unknown name instead of throwing.
		/// </summary>
		public Variable? GetVariable(XmlQualifiedName variableName) {
			return variableByNameMap.GetValueOrDefault(variableName);
		}

		/// <summary>
		/// This getter and the ones below build a new immutable copy on every read. Callers cannot
		/// change the set's state, and a copy does not follow later updates.
		/// </summary>
		public IList<FactVariable> FactVariables {
			get {
				return factVariables.ToImmutableList();
			}
		}

		public IList<GeneralVariable> GeneralVariables {
			get {
				return generalVariables.ToImmutableList();
			}
		}

		public IDictionary<XmlQualifiedName, Variable> VariableByNameMap {
			get {
				return variableByNameMap.ToImmutableDictionary();
			}
		}

		public IDictionary<XmlQualifiedName, IList<IFactItem>> VariableItems {
			get {
				return variableItems.ToImmutableDictionary();
			}
		}

		public IDictionary<XmlQualifiedName, IList<IList<IFactItem>>> VariableSequences {
			get {
				return variableSequences.ToImmutableDictionary();
			}
		}

		public IDictionary<XmlQualifiedName, int> VariableEvaluationOrderMap {
			get {
				return variableEvaluationOrderMap.ToImmutableDictionary();
			}
		}

		public IList<XmlQualifiedName> VariableEvaluationOrder {
			get {
				return variableEvaluationOrder.ToImmutableList();
			}
		}

		/// <summary>
		/// Returns a cached checker for the pair in either order before creating one. Example: if
		/// (b, a) was created earlier, a request for (a, b) returns that same object. A new checker
		/// is stored under var1, then var2.
		/// </summary>
		private FactAspectsChecker GetFactAspectsChecker(Variable var1, Variable var2) {
			Dictionary<Variable, FactAspectsChecker>? factAspectsCheckers;

			factAspectsCheckers = variableFactsCheckers.GetValueOrDefault(var1);
			if (factAspectsCheckers != null) {
				FactAspectsChecker? factAspectsChecker = factAspectsCheckers.GetValueOrDefault(var2);
				if (factAspectsChecker != null) {
					return factAspectsChecker;
				}
			}
			Dictionary<Variable, FactAspectsChecker>? reverseFactAspectsCheckers = variableFactsCheckers.GetValueOrDefault(var2);
			if (reverseFactAspectsCheckers != null) {
				FactAspectsChecker? factAspectsChecker = reverseFactAspectsCheckers.GetValueOrDefault(var1);
				if (factAspectsChecker != null) {
					return factAspectsChecker;
				}
			}

			FactAspectsChecker factAspectsCheckerNew = new FactAspectsChecker(var1, var2, this);
			if (factAspectsCheckers == null) {
				factAspectsCheckers = new Dictionary<Variable, FactAspectsChecker>();
				variableFactsCheckers.Add(var1, factAspectsCheckers);
			}
			factAspectsCheckers.Add(var2, factAspectsCheckerNew);

			return factAspectsCheckerNew;
		}

		private void ClearVariableFactsCheckers() {
			variableFactsCheckers.Clear();
		}

		/// <summary>
		/// Used by GetCombinationsInt0 to test appending fact for variable to currentCombination.
		/// The currentCombination must be positionally aligned with variableEvaluationOrder. First,
		/// filters that depend on other fact variables run. A missing referenced value sets
		/// rejectWholeCombination. Then, with implicit filtering, each earlier item is compared on
		/// uncovered aspects. The fact itself is never added to newCombination.
		/// </summary>
		public bool CheckFact(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, InstanceDocument instanceDocument,
				List<IFactItem> currentCombination, IFactItem fact, Variable variable,
				List<IFactItem> newCombination, out bool foundNewCombination, out bool rejectWholeCombination) {

			foundNewCombination = false;
			rejectWholeCombination = false;

			if (variable is FactVariable factVariable) {
				foreach (Filter filter in factVariable.Filters.Where(p => p.IsDependOnFactVariables).ToList()) {
					try {
						if (!filter.CheckMatch(xpath2ExpressionEvaluator, fact, currentCombination)) {
							return false;
						}
					} catch (FactVariableValueNotFound) {
						rejectWholeCombination = true;
						return false;
					}

				}
			}

			if (implicitFiltering) {
				bool processComplementForAllAspects = true;
				// The earlier variable at position i is taken from variableEvaluationOrder[i]. A
				// shorter or misordered combination pairs facts with the wrong variables.
				for (int i = 0; i < currentCombination.Count; i++) {

					IFactItem fact1 = currentCombination[i];

					XmlQualifiedName varQName = variableEvaluationOrder[i];
					Variable var = GetVariable(varQName);

					FactAspectsChecker factAspectsChecker = GetFactAspectsChecker(variable, var);
					bool matchUncoveredAspects = factAspectsChecker.MatchUncoveredAspects(fact, fact1);
					// On a mismatch, the earlier position is replaced by that variable's fallback
					// value, or the test fails if it has none. Example: combination [f1, f2] where
					// the fact disagrees with f2 and variable 2 has a fallback gives
					// newCombination [f1, fallback].
					if (!matchUncoveredAspects) {
						XmlQualifiedName fromVarName = variableEvaluationOrder[i];
						if (GetVariable(fromVarName) is FactVariable fromVariable) {
							if (string.IsNullOrEmpty(fromVariable.FallbackValue)) {
								return false;
							}
							newCombination.Add(new FallbackValue(xpath2ExpressionEvaluator.ExpressionFactory,
																 xpath2ExpressionEvaluator.ExpressionContextFactory,
																 instanceDocument.XdmNode,
																 fromVariable.FallbackValue));
							processComplementForAllAspects = false;
						} else {
							return false;
						}

					} else {
						newCombination.Add(fact1);
					}
				}

				// After a substitution, success needs at least one real fact left.
				// foundNewCombination tells the caller that newCombination, not
				// currentCombination, is the prefix to use.
				if (!processComplementForAllAspects) {
					if (newCombination.Any(p => p is not FallbackValue)) {
						foundNewCombination = true;
						return true;
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Combination builders use this check without implicit filtering. A FallbackValue
		/// candidate is always rejected. A missing referenced variable value counts as a non-match
		/// instead of aborting the combination.
		/// </summary>
		public bool CheckVariableDependentFilters(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, List<IFactItem> currentCombination,
				IFactItem fact, Variable variable) {

			if (fact is FallbackValue) {
				return false;
			}

			if (variable is FactVariable factVariable) {
				foreach (Filter filter in factVariable.Filters.Where(p => p.IsDependOnFactVariables).ToList()) {
					try {
						if (!filter.CheckMatch(xpath2ExpressionEvaluator, fact, currentCombination)) {
							return false;
						}
					} catch (FactVariableValueNotFound) {
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// True when every fact variable has at least one ConceptNameFilter and all of its filters
		/// are covering, non-complemented concept name filters with no variable dependencies.
		/// General variables do not affect the result, and an empty variable list gives true.
		/// </summary>
		protected bool CheckIfAllVarsHaveContextNameFiltersOnly() {
			return Variables.All(v => {
				if (v is FactVariable) {
					if ((v as FactVariable) is FactVariable variable) {
						if (variable.Filters.Any(p => p is ConceptNameFilter)) {
							return !variable.Filters.Any(p => !(p is ConceptNameFilter) || !p.IsCover || p.IsComplement || p.IsDependOnVariables);
						}
					}
					return false;
				} else {
					return true;
				}
			});
		}

		/// <summary>
		/// Joins variables on an exact key instead of by aspect comparison. The key is the context
		/// id, or "contextId#unitId" when the fact has a unit. Each key seen for any variable
		/// yields one candidate combination. The callback gets it only if every variable has a fact
		/// with that key or a fallback value.
		/// </summary>
		protected void CheckCombinationsReestrInt(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, InstanceDocument instanceDocument,
				IList<XmlQualifiedName> variableEvaluationOrder,
				IDictionary<XmlQualifiedName, IList<IFactItem>> variableNameToFactItemsMap,
				Action<IDictionary<XmlQualifiedName, IFactItem>> handleNewCombinationExpression) {

			int numOfVariables = variableEvaluationOrder.Count;

			// The capacity is only a size hint taken from the longest fact list.
			HashSet<string> contextIds = new(variableNameToFactItemsMap.Count == 0 ? 0 : variableNameToFactItemsMap.Select(p => p.Value.Count).Max());
			Dictionary<XmlQualifiedName, Dictionary<string, Fact>> varSortedFactList = new(numOfVariables);			
			// One entry per position in variableEvaluationOrder, null where the variable has no
			// fallback, so it can be indexed by i below.
			List<FallbackValue> variableFallbackValues = variableEvaluationOrder.ToList()
				.Select(p => GetVariable(p)).ToList()
				.Select(p => {
					if (p is FactVariable fv && !string.IsNullOrEmpty(fv.FallbackValue)) {
						return new FallbackValue(xpath2ExpressionEvaluator.ExpressionFactory,
												 xpath2ExpressionEvaluator.ExpressionContextFactory,
												 instanceDocument.XdmNode,
												 fv.FallbackValue);
					}
					return null;
				}).ToList();

			for (int i = 0; i < numOfVariables; i++) {
				XmlQualifiedName varQName = variableEvaluationOrder[i];
				// Throws KeyNotFoundException if a name in the order has no entry in the map.
				IList<IFactItem> factItems = variableNameToFactItemsMap[varQName];

				Dictionary<string, Fact> idToFact = new(factItems.Count);
				foreach (IFactItem factItem in factItems) {
					// Only Fact items take part; other IFactItem kinds are skipped. Dictionary.Add
					// throws if two facts of one variable share the same key.
					if (factItem is Fact fact) {
						if (fact.UnitId == null) {
							contextIds.Add(fact.ContextId);
							idToFact.Add(fact.ContextId, fact);
						} else {
							string facktId = fact.ContextId + "#" + fact.UnitId;
							contextIds.Add(facktId);
							idToFact.Add(facktId, fact);
						}
					}
				}
				varSortedFactList.Add(varQName, idToFact);
			}

			// Example: A has facts keyed c1 and c2#u1, and B has c1. Key c1 yields {A, B}. Key
			// c2#u1 yields {A, B's fallback} if B has one, otherwise nothing. HashSet order is
			// unspecified, so callback order is too.
			foreach (string? contextId in contextIds) {
				Dictionary<XmlQualifiedName, IFactItem> variableToFact = new(numOfVariables);
				bool hasNullFact = false;
				for (int i = 0; i < numOfVariables; i++) {
					XmlQualifiedName varQName = variableEvaluationOrder[i];
					Fact? fact = varSortedFactList[varQName].GetValueOrDefault(contextId);
					if (fact != null) {
						variableToFact.Add(varQName, fact);
					} else {
						FallbackValue? fallbackValue = variableFallbackValues[i];
						if (fallbackValue != null) {
							variableToFact.Add(varQName, fallbackValue);
						} else {
							hasNullFact = true;
							break;
						}
					}
				}
				if (!hasNullFact) {
					handleNewCombinationExpression(variableToFact);
				}
			}
		}

		/// <summary>
		/// Builds combinations one variable at a time in layers. Layer i holds combinations over
		/// the first i+1 variables of the order. Without implicit filtering, each layer is the
		/// filtered cross product of the previous layer and the current variable's facts. With it,
		/// candidates are found through aspect indexes and gaps are filled with fallback values.
		/// Only the last layer survives, converted to FactsCombination objects.
		/// </summary>
		public List<FactsCombination> GetCombinationsInt1(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
				InstanceDocument instanceDocument,
				IList<XmlQualifiedName> variableEvaluationOrder,
				IDictionary<XmlQualifiedName, IList<IFactItem>> variableNameToFactItemsMap) {

			int numOfVariables = variableEvaluationOrder.Count;

			// An empty order yields no combinations. Otherwise factVarsQNames[0] must exist, so at
			// least one fact variable is needed.
			if (numOfVariables == 0) {
				return new List<FactsCombination>();
			}
			int factMapMaxSize = variableNameToFactItemsMap.Count == 0 ? 0 : variableNameToFactItemsMap.Select(p => p.Value.Count).Max();

			// The variables list follows variableEvaluationOrder, while factVarsQNames keeps only
			// fact variables. The order built by EvaluateFactVariables contains only fact
			// variables, so for that input both lists line up by index.
			List<Variable> variables = variableEvaluationOrder.Select(p => GetVariable(p)).ToList();
			List<XmlQualifiedName> factVarsQNames = variableEvaluationOrder.Where(p => GetVariable(p) is FactVariable).ToList();
			List<FallbackValue> variableFallbackValues = variables.Select(p => {
				if (p is FactVariable fv && !string.IsNullOrEmpty(fv.FallbackValue)) {
					return new FallbackValue(xpath2ExpressionEvaluator.ExpressionFactory,
											 xpath2ExpressionEvaluator.ExpressionContextFactory,
											 instanceDocument.XdmNode,
											 fv.FallbackValue);
				}
				return null;
			}).ToList();

			List<List<List<IFactItem>>> tmpCombinationsBtVarEvalOrder = new List<List<List<IFactItem>>>(numOfVariables);

			for (int i = 0; i < numOfVariables; i++) {
				tmpCombinationsBtVarEvalOrder.Add(new List<List<IFactItem>>(factMapMaxSize));
			}

			// Layer 0 holds one single-item combination per fact of the first variable. No
			// fallback-only seed is added here.
			IList<IFactItem> factItems0 = variableNameToFactItemsMap[factVarsQNames[0]];
			List<List<IFactItem>> combinations0 = tmpCombinationsBtVarEvalOrder[0];
			for (int j = 0; j < factItems0.Count; j++) {
				List<IFactItem> combinationItem = new(1) { factItems0[j] };
				combinations0.Add(combinationItem);
			}
			log.Debug($"Найдены {tmpCombinationsBtVarEvalOrder[0].Count} комбинаций после обработки переменной {factVarsQNames[0]} (1 из {numOfVariables})");
			// Overridable hook; it does nothing in this class.
			CheckTimeout();

			for (int i = 1; i < numOfVariables; i++) {

				log.Debug($"Поиск комбинаций для значений переменной {numOfVariables}:");

				IList<IFactItem> factItemsForVar = variableNameToFactItemsMap[factVarsQNames[i]];
				List<List<IFactItem>> combinationsWhithVarsBeforeIndex = tmpCombinationsBtVarEvalOrder[i - 1];
				if (combinationsWhithVarsBeforeIndex == null) {
					break;
				}
				List<List<IFactItem>> combinationsWhithVars = tmpCombinationsBtVarEvalOrder[i];
				Variable curVar = variables[i];

				if (implicitFiltering) {
					List<Dictionary<FactAspects, HashSet<int>>> aspectsToIndexes = new(); //по этмить индексам можно найти уже обработанную комбинацию
					for (int indx = 0; indx < i; indx++) {
						aspectsToIndexes.Add(new());
					}

					// For each earlier position, indexes the previous combinations by the aspects
					// that the checker for (current, earlier) variable extracts from the item at
					// that position. Matching a candidate is then a dictionary lookup instead of a
					// scan.
					for (int indx = 0; indx < i; indx++) {
						XmlQualifiedName varIndxQName = variableEvaluationOrder[indx];
						Variable varIndx = GetVariable(varIndxQName);
						Dictionary<FactAspects, HashSet<int>> aspectsToIndex = aspectsToIndexes[indx];

						FactAspectsChecker factAspectsChecker = GetFactAspectsChecker(curVar, varIndx);

						for (int j = 0; j < combinationsWhithVarsBeforeIndex.Count; j++) {

							FactAspects fa = factAspectsChecker.GetFactAspects(combinationsWhithVarsBeforeIndex[j][indx]);
							HashSet<int>? indexesSet = aspectsToIndex.GetValueOrDefault(fa);
							if (indexesSet == null) {
								indexesSet = new();
								aspectsToIndex.Add(fa, indexesSet);
							}
							indexesSet.Add(j);
						}
					}

					HashSet<int> wholeIndxesSet = new();

					// For each candidate fact, allIndx[p] holds the indexes of previous
					// combinations whose item at position p agrees with it on the relevant
					// aspects. An empty set means none agree.
					foreach (IFactItem fact_i in factItemsForVar) {
						List<HashSet<int>> allIndx = new();
						HashSet<int> intersectingIndx = new();
						for (int varIndex = 0; varIndex < i; varIndex++) {
							XmlQualifiedName varIndxQName = variableEvaluationOrder[varIndex];
							Variable varIndx = GetVariable(varIndxQName);
							FactAspects fa = GetFactAspectsChecker(curVar, varIndx).GetFactAspects(fact_i);
							allIndx.Add(aspectsToIndexes[varIndex].GetValueOrDefault(fa) ?? new HashSet<int>());
						}

						List<List<IFactItem>> toAdd = new();
						bool newCombinationHasBeenFound = false;

						// Each previous combination matched at some position is rebuilt. Matched
						// positions keep their item, and unmatched fact-variable positions take
						// that variable's fallback. The rebuild is dropped if any such position
						// lacks a fallback or no real item was kept. Example: prev [a1, b1],
						// candidate c agrees with a1 only, and B has a fallback, which gives [a1,
						// fbB, c].
						for (int curIdx = 0; curIdx < i; curIdx++) {
							foreach (int comb in allIndx[curIdx]) {
								if (!intersectingIndx.Contains(comb)) {

									List<IFactItem> fo = new List<IFactItem>();
									bool isNotIntersections = true;
									bool hasNotFallbackValue = false;
									bool hasFallbackValue = false;
									for (int varIndex = 0; varIndex < i; varIndex++) {
										if (allIndx[varIndex].Contains(comb)) {
											IFactItem ii = combinationsWhithVarsBeforeIndex[comb][varIndex];
											hasNotFallbackValue = hasNotFallbackValue || (ii is not FallbackValue);
											fo.Add(ii);
										} else if (variables[varIndex] is FactVariable) {
											FallbackValue? fallbackValue = variableFallbackValues[varIndex];
											if (fallbackValue != null) {
												fo.Add(fallbackValue);
												// Marks that a real item in the earlier combination
												// was replaced by a fallback. Such rebuilds are
												// deferred to toAdd instead of being accepted
												// directly.
												hasFallbackValue = hasFallbackValue || (combinationsWhithVarsBeforeIndex[comb][varIndex] is FallbackValue == false);
											} else {
												isNotIntersections = false;
												break;
											}
										}
									}
									if (hasNotFallbackValue && isNotIntersections) {
										if (CheckVariableDependentFilters(xpath2ExpressionEvaluator, fo, fact_i, curVar)) {
											fo.Add(fact_i);
											List<IFactItem> extendedCombination = new List<IFactItem>(fo);

											if (!hasFallbackValue) {
												combinationsWhithVars.Add(extendedCombination);
												newCombinationHasBeenFound = true;
											} else {
												toAdd.Add(extendedCombination);
											}
											// Recording the index stops the same previous
											// combination from being rebuilt again when it is
											// found through another position.
											intersectingIndx.Add(comb);
										} 
									}
								}

							}
						}

						wholeIndxesSet.UnionWith(intersectingIndx);
						// Fallback-substituted rebuilds are used only when this fact produced no
						// direct extension. Each is skipped if a similar combination already
						// exists.
						if (!newCombinationHasBeenFound && toAdd.Any()) {
							foreach (List<IFactItem> items in toAdd) {
								if (!CheckIfSimilarCombinationExisis(i, items, combinationsWhithVars)) {
									combinationsWhithVars.Add(items);
								}
							}
						}
						// A fact matching no previous combination is paired with an all-fallback
						// prefix, but only if every earlier fact variable has a fallback.
						if (!intersectingIndx.Any()) {
							bool containsFallbackValue = true;
							List<IFactItem> fo = new List<IFactItem>();
							for (int varIndex = 0; varIndex < i; varIndex++) {
								if (variables[varIndex] is FactVariable) {
									FallbackValue? fallbackValue = variableFallbackValues[varIndex];
									if (fallbackValue != null) {
										fo.Add(fallbackValue);
									} else {
										containsFallbackValue = false;
										break;
									}
								}
							}
							if (containsFallbackValue) {
								if (CheckVariableDependentFilters(xpath2ExpressionEvaluator, fo, fact_i, curVar)) {
									fo.Add(fact_i);
									combinationsWhithVars.Add(fo);
								}
							}
						}

					}


					// Previous combinations that no candidate fact extended are carried forward
					// with the current variable's fallback appended, if it has one.
					FallbackValue? fallbackValueThis = variableFallbackValues[i];
					if (fallbackValueThis != null) {
						for (int j = 0; j < combinationsWhithVarsBeforeIndex.Count; j++) {
							if (!wholeIndxesSet.Contains(j)) {
								List<IFactItem> combinationWithFallback = new List<IFactItem>(combinationsWhithVarsBeforeIndex[j]);
								combinationWithFallback.Add(fallbackValueThis);
								combinationsWhithVars.Add(combinationWithFallback);
							}
						}
					}
					aspectsToIndexes.ForEach(p => {
						p.Clear();
					});
					aspectsToIndexes.Clear();

				} else {
					foreach (List<IFactItem> factItemsWithVarsBeforeIndex in combinationsWhithVarsBeforeIndex) {
						CheckTimeout();

						foreach (IFactItem factItem in factItemsForVar) {
							if (CheckVariableDependentFilters(xpath2ExpressionEvaluator, factItemsWithVarsBeforeIndex, factItem, curVar)) {
								List<IFactItem> combinationItem = new(factItemsWithVarsBeforeIndex);
								combinationItem.Add(factItem);
								combinationsWhithVars.Add(combinationItem);
							}
						}
					}
				}
				// Both the checker cache and the previous layer are emptied after each step. Only
				// the current and final layers hold data afterwards.
				ClearVariableFactsCheckers();
				combinationsWhithVarsBeforeIndex.Clear();

				log.Debug($"Найдены {tmpCombinationsBtVarEvalOrder[i]?.Count ?? 0} комбинаций после обработки переменной {factVarsQNames[i]} {i + 1} из {numOfVariables})");
			}


			List<FactsCombination> foundCombinations = new List<FactsCombination>();
			// Combinations made only of fallback values are dropped. Position i of each
			// combination is keyed by factVarsQNames[i].
			foreach (List<IFactItem> facts in tmpCombinationsBtVarEvalOrder[numOfVariables - 1]) {
				if (facts.Any(p => p is not FallbackValue)) {
					FactsCombination.Builder builder = FactsCombination.GetBuilder();
					for (int i = 0; i < facts.Count; i++) {
						builder.AddFact(factVarsQNames[i], facts[i]);
					}
					foundCombinations.Add(builder.Build());
				}
			}
			// Sorted in descending order by FactsCombination's own comparison.
			foundCombinations = foundCombinations.OrderByDescending(p => p).ToList();
			return foundCombinations;
		}

		/// <summary>
		/// Layered combination builder that tests each pairing with CheckFact. The variable count
		/// comes from the map, not the order. The map must hold one entry per fact variable,
		/// because factVarsQNames[i] is indexed up to that count.
		/// </summary>
		public List<FactsCombination> GetCombinationsInt0(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
				InstanceDocument instanceDocument,
				IList<XmlQualifiedName> variableEvaluationOrder,
				Dictionary<XmlQualifiedName, List<IFactItem>> variableNameToFactItemsMap) {

			int numOfVariables = variableNameToFactItemsMap.Count;
			if (numOfVariables == 0) {
				return new List<FactsCombination>();
			}

			List<Variable> variables = new List<Variable>();

			List<XmlQualifiedName> factVarsQNames = variableEvaluationOrder.Where(p => GetVariable(p) is FactVariable).ToList();
			List<List<List<IFactItem>>> tmpCombinationsBtVarEvalOrder = new List<List<List<IFactItem>>>(numOfVariables);

			for (int i = 0; i < numOfVariables; i++) {
				tmpCombinationsBtVarEvalOrder.Add(new List<List<IFactItem>>());
				variables.Add(GetVariable(factVarsQNames[i]));
			}

			IList<IFactItem> factItems0 = variableNameToFactItemsMap[factVarsQNames[0]];
			List<List<IFactItem>> combinations0 = tmpCombinationsBtVarEvalOrder[0];
			for (int j = 0; j < factItems0.Count; j++) {
				List<IFactItem> combinationItem = new(1) { factItems0[j] };
				combinations0.Add(combinationItem);
			}

			// The first layer also gets a fallback-only combination when the first variable has a
			// fallback, so later variables can attach to it.
			if (variables[0] is FactVariable factVariable0 && !string.IsNullOrEmpty(factVariable0.FallbackValue)) {
				List<IFactItem> combinationItem = new(1);
				combinationItem.Add(new FallbackValue(xpath2ExpressionEvaluator.ExpressionFactory,
													  xpath2ExpressionEvaluator.ExpressionContextFactory,
													  instanceDocument.XdmNode,
													  factVariable0.FallbackValue));
				combinations0.Add(combinationItem);
			}

			CheckTimeout();

			for (int i = 1; i < numOfVariables; i++) {
				log.Debug($"Поиск комбинаций для значений переменной {factVarsQNames[i]}:");


				IList<IFactItem> factItemsForVar = variableNameToFactItemsMap[factVarsQNames[i]];
				List<List<IFactItem>> combinationsWhithVarsBeforeIndex = tmpCombinationsBtVarEvalOrder[i - 1];
				if (combinationsWhithVarsBeforeIndex == null) {
					break;
				}
				List<List<IFactItem>> combinationsWhithVars = tmpCombinationsBtVarEvalOrder[i];


				Variable curVar = variables[i];
				List<List<IFactItem>> moreFallbackCombinationsWhithVars = new List<List<IFactItem>>();

				// Each previous combination is tried against every fact of the current variable.
				// itemMatched records whether anything was appended for it.
				foreach (List<IFactItem> factItemsWithVarsBeforeIndex in combinationsWhithVarsBeforeIndex) {
					bool itemMatched = false;
					CheckTimeout();
					foreach (IFactItem factItem in factItemsForVar) {
						List<IFactItem> combinationItem = new List<IFactItem>();

						bool checkTrue = CheckFact(xpath2ExpressionEvaluator, instanceDocument, factItemsWithVarsBeforeIndex, factItem, curVar,
												   combinationItem, out bool foundNewCombination, out bool rejectWholeCombination);
						if (checkTrue) {
							// Plain extension: the previous combination plus the fact, skipped
							// when a similar combination is already in this layer.
							if (!foundNewCombination) {
								combinationItem = new List<IFactItem>(factItemsWithVarsBeforeIndex);
								combinationItem.Add(factItem);
								if (!CheckIfSimilarCombinationExisis(i, combinationItem, combinationsWhithVars)) {
									combinationsWhithVars.Add(combinationItem);
									itemMatched = true;
								}
							} else {
								// When CheckFact had to substitute earlier fallbacks, the rebuilt
								// prefix it produced is not used. Instead, the previous
								// combination gets the current variable's fallback appended, and
								// the result is deferred to moreFallbackCombinationsWhithVars.
								if (variables[i] is FactVariable factVariable && !string.IsNullOrEmpty(factVariable.FallbackValue)) {
									combinationItem = new List<IFactItem>(factItemsWithVarsBeforeIndex);
									combinationItem.Add(new FallbackValue(xpath2ExpressionEvaluator.ExpressionFactory,
																		  xpath2ExpressionEvaluator.ExpressionContextFactory,
																		  instanceDocument.XdmNode,
																		  factVariable.FallbackValue));

									if (!CheckIfSimilarCombinationExisis(i, combinationItem, combinationsWhithVars)) {
										moreFallbackCombinationsWhithVars.Add(combinationItem);
										itemMatched = true;
									}
								}
							}
						} else if (rejectWholeCombination) {
							break;
						}
					}
					// A previous combination that nothing extended gets the current fallback. This
					// applies only if it still contains a real fact, which keeps all-fallback
					// chains from multiplying.
					if (!itemMatched) {
						if (curVar is FactVariable factVariable && !string.IsNullOrEmpty(factVariable.FallbackValue)) {
							if (factItemsWithVarsBeforeIndex.Where(p => p is not FallbackValue).Any()) {
								List<IFactItem> combinationItem = new List<IFactItem>(factItemsWithVarsBeforeIndex);
								combinationItem.Add(new FallbackValue(xpath2ExpressionEvaluator.ExpressionFactory,
																	  xpath2ExpressionEvaluator.ExpressionContextFactory,
																	  instanceDocument.XdmNode,
																	  factVariable.FallbackValue));
								if (!CheckIfSimilarCombinationExisis(i, combinationItem, combinationsWhithVars)) {
									combinationsWhithVars.Add(combinationItem);
								}
							}
						}
					}
				}

				// Deferred fallback combinations are added after all plain ones. The similarity
				// check then lets a plain combination with the same items suppress them.
				if (moreFallbackCombinationsWhithVars.Any()) {
					foreach (List<IFactItem> items in moreFallbackCombinationsWhithVars) {
						if (!CheckIfSimilarCombinationExisis(i, items, combinationsWhithVars)) {
							combinationsWhithVars.Add(items);
						}
					}
				}

				// For every layer except the last, adds one all-fallback combination of length i+1
				// when every fact variable up to i has a fallback. This gives later variables a
				// prefix to extend; all-fallback results are removed at the end.
				if (i != numOfVariables - 1) {
					if (GetVariable(factVarsQNames[i]) is FactVariable fv && !string.IsNullOrEmpty(fv.FallbackValue)) {
						List<IFactItem> combinationItems = new(numOfVariables);
						bool allActive = true;
						for (int j = 0; j <= i; j++) {
							if (GetVariable(factVarsQNames[j]) is FactVariable factVariable2) {
								if (!string.IsNullOrEmpty(factVariable2.FallbackValue)) {
									combinationItems.Add(new FallbackValue(xpath2ExpressionEvaluator.ExpressionFactory,
																		   xpath2ExpressionEvaluator.ExpressionContextFactory,
																		   instanceDocument.XdmNode,
																		   factVariable2.FallbackValue));
								} else {
									allActive = false;
									break;
								}
							}
						}
						if (allActive) {
							combinationsWhithVars.Add(combinationItems);
						}
					}
				}
				log.Debug($"Найдены {tmpCombinationsBtVarEvalOrder[i]?.Count ?? 0} комбинаций после обработки переменной {factVarsQNames[i]}");
			}

			List<FactsCombination> foundCombinations = new List<FactsCombination>();
			foreach (List<IFactItem> facts in tmpCombinationsBtVarEvalOrder[numOfVariables - 1]) {
				if (facts.Any(p => p is not FallbackValue)) {
					FactsCombination.Builder builder = FactsCombination.GetBuilder();
					for (int i = 0; i < facts.Count; i++) {
						builder.AddFact(factVarsQNames[i], facts[i]);
					}
					foundCombinations.Add(builder.Build());
				}
			}

			foundCombinations = foundCombinations.OrderByDescending(p => p).ToList();

			return foundCombinations;
		}


		/// <summary>
		/// Compares positions 0 through numOfVariables, so each list must have at least
		/// numOfVariables + 1 items. Callers pass the index of the variable just added.
		/// </summary>
		public bool CheckIfSimilarCombinationExisis(int numOfVariables,
													List<IFactItem> currentCombination,
													List<List<IFactItem>> handledCombinations) {
			return CheckIfSimilarCombinationExisis(0, numOfVariables, currentCombination, handledCombinations);
		}

		/// <summary>
		/// Recursively narrows the candidates position by position. Items are compared by
		/// reference, because == on an interface type is reference equality. A FallbackValue in
		/// currentCombination matches anything at its position. Example: current [a, fb, c] against
		/// [[a, b, c], [a, b, d]] keeps both at 0 and 1, then only the first at 2, so the result is
		/// true.
		/// </summary>
		private bool CheckIfSimilarCombinationExisis(int numOfVariable,
													int numOfVariables,
													List<IFactItem> currentCombination,
													List<List<IFactItem>> handledCombinations) {
			if (!handledCombinations.Any()) {
				return false;
			}

			List<List<IFactItem>> subHandledCombinations;
			if (currentCombination[numOfVariable] is FallbackValue) {
				subHandledCombinations = handledCombinations;
			} else {
				subHandledCombinations = handledCombinations.Where(h => h[numOfVariable] == currentCombination[numOfVariable]).ToList();
			}
			if (numOfVariable < numOfVariables) {
				return CheckIfSimilarCombinationExisis(numOfVariable + 1, numOfVariables, currentCombination, subHandledCombinations);
			}
			return subHandledCombinations.Any();
		}

		/// <summary>
		/// Filters are applied in the variable's order, each narrowing the previous result.
		/// SetFilterCover records every filter on the variable before EvaluateSourceSequence reads
		/// AspectsCovered.
		/// </summary>
		private IList<IFactItem> FilteringFacts(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, FactVariable factVariable, IList<IFactItem> itemsToFilter) {

			foreach (Filter filter in factVariable.Filters) {
				itemsToFilter = filter.EvaluateFilter(xpath2ExpressionEvaluator, itemsToFilter);
				factVariable.SetFilterCover(filter);
			}

			return itemsToFilter;
		}


		/// <summary>
		/// Resets all per-evaluation state, then applies the set-level filters to every instance
		/// fact. Next it builds the dependency graph, derives the evaluation order, and filters
		/// facts per fact variable. Non-sequence variables store their item list, and sequence
		/// variables store grouped sequences.
		/// </summary>
		protected void EvaluateFactVariables(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, InstanceDocument instanceDocument) {
			variableItems = new Dictionary<XmlQualifiedName, IList<IFactItem>>();
			variableSequences = new Dictionary<XmlQualifiedName, IList<IList<IFactItem>>>();
			variableEvaluationOrderMap = new Dictionary<XmlQualifiedName, int>();
			variableEvaluationOrder = new List<XmlQualifiedName>();

			IList<IFactItem> allFactItemsFromInstanceDoc = new List<IFactItem>(instanceDocument.Facts);
			log.Debug($"Количество фактов перед началом фильтрации {allFactItemsFromInstanceDoc.Count}");

			foreach (Filter filter in Filters) {
				allFactItemsFromInstanceDoc = filter.EvaluateFilter(xpath2ExpressionEvaluator, allFactItemsFromInstanceDoc);
			}
			log.Debug($"Количество фактов после применения VariableSet фильтров {allFactItemsFromInstanceDoc.Count}");

			dependencyGraph = new Graph();

			foreach (Variable variable in variables) {
				dependencyGraph.AddVertex(new Vertex(variable.Name));
			}

			foreach (Variable variable in variables) {
				if (variable.IsDependOnVariables) {
					foreach (XmlQualifiedName varName in variable.DependOnVariables) {
						// Dependencies on names that are not variables of this set, such as
						// parameters, add no edge.
						if (Variables.Any(p => p.Name.Equals(varName))) {
							dependencyGraph.AddEdge(variable.Name, varName);
						}
					}
				}
			}

			// Starts from vertices without outgoing edges, meaning variables with no in-set
			// dependency. Vertices reached by the graph's DFS from each start, without the start
			// itself, are appended once in the order first met.
			List<Vertex> dfsStartList = dependencyGraph.VertexCollect.Where(p => !p.OutEdges.Any()).ToList();
			List<Vertex> evaluationOrderVariable = new List<Vertex>(dfsStartList);
			HashSet<Vertex> evaluationOrderSet = new HashSet<Vertex>(dfsStartList);
			foreach (Vertex vertex in dfsStartList) {
				dependencyGraph.DFS(vertex).Skip(1).ToList().ForEach(p => {
					if (!evaluationOrderSet.Contains(p)) {
						evaluationOrderSet.Add(p);
						evaluationOrderVariable.Add(p);
					}
				});
			}

			Dictionary<Vertex, Tuple<IList<IFactItem>, FactVariable>> tmpVariableFilteredItems =
				new Dictionary<Vertex, Tuple<IList<IFactItem>, FactVariable>>();
			int varIndx = 0;


			// Only fact variables get an evaluation index. General variables are visited but not
			// bound here.
			foreach (Vertex vertex in evaluationOrderVariable) {
				if (GetVariable(vertex.Name) is FactVariable) {
					variableEvaluationOrderMap.Add(vertex.Name, varIndx++);
					variableEvaluationOrder.Add(vertex.Name);
				}

				Variable? var = variableByNameMap[vertex.Name];
				log.Debug($"Подбор фактов для переменной {vertex.Name}");

				if (var is FactVariable factVariable) {

					IList<IFactItem> factVariableItems = FilteringFacts(xpath2ExpressionEvaluator, factVariable, allFactItemsFromInstanceDoc);
					log.Debug($"Количество фактов после применения фильтров для переменной {vertex.Name}: {factVariableItems.Count}");

					tmpVariableFilteredItems.Add(vertex, new Tuple<IList<IFactItem>, FactVariable>(factVariableItems, factVariable));
					vertex.SetMyWeight(factVariableItems.Count);

					// A non-sequence variable stores its filtered list once. A sequence variable
					// stores the list split into groups.
					if (factVariable.IsBindAsSequence == false) {
						if (!variableItems.ContainsKey(vertex.Name)) {
							variableItems.Add(vertex.Name, factVariableItems);
						}
					} else {
						IList<IList<IFactItem>> factVarsSequences = new List<IList<IFactItem>>();

						EvaluateSourceSequence(factVariable, factVariableItems, factVarsSequences);
						variableSequences.Add(vertex.Name, factVarsSequences);
					}
				}
			}
		}

		/// <summary>
		/// When the variable covers all aspects, all its items form one sequence. Otherwise the
		/// items are partitioned greedily. The first remaining item collects every other item
		/// agreeing with it on uncovered aspects, and the rest repeat. Example: f1, f2, f3 with f1
		/// matching f3 gives [[f1, f3], [f2]]. Each pass removes at least the first item, so the
		/// loop ends.
		/// </summary>
		private void EvaluateSourceSequence(FactVariable factVariable, IList<IFactItem> factVariableItems,
											 IList<IList<IFactItem>> sequences) {
			if (factVariable.AspectsCovered.Contains(AspectCoverAspectEnum.all)) {
				sequences.Add(factVariableItems);
			} else {
				IList<IFactItem> itemsToCheck = factVariableItems;
				while (itemsToCheck.Any()) {
					IFactItem firstItem = itemsToCheck[0];

					List<IFactItem> tmp_itemsToCheck = new();
					List<IFactItem> tmp_dataFactsInSequence = new();
					tmp_dataFactsInSequence.Add(firstItem);

					foreach (IFactItem otherItem in itemsToCheck) {
						if (firstItem != otherItem) {
							bool matchUncoveredAspects = GetFactAspectsChecker(factVariable, factVariable)
							.MatchUncoveredAspects(firstItem, otherItem);
							if (matchUncoveredAspects) {
								tmp_dataFactsInSequence.Add(otherItem);
							} else {
								tmp_itemsToCheck.Add(otherItem);
							}
						}
					}
					sequences.Add(tmp_dataFactsInSequence);
					itemsToCheck = tmp_itemsToCheck;
				}
			}
		}

		/// <summary>
		/// Returns the live dictionary, not a copy.
		/// </summary>
		public Dictionary<IGetXdmValue, IList<IFactItem>> GetFactXdmArrayToOriginalSequenceFacts() {
			return factXdmArrayToOriginalSequenceFacts;
		}

		/// <summary>
		/// Returns a new list starting with factVars and adds a binding for each requested name not
		/// yet bound. Parameters and general variables are evaluated from their select expressions.
		/// Names they reference are resolved first by recursion with numeric conversion off. A
		/// requested fact variable must already be in factVars, otherwise FactVariableValueNotFound
		/// is thrown. Sequence variables are then rebound to arrays.
		/// </summary>
		public List<IExpressionVariable> GetVariableVals4Expression(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
				ITaxonomyXBRL taxonomyXBRL,
				InstanceDocument instanceDocument,
				ISet<XmlQualifiedName> variableNames,
				IList<IExpressionVariable> factVars,
				bool getNumericIfAvailable) {

			List<IExpressionVariable> returnFactVars = new List<IExpressionVariable>(factVars);

			foreach (Parameter? parameter in taxonomyXBRL.Parameters) {
				if (variableNames.Contains(parameter.Name)) {
					IExpression expr = xpath2ExpressionEvaluator.ExpressionFactory.GetExpression(parameter.Select, "");
					HashSet<XmlQualifiedName>? exprNames = expr.GetExpressionVariableNames().ToHashSet();

					// A select with no variable references uses the parameter's own value when one
					// exists. Otherwise its expression is evaluated against the instance document.
					if (!exprNames.Any() && parameter.GetValue(xpath2ExpressionEvaluator.InformationProvider) != null) {
						returnFactVars.Add(new XPath2ExpressionVariable(parameter.Name,
									   new FactValue(parameter.GetValue(xpath2ExpressionEvaluator.InformationProvider).GetXdmValue()), false));
					} else if (exprNames.Any()) {
						returnFactVars = GetVariableVals4Expression(xpath2ExpressionEvaluator, taxonomyXBRL, instanceDocument, exprNames,
								returnFactVars, false);
						XPath2Value exprValue = expr.EvaluateExpression(xpath2ExpressionEvaluator.ExpressionContextFactory.
								GetExpressionContext(instanceDocument.XdmNode), returnFactVars);
						returnFactVars.Add(new XPath2ExpressionVariable(parameter.Name, new FactValue(exprValue.GetXdmValue()), false));
					} else {
						XPath2Value exprValue = expr.EvaluateExpression(xpath2ExpressionEvaluator.ExpressionContextFactory.
								GetExpressionContext(instanceDocument.XdmNode), returnFactVars);
						returnFactVars.Add(new XPath2ExpressionVariable(parameter.Name, new FactValue(exprValue.GetXdmValue()), false));
					}
				}
			}

			foreach (XmlQualifiedName? variableXmlQualifiedName in variableNames) {
				if (!returnFactVars.Any(p => p.Name.Equals(variableXmlQualifiedName))) {
					if (VariableByNameMap.TryGetValue(variableXmlQualifiedName, out Variable? variable) && variable != null) {
						if (variable is GeneralVariable generalVariable) {
							IExpression expr = xpath2ExpressionEvaluator.ExpressionFactory.GetExpression(generalVariable.Select, "");
							HashSet<XmlQualifiedName>? exprNames = expr.GetExpressionVariableNames().ToHashSet();
							if (exprNames != null && exprNames.Any()) {
								returnFactVars = GetVariableVals4Expression(xpath2ExpressionEvaluator, taxonomyXBRL, instanceDocument, exprNames,
											returnFactVars, false);
								XdmValue exprValue = expr.EvaluateExpression(xpath2ExpressionEvaluator.ExpressionContextFactory.
										GetExpressionContext(instanceDocument.XdmNode), returnFactVars).GetXdmValue();
								returnFactVars.Add(new XPath2ExpressionVariable(variable.Name, new FactValue(exprValue), generalVariable.IsBindAsSequence));
							} else {
								XdmValue exprValue = expr.EvaluateExpression(xpath2ExpressionEvaluator.ExpressionContextFactory.
										GetExpressionContext(instanceDocument.XdmNode), returnFactVars).GetXdmValue();
								returnFactVars.Add(new XPath2ExpressionVariable(generalVariable.Name, new FactValue(exprValue), generalVariable.IsBindAsSequence));
							}
						} else if (variable is FactVariable) {

							// Fact variable values come only from factVars, the current
							// combination; nothing is computed here.
							IExpressionVariable? expressionVariable = factVars.FirstOrDefault(p => p.Name.Equals(variable.Name));
							if (expressionVariable == null) {
								throw new FactVariableValueNotFound();
							}

							if (!returnFactVars.Any(p => p.Name.Equals(variable.Name))) {
								returnFactVars.Add(new XPath2ExpressionVariable(variable.Name, expressionVariable, false));
							}
						}
					}
				}
			}


			// For each requested sequence variable, the stored group is found by the value bound
			// to it. That value is the first fact of the group, compared by XdmValue equality.
			foreach (FactVariable? sequenceName in FactVariables.Where(p => p.IsBindAsSequence && variableNames.Contains(p.Name)).ToList()) {

				IGetXdmValue? firstFactFromSeqreadonly = null;
				IExpressionVariable? expressionVariable = factVars.Where(p => p.Name.Equals(sequenceName.Name)).FirstOrDefault();
				if (expressionVariable != null) {
					firstFactFromSeqreadonly = expressionVariable;
				}

				// When there is no binding or no group starts with that value, an empty sequence
				// is used.
				IList<IFactItem> evaluatedSequence = VariableSequences[sequenceName.Name].Where(seq => seq.Any() &&
						firstFactFromSeqreadonly != null && firstFactFromSeqreadonly.GetXdmValue().Equals(seq[0].GetXdmValue())).
						FirstOrDefault() ?? new List<IFactItem>();

				foreach (Filter filter in sequenceName.Filters) {
					if (filter.IsDependOnFactVariables) {
						// Only filters that depend on other fact variables are re-applied, because
						// the rest already ran in FilteringFacts.
						evaluatedSequence = filter.CheckSequence(xpath2ExpressionEvaluator, evaluatedSequence, factVars);
					}
				}

				List<XdmItem> itemValues = new List<XdmItem>();
				// A variable bound to a FallbackValue keeps that binding unchanged.
				if (firstFactFromSeqreadonly is not FallbackValue) {
					foreach (IFactItem factsToSequence in evaluatedSequence) {
						if (factsToSequence is Fact) {
							if (getNumericIfAvailable) {
								// The cast through object compiles for any return type and throws
								// InvalidCastException at run time if the value is not an XdmItem.
								itemValues.Add((XdmItem)(object)XPath2ExpressionNet.Utilities.Utils.TryConvertToDecimal(factsToSequence.GetXdmValue()));
							} else {
								itemValues.Add((XdmItem)(object)factsToSequence.GetXdmValue());
							}
						}
					}

					XdmValue arrayFromSequence = new XdmValue(itemValues);
					// Removes any earlier binding of the same name so only the array value
					// remains.
					returnFactVars = returnFactVars.Where(p => !p.Name.Equals(sequenceName.Name)).ToList();

					FactValue factValue = new FactValue(arrayFromSequence);
					returnFactVars.Add(new XPath2ExpressionVariable(sequenceName.Name, factValue, true));
					// Dictionary.Add throws if an equal key is already present.
					factXdmArrayToOriginalSequenceFacts.Add(factValue, evaluatedSequence);
				}

			}

			return returnFactVars;
		}



		/// <summary>
		/// Called between combination steps; does nothing here and can be overridden.
		/// </summary>
		public virtual void CheckTimeout() {

		}


	}
}
