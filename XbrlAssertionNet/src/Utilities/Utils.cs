/*
 * Shared helpers for assertion processing: climbing parent chains, extracting $variable names from
 * expressions and resolving their prefixes, checking whether an expression depends on fact
 * variables through general variables, splitting lexical qualified names, classing data types as
 * numeric, and walking linkbase arcs from a resource. The variable extraction feeds the dependency
 * check, and GetLocalName keeps one process-wide cache shared by all threads.
 */
using System.Xml;
using XbrlTaxonomyNet;
using System.Text.RegularExpressions;
using XbrlAssertionNet.Instance;
using System.Collections.Concurrent;

namespace XbrlAssertionNet.Utilities
{
    public static class Utils
    {
        /// <summary>
        /// Checks the start object itself, then each Parent in turn, and returns the first one of
        /// type T, or default when the chain ends or the start is null.
        /// </summary>
        public static T? GetParentOfType<T>(this IParentChild parent)
        {
            T? result = default;
            bool completed = false;
            while (parent != null && !completed)
            {
                if (parent is T typedParent)
                {
                    completed = true;
                    result = typedParent;
                }
                else
                {
                    parent = parent.Parent;
                }
            }
            return result;
        }

        public static ISet<XmlQualifiedName> GetVaribles(this XmlNamespaceManager namespaces, string expression)
        {
            if (!string.IsNullOrEmpty(expression))
            {
                HashSet<XmlQualifiedName> res = new HashSet<XmlQualifiedName>();
                foreach (string variable in GetVaribles(expression))
                {
                    XmlQualifiedName qn;
                    // Prefixed names are resolved through the manager; an unknown prefix gives a
                    // null URI, which XmlQualifiedName stores as an empty namespace, as it does
                    // for unprefixed names. A null or empty expression gives an empty set.
                    string prefix = GetPrefix(variable);
                    if (!string.IsNullOrEmpty(prefix))
                        qn = new XmlQualifiedName(GetLocalName(variable), namespaces.LookupNamespace(prefix));
                    else
                        qn = new XmlQualifiedName(variable);
                    res.Add(qn);
                }
                return res;
            }
            return new HashSet<XmlQualifiedName>();
        }

        public static List<string> GetVaribles(string expression)
        {
            // Matches text right after a "$": an optional "prefix:", then a name starting with a
            // letter or underscore, optionally continued by "-" or "." parts without spaces. "$a:b
            // + $c-d" gives "a:b" and "c-d", and "$x-1" gives the single name "x-1". Distinct
            // keeps the first occurrences in order.
            Regex varPattern = new Regex(@"(?<=\$)(\w+\:{1})?[a-zA-Z_]+\w*((\-{1}|\.{1})\w+)*"); // https://www.xbrl.org/Specification/XBRL-2.1/REC-2003-12-31/XBRL-2.1-REC-2003-12-31+corrected-errata-2013-02-20.html#_2.2
            return varPattern.Matches(expression).OfType<Match>().Select(m => m.Value).Distinct().ToList();
        }

