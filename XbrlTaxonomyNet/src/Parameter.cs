/*
 * Holds a formula parameter and its value for each instance document. Values set through SetValue
 * are stored per document. GetValue returns a stored value or evaluates the select expression,
 * first resolving each variable the expression refers to as another taxonomy parameter, whose
 * value is obtained through GetValue in turn. The file that holds the parameter is found through
 * its ancestors and passed along when the expression is compiled.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;
using XPath2ExpressionNet;
using System.Linq;
using Saxon.Api;
using XbrlTaxonomyNet.Utilities;

namespace XbrlTaxonomyNet 
{
    public class Parameter : Resource
    {
        TaxonomyFile file;

        /// <summary>
        /// Keyed by instance document item. Only SetValue adds entries, because evaluated values
        /// are returned without being stored.
        /// </summary>
        Dictionary<XdmItem, XPath2Value> _valuesDict = new Dictionary<XdmItem, XPath2Value>();

        public Parameter(TaxonomyXBRL taxonomy, XML.xbrl_org_2008_variable.extendedParameter par) : base(taxonomy, par)
        {
            // A name in that namespace keeps its full QName; any other name is reduced to its
            // local name with no namespace, matching the QName built below for a variable written
            // without a prefix.
            if (par.name.Namespace == "http://parameters") 
                Name = par.name;
            else Name = new XmlQualifiedName(par.name.Name);

            Select = par.select?.Replace("http://", "https://") ?? "";

            Required = par.required;

            As = par.@as;
        }

        /// <summary>
        /// Свойство name. Имя параметра в форме полного QName
        /// </summary>
        public XmlQualifiedName Name { get; set; }

        /// <summary>
        /// Свойство select. XPath-выражение, которое задаёт начальное значение параметра
        /// </summary>
        public string Select { get; set; }

        /// <summary>
        /// Свойство required. Слудует ли выдавать в UI обязательный для ввода параметр
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Свойство as. Тип значения
        /// </summary>
        public XmlQualifiedName As { get; set; }

        public TaxonomyFile File
        {
            get
            {
                // The owning file is looked up until it is found; a null result is not cached, so
                // the walk is repeated on the next read.
                if (file == null)
                    file = this.GetParentOfType<TaxonomyFile>();
                return file;
            }
        }

        /// <summary>
        /// Получить значение параметра
        /// </summary>
        /// <returns></returns>
        public XPath2Value GetValue(IInformationProvider informationProvider)
        {
            XPath2Value retVal = null;

            var document = informationProvider.InstanceDocument;
            // A stored value for the provider's current document takes precedence; otherwise the
            // expression is evaluated on every call.
            _valuesDict.TryGetValue(document, out retVal);

            if (retVal == null)
            {
                return EvaluateValue(informationProvider);
            }

            return retVal;
        }

        /// <summary>
        /// Установить значение параметра
        /// </summary>
        /// <param name="value"></param>
        /// <param name="informationProvider"></param>
        public void SetValue(XPath2Value value, IInformationProvider informationProvider)
        {
            var document = informationProvider.InstanceDocument;
            // Replaces the value stored for this document, or adds one if there is none.
            if (_valuesDict.Keys.Contains(document))
            {
                _valuesDict[document] = value;
            }
            else
            {
                _valuesDict.Add(document, value);
            }
        }

        /// <summary>
        /// Очистить все значания параметра
        /// </summary>
        public void ClearValues()
        {
            _valuesDict.Clear();
        }

        public void ClearValue(IInformationProvider informationProvider)
        {
            var document = informationProvider.InstanceDocument;
            // Removes only the current document's value, while ClearValues removes all of them.
            if (_valuesDict.Keys.Contains(document))
            {
                _valuesDict.Remove(document);
            }
        }

        /// <summary>
        /// Вычислить значение параметра
        /// </summary>
        /// <param name="informationProvider"></param>
        /// <returns></returns>
        private XPath2Value EvaluateValue(IInformationProvider informationProvider)
        {
            // Получить список переменных, указанных в выражении
            var varNames = Select.GetVariables();
            var variables = new List<IExpressionVariable>();

            // Each variable named in the expression is turned into a QName, using the taxonomy's
            // namespace manager for its prefix, and is bound to the value of the parameter with
            // that QName.
            if (varNames.Any())
            {
                foreach (var varName in varNames)
                {
                    XmlQualifiedName qname = null;
                    var prefix = varName.GetPrefix();
                    var localName = varName.GetLocalName();

                    if (prefix != string.Empty)
                    {
                        var namespaceUri = Taxonomy.NamespaceManager.LookupNamespace(prefix);
                        qname = new XmlQualifiedName(localName, namespaceUri);
                    }
                    else
                    {
                        qname = new XmlQualifiedName(varName);
                    }

                    var param = Taxonomy.GetParameterByQname(qname);
                    // Variables that do not name a taxonomy parameter are left unbound here.
                    if (param != null)
                    {
                        variables.Add(new XPath2ExpressionVariable(qname, param.GetValue(informationProvider), false));
                    }
                }
            }

            // Вычислить значение выражения
            return informationProvider.ExpressionFactory.GetExpression(Select, File.FullName)
                                      .EvaluateExpression(
                                          informationProvider.ExpressionContextFactory.GetExpressionContext(
                                              informationProvider.InstanceDocument)
                                        , variables);
        }
    }
}
