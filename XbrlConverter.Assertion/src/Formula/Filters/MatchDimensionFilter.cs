/*
 * Matches facts on the value of one dimension, compared with a model fact bound to another
 * variable. EvaluateFilter passes its input through unchanged, so matching happens only through
 * SetModelFact followed by CheckMatch, which MatchFilter calls for each model value. The first
 * non-fallback model fact resolves the dimension's prefixed name to a qualified name, using that
 * fact's context element. Each later model fact then looks up its own value for that dimension.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class MatchDimensionFilter : MatchFilter, IDimensionsCoverFilter, IAspectCoverFilter
    {
        /// <summary>
        /// Resolved once and then reused, so every later model fact is read with the namespace
        /// found for the first one.
        /// </summary>
        private XmlQualifiedName _dimension;
        private XmlQualifiedName _defaultValue;
        private VariableSet _variableSet;
        private List<string> aspectCovered;
        private List<string> aspectIncludeDimension;

        public string Dimension { get; internal set; }
        public FactItemDimension currentModelDimension { get; internal set; }

        public MatchDimensionFilter(Resource resource, VariableSet variableset, DTS dts)
            : base(resource, dts)
        {
            Dimension = (string)resource.ResourceXElement.Attribute("dimension") ?? string.Empty;
            _variableSet = variableset;
        }

        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                    aspectCovered = new List<string>() { "dimensions" };
                return aspectCovered;
            }
        }

        /// <summary>
        /// Reports only the filter's own dimension as covered, and only when Cover is true. The
        /// list is built on the first covered read and then kept.
        /// </summary>
        public virtual List<string> AspectIncludeDimension
        {
            get
            {
                if (Cover)
                    return aspectIncludeDimension ?? (aspectIncludeDimension = new List<string>() { Dimension });
                return null;
            }
        }

        public virtual List<string> AspectExcludeDimension { get { return null; } }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            this.namespaces = dts.DtsFormula.Namespaces;
            return itemsToFilter;
        }

        /// <summary>
        /// Compares the members' dimension attribute text with the given string literally, so the
        /// same dimension written with another prefix does not match.
        /// </summary>
        private bool ContainsDimension(Context context, string dimensionQName)
        {
            // explicit
            foreach (XElement member in context.ExplicitMembers)
            {
                string contextExplicitDimension = (string)member.Attribute("dimension") ?? string.Empty;
                if (dimensionQName.Equals(contextExplicitDimension))
                    return true;
            }

            // typed
            foreach (XElement member in context.TypedMembers)
            {
                string contextExplicitDimension = (string)member.Attribute("dimension") ?? string.Empty;
                if (dimensionQName.Equals(contextExplicitDimension))
                    return true;
            }

            return false;
        }

        private void initFilteredDimension(XElement element)
        {
            // Dimension must be exactly a prefix and a local name. "ns:Dim" passes, while "Dim" or
            // "a:b:c" throws XbrlException.
            string[] dimDescr = Dimension.Split(':');
            if (dimDescr.Length != 2)
                throw new XbrlException("Некорректное описание оси для фильтра MatchDimensionFilter (\"" + Dimension + "\")");

            XNamespace ns = element.GetNamespaceOfPrefix(dimDescr[0]);
            string nsName = null;
            // The prefix is looked up first in scope on the context element, then in the variable
            // set's parent document, then in the DTS, and finally falls back to that document's
            // target namespace.
            if (ns != null)
                nsName = ns.NamespaceName;
            else
            {
                nsName = _variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(dimDescr[0]);
                if (string.IsNullOrEmpty(nsName))
                    nsName = dts.NamsepaceManager.LookupNamespace(dimDescr[0]);
                if ((nsName == null) || (nsName.Equals(string.Empty)))
                    nsName = _variableSet.ParentLink.ParentDocument.TargetNamespace;
            }

            _dimension = new XmlQualifiedName(dimDescr[1], nsName);

            // The default value is the Type of the concept returned for the dimension, or null
            // when no concept is returned.
            Concept conceptDefault = Instance.Context.getDimensionDefaultValue(_dimension, dts);
            if (conceptDefault != null)
                _defaultValue = conceptDefault.Type;
            else
                _defaultValue = null;
        }

        public override void SetModelFact(FactItem modelFact)
        {
            // A null or fallback model fact changes nothing, so currentModelDimension keeps the
            // value from the previous model fact.
            if (modelFact != null && !modelFact.IsFallback)
            {
                if (_dimension == null)
                    initFilteredDimension(modelFact.ContextRef.ContextElement);
                currentModelDimension = modelFact.ContextRef.getDimensionItemByName(_dimension);
            }
        }

        public override bool CheckMatch(FactItem currentFact)
        {
            // If the model fact has the dimension, the candidate needs a member with the same id
            // and an equal value. If the model fact lacks it, the candidate passes only when it
            // lacks it too.
            if (currentModelDimension != null)
            {
                FactItemDimension currentDim = currentFact.ContextRef.getDimensionItemById(currentModelDimension.id);
                if (currentDim != null && currentDim.value.Equals(currentModelDimension.value))
                    return !Complement;
            }
            else
            {
                if (currentFact.ContextRef.getDimensionItemByName(_dimension) == null)
                    return !Complement;
            }
            return Complement;
        }
    }
}