        /// <summary>
        /// True as soon as a referenced variable is a fact variable, or is a general variable whose
        /// select expression depends on one, checked recursively. Names with no matching variable
        /// are skipped. No visited set is kept, so general variables must not refer to each other
        /// in a cycle.
        /// </summary>
        public static bool СheckIfExpressionDependsOnFactVariables(VariableSet variableSet, string expression)
        {
            ISet<XmlQualifiedName> variablesQnames = GetVaribles(variableSet.Taxonomy.NamespaceManager, expression);
            if (!variablesQnames.Any())
            {
                return false;
            }
            foreach (XmlQualifiedName variablesQname in variablesQnames)
            {
                Variable variable = variableSet.GetVariable(variablesQname);
                if (variable is FactVariable)
                {
                    return true;
                }

                if (variable is GeneralVariable variable1 && СheckIfExpressionDependsOnFactVariables(variableSet,
                    variable1.Select))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The same walk, but it follows each general variable's DependOnVariables set instead of
        /// parsing its select expression again.
        /// </summary>
        public static bool CheckIfVariableDependsOnFactVariables(VariableSet variableSet, ISet<XmlQualifiedName> variablesQnames)
        {
            if (!variablesQnames.Any())
            {
                return false;
            }
            foreach (XmlQualifiedName variablesQname in variablesQnames)
            {
                Variable variable = variableSet.GetVariable(variablesQname);
                if (variable is FactVariable)
                {
                    return true;
                }

                if (variable is GeneralVariable variable1 && CheckIfVariableDependsOnFactVariables(variableSet,
                    variable1.DependOnVariables))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits "p:x" into local name "x" and prefix "p", keeping the prefix in the namespace
        /// slot until the overload below resolves it.
        /// </summary>
        public static XmlQualifiedName GetQNameWithFullNamespaceUri(XmlNamespaceManager namespaces, string lexical)
        {
            string prefix = Utils.GetPrefix(lexical);
            XmlQualifiedName qname = new XmlQualifiedName(Utils.GetLocalName(lexical), prefix);
            return GetQNameWithFullNamespaceUri(namespaces, qname);
        }

        /// <summary>
        /// Treats qname.Namespace as a prefix. With "p" mapped to U, ("x","p") becomes ("x",U); an
        /// unmapped or empty prefix returns the input unchanged, so no default namespace is
        /// applied.
        /// </summary>
        public static XmlQualifiedName GetQNameWithFullNamespaceUri(XmlNamespaceManager namespaces, XmlQualifiedName qname)
        {
            string qnameNamespace = qname.Namespace;
            if (!string.IsNullOrEmpty(qnameNamespace))
            {
                string fullUri = namespaces.LookupNamespace(qnameNamespace);
                if (!string.IsNullOrEmpty(fullUri))
                {
                    return new XmlQualifiedName(qname.Name, fullUri);
                }
            }
            return qname;
        }

        /// <summary>
        /// Six kinds count as numeric; every other kind, UnknownType included, does not.
        /// </summary>
        public static bool IsXbrlTypeNumeric(ConceptDataTypeEnum type)
        {
            switch (type)
            {
                case ConceptDataTypeEnum.IntegerItemType:
                case ConceptDataTypeEnum.DecimalItemType:
                case ConceptDataTypeEnum.FloatItemType:
                case ConceptDataTypeEnum.MonetaryItemType:
                case ConceptDataTypeEnum.PerShareItemType:
                case ConceptDataTypeEnum.PureItemType:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Goes through GetConceptDataType, so "percentItemType" (pure) and "areaItemType"
        /// (decimal) count as numeric, while a null name gives UnknownType and false.
        /// </summary>
        public static bool IsXbrlTypeNumeric(XmlQualifiedName qn)
        {
            return IsXbrlTypeNumeric(ConceptDataTypeEnumExtensions.GetConceptDataType(qn));
        }

        /// <summary>
        /// Returns the text before the first colon: "a:b" and "a:b:c" both give "a", and a name
        /// with no colon gives an empty string.
        /// </summary>
        public static string GetPrefix(string qname)
        {
            if (string.IsNullOrEmpty(qname))
                return string.Empty;
            string[] splitString = qname.Split(':');
            if (splitString.Length <= 1)
                return string.Empty;
            return splitString[0];
        }

        private static object localNameCacheMonitor = new object();
        /// <summary>
        /// Entries are never removed. Reads skip the lock; the lock, with a second check inside it,
        /// keeps two threads from adding the same key, since Add throws on duplicates.
        /// </summary>
        private static IDictionary<string, string> localNameCache = new ConcurrentDictionary<string, string>();
        public static string GetLocalName(this string valueQN)
        {
            string result;
            // A null input throws ArgumentNullException from the dictionary lookup.
            if (!localNameCache.TryGetValue(valueQN, out result))
            {
                lock (localNameCacheMonitor)
                {
                    if (!localNameCache.TryGetValue(valueQN, out result))
                    {
                        String[] sl = valueQN.Split(':');
                        if (sl.Count() > 1)
                        {
                            // Takes the last colon-separated part, trimmed: " p : x " gives "x"
                            // and "a:b:c" gives "c".
                            result = sl[sl.Length - 1].Trim();
                        }
                        else
                        {
                            result = valueQN.Trim();
                        }
                        localNameCache.Add(valueQN, result);
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Callback for TraverseArcs: it receives the taxonomy, each target resource reached, the
        /// arc leading to it, the target's own Link and the caller's parent value unchanged.
        /// </summary>
        public delegate void FiveArgConsumerDelegate(ITaxonomyXBRL taxonomyXBRL, Resource resource, Arc arc, Link link, IParentChild parentChild);

        /// <summary>
        /// Start elements are the resource plus every locator pointing at its href in each Link
        /// under the same parent as the resource's Link. Their outgoing arcs are followed in
        /// ascending order, and each resource reached by an arc with exactly this arcrole goes to
        /// the consumer. The resource's Link must have a Parent, and arcrole must be non-null.
        /// </summary>
        public static void TraverseArcs(ITaxonomyXBRL taxonomyXBRL, Resource resource, string arcrole, FiveArgConsumerDelegate consumer, IParentChild? parent)
        {
            List<ILabeledElement> startElements = new List<ILabeledElement>();
            startElements.Add(resource);

            // поиск локаторов, указывающих на ресурс, во всех ссылках родителя
            Link parentLink = GetParentOfType<Link>(resource);
            parentLink.Parent.Children
                .Where(p => p is Link)
                .Select(p => (Link)p)
                .ToList()
                .ForEach(p => startElements.AddRange(taxonomyXBRL.GetLocatorByHref(p, resource.href)));

            for (int i = 0; i < startElements.Count; i++)
            {
                // для каждого startElements получаем список исходящих стрелок 
                List<Arc> arcs = taxonomyXBRL
                    .GetArcByStartLabel(GetParentOfType<Link>(startElements[i]), startElements[i].label)
                    .OrderBy(p => p.order)
                    .ToList();

                // проходимся по списку исходящих стрелок
                foreach (Arc arc in arcs)
                {
                    // Arc targets are looked up by label only inside the start element's own Link.
                    Link link = GetParentOfType<Link>(startElements[i]);
                    
                    if (arcrole.Equals(arc.arcrole))
                    {
                        // получаем элемент, куда стрелочка указывает
                        foreach (IElement endElement in taxonomyXBRL.GetElementByLabel(link, arc.to))
                        {
                            // Only resources reach the consumer; locators and other targets are
                            // skipped.
                            if (endElement is Resource endResource)
                            {
                                Link endLink = GetParentOfType<Link>(endResource);
                                // возвращаем этот элемент
                                consumer.Invoke(taxonomyXBRL, endResource, arc, endLink, parent);
                            }
                        }
                    }
                }
            }
        }
    }
}
