using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Keeps facts for which the test expression is true, evaluated with each fact as context.
    /// Complement inverts the result.
    /// </summary>
    public class GeneralFilter : Filter
    {
        private string test;
        public string Test
        {
            get { return test; }
            set { test = value; }
        }

        VariableSet variableSet;

        /// <summary>
        /// Computed once and cached, using the variable set given at construction, not the one
        /// passed to EvaluateFilter.
        /// </summary>
        public override bool DependOnFactVariableValue
        {
            get
            {
                if (this.dependOnFactVariableValueIsSet == true)
                {

                    return this.dependOnFactVariableValue;

                }


                this.dependOnFactVariableValue = this.CheckIfFilterVariableDependent(variableSet, this.test);
                this.dependOnFactVariableValueIsSet = true;


                return this.dependOnFactVariableValue;
            }
        }

        private bool dependOnFactVariableValueIsSet = false;
        private bool dependOnFactVariableValue;

        public GeneralFilter(VariableSet variableSet, Resource resource, DTS dts)
            : base(resource, dts)
        {
            string tmpTest = (string)resource.ResourceXElement.Attribute("test") ?? string.Empty;
            tmpTest = tmpTest.TrimEnd().TrimStart();
            // The test is normalized to single spaces before it is parsed or scanned for
            // variables.
            tmpTest = System.Text.RegularExpressions.Regex.Replace(tmpTest, @"\s+", " ");
            this.test = tmpTest;

            this.variableSet = variableSet;
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            this.namespaces = dts.DtsFormula.Namespaces;

            // The expression factory is shared, so its namespaces are set before every use.
            XPath2ExpressionFactory.Instance.Namespaces = this.namespaces;

            List<FactItem> finalItems = new List<FactItem>();


            // A test that depends on other fact variables cannot be judged yet. All facts pass
            // here, and CheckMatch or CheckSequence apply the test later.
            if (DependOnFactVariableValue == true)
            {
                return itemsToFilter;
            }


            // if there is a filter, iterator all facts and evaluate all
            foreach (FactItem item in itemsToFilter)
            {
                bool result = EvaluateExpression<bool>(this.Test, variableSet, item.FactElement);

                if (Complement == false ? result == true : result == false)
                    finalItems.Add(item);
            }

            return finalItems;

        }



        /// <summary>
        /// This is only for fallback values implementation.
        /// </summary>
        /// <param name="variableSet"></param>
        /// <param name="itemToFilter"></param>
        /// <param name="dependentVariableValues"></param>
        /// <returns></returns>
        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            // Facts were already filtered in EvaluateFilter, so an independent test always matches
            // here.
            if (this.DependOnFactVariableValue == false)
            {
                return true;
            }

            bool filterResult = false;
            bool isCartesianProduct = false;
            List<IExpressionVariable> variablesForCartesianProduct;

            try
            {
                XPath2ExpressionFactory.Instance.Namespaces = this.namespaces;
                IExpression expression = XPath2ExpressionFactory.Instance.GetExpression(this.Test, "");

                // Will get the facts from the variable set that matches the name of the dependent variables,
                // the fact from the itemToFilter is the only fact is a bounded fact. The other facts in the item are fallback values.
                variablesForCartesianProduct = variableSet.GetListExpresssionVarsFromCartesianProduct(dependentVariableValues, isCartesianProduct);



                List<FactItem> factList = new List<FactItem>();

                // Finds the variable that owns this filter, directly or nested in a boolean
                // filter. If none is found, the lookup on its name below throws.
                FactVariableCombinationData solitaryVariableData = variableSet.solitaryFactVariable.Where(p => p.Variable.Filters.Contains(this)).FirstOrDefault();
                if (solitaryVariableData == null)
                {
                    solitaryVariableData = variableSet.solitaryFactVariable.Where(p => p.Variable.Filters.Where(p1 => p1 is BooleanFilter).Select(p2 => p2 as BooleanFilter).Any(p3 => IsBooleanFilterContainSubfilter(p3, this)))
                    .FirstOrDefault();
                }


                // Check if there is a sequence in the variable
                List<List<FactItem>> factVariableTupleCollectionsForVariableSet;
                bool factVariableHasTupleCollection = variableSet.variableSequences.TryGetValue(solitaryVariableData.Name, out factVariableTupleCollectionsForVariableSet);

                // If there is && the itemToFilter is a fact element we wil get the tuple that contains the item
                if (factVariableHasTupleCollection == false)
                {
                    factList.Add(itemToFilter);
                }
                else if (itemToFilter != null)
                {
                    List<FactItem> factTupleFromItemToFilter;
                    // Only a sequence whose first item is this fact counts as its tuple.
                    factTupleFromItemToFilter = factVariableTupleCollectionsForVariableSet.FirstOrDefault(seq => seq.Count > 0
                    && seq[0] == itemToFilter);


                    // If item to filter is from a tuple and is not fuvalback, we add the factelements from the tuple
                    if (factTupleFromItemToFilter != null && itemToFilter.IsFallback == false && itemToFilter.IsFactElement == true)
                    {
                        foreach (FactItem item in factTupleFromItemToFilter)
                        {
                            factList.Add(item);
                        }
                    }
                    else
                    {
                        factList.Add(itemToFilter);
                    }
                }
                else
                {
                    factList.Add(itemToFilter);
                }


                IList<IExpressionVariable> variableValues = variableSet.GetVariableVals4Expression(expression.GetExpressionVariableNames(), variablesForCartesianProduct, isCartesianProduct);


                // This is the normal case where the variable is not in a tuple then there will only be one element.
                // But if the variable is bounded and if there are tuples the there can be more than one itemToFilter.
                // If one of the items(facts) in the tuple results in a match we will return a success.
                foreach (FactItem item in factList)
                {
                    ValueAssertion valueAssertion = variableSet as ValueAssertion;
                    if (valueAssertion != null)
                    {
                        valueAssertion.CheckIfTimeoutOrCancellationRequested();
                    }

                    bool result = expression.EvaluateExpression<bool>(XPath2ExpressionContextFactory.Instance.GetExpressionContext(item.FactElement), variableValues);

                    // filterResult only moves from false to true, so it records whether any fact
                    // in the tuple matched.
                    if (result)
                    {
                        filterResult = result;
                    }

                    // Without complement, the first match ends the search. With complement, every
                    // fact is tested and the result is negated at the end.
                    if (this.Complement == false && filterResult == true)
                    {
                        return filterResult;
                    }
                }

                return this.Complement == true ? filterResult == false : filterResult == true;
            }
            catch (Exception err)
            {
                // This specific type error means the filter does not match instead of failing.
                // Every other error is rethrown.
                if (err.Message.StartsWith("The required item type of the first argument of") && err.Message.EndsWith("the supplied value 0 is an atomic value"))
                {
                    return false;
                }
                else
                {
                    throw;                    
                }
            }
        }

        /// <summary>
        /// This if for fallback. 
        /// </summary>
        /// <param name="variableSet"></param>
        /// <param name="itemsToFilter"></param>
        /// <param name="dependentVariableValues"></param>
        /// <returns></returns>
        internal override List<FactItem> CheckSequence(VariableSet variableSet, List<FactItem> itemsToFilter, List<IExpressionVariable> dependentVariableValues)
        {
            if (this.DependOnFactVariableValue == false)
            {
                return itemsToFilter;
            }

            List<FactItem> finalItems = new List<FactItem>();
            FactItem item;


            try
            {

                // The variable list is computed here but not used.
                List<string> variables = Utilities.MyExtensions.GetVaribles(this.Test);


                XPath2ExpressionFactory.Instance.Namespaces = this.namespaces;
                IExpression expression = XPath2ExpressionFactory.Instance.GetExpression(this.Test, "");
                IList<IExpressionVariable> variableValues = variableSet.GetVariableVals4Expression(expression.GetExpressionVariableNames(), dependentVariableValues);
                for (int i = 0; i < itemsToFilter.Count; ++i)
                {
                    item = itemsToFilter[i];

                    // retrieve value from filter for single fact
                    bool result = expression.EvaluateExpression<bool>(XPath2ExpressionContextFactory.Instance.GetExpressionContext(item.FactElement), variableValues);

                    if (this.Complement == true ? result == false : result == true)
                    {
                        finalItems.Add(item);
                    }
                }


                return finalItems;
            }
            catch (Exception err)
            {
                if (err.Message.StartsWith("The required item type of the first argument of") && err.Message.EndsWith("the supplied value 0 is an atomic value"))
                {
                    return new List<FactItem>();
                }
                else
                {
                    // As in CheckMatch, any other error is rethrown.
                    throw;
                }
            }
        }
    }
}
