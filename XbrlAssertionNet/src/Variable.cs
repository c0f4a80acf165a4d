using log4net;
using System;
using System.Collections.Generic;
using XbrlAssertionNet.Log;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using Utils = XbrlAssertionNet.Utilities.Utils;

namespace XbrlAssertionNet
{
    /// <summary> Модель элемента &lt;general-variable&gt;, &lt;fact-variable&gt;
    ///
    /// Переменные в формулах доступны по имени вида {URI_пространства_имен}локальное_имя
    ///    
    /// https://specifications.xbrl.org/work-product-index-formula-general-variable.html </summary>
    public abstract class Variable : FormulaResource
    {
        private readonly System.Xml.XmlQualifiedName name;
        private readonly Link link;
        private readonly Arc arc;
        private VariableSet? variableSet;

        /// <summary>Можно ли вычислить переменную отдельно без зависимости от других переменных 
        ///
        /// (false), либо переменная содержит выражения/фильтры, зависимые от других переменных (true) </summary>
        public abstract bool IsDependOnVariables { get; }

        /// <summary>Коллекция имен переменных, от которых зависит данная переменная. 
        ///    
        /// Может быть null, если переменная не зависит ни от каких других переменных. </summary>
        public abstract ISet<System.Xml.XmlQualifiedName>? DependOnVariables { get; }


        protected Variable(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, Link link,
            IParentChild parent) : base(taxonomy, resource, parent)
        {
            this.link = link;
            this.arc = arc;

          
            // The variable name is read from the arc rather than the resource; an arc that is not
            // a variableArc is rejected.
            if (arc.ElementObject is XbrlTaxonomyNet.XML.xbrl_org_2008_variable.variableArc variableArc)
            {
                // A name without a colon becomes a qualified name with no namespace.
                if (variableArc.name.Split(":").Length == 1)
                {
                    name = new System.Xml.XmlQualifiedName(variableArc.name);
                }
                else
                {
                    // When the prefix is not declared in the taxonomy, the prefix itself becomes
                    // the namespace, so "p:x" with p unknown becomes {p}x and will not match a
                    // name built from the declared namespace.
                    string prefix = XbrlAssertionNet.Utilities.Utils.GetPrefix(variableArc.name);
                    string ns = taxonomy.NamespaceManager.LookupNamespace(prefix);
                    if (String.IsNullOrEmpty(ns))
                    {
                        ns = prefix;
                    }
                    System.Xml.XmlQualifiedName name = new System.Xml.XmlQualifiedName(XbrlAssertionNet.Utilities.Utils.GetLocalName(variableArc.name), ns);
                    this.name = name;
                }
            }
            else
            {
                throw new ArgumentException();
            }

            // Looked up from the parent chain; it may stay null, as the property type allows.
            variableSet = Utils.GetParentOfType<VariableSet>(parent);
        }
        
        /// <summary>Фабричный метод создания инстанса Variable </summary>
        public static Variable CreateVariable(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, Link link,
         IParentChild parent)
        {
            // Only generalVariable and factVariable resources are accepted; anything else throws.
            if (resource.ElementObject is XbrlTaxonomyNet.XML.xbrl_org_2008_variable.generalVariable)
            {
                return new GeneralVariable(taxonomy, resource, arc, link, parent);
            }
            
            if (resource.ElementObject is XbrlTaxonomyNet.XML.xbrl_org_2008_variable.factVariable)
            {
                return new FactVariable(taxonomy, resource, arc, link, parent);
            }

            throw new ArgumentException();
        }
        
        /// <summary> Имя переменной, задается в атрибуте @name элемента &lt;link:arc&gt;
        ///    
        /// Переменные в формулах доступны по имени вида {URI_пространства_имен}локальное_имя</summary>
        public System.Xml.XmlQualifiedName Name
        {
            // This is the key under which ValueAssertion stores and looks up the variable's bound
            // facts, so two variables resolving to the same name collide there.
            get => name;
        }
        
        /// <summary> Элемент &lt;link:linkbase&gt;, являющийся родителем данного ресурса </summary>
        public Link Link
        {
            get => link;
        }

        public Arc Arc
        {
            get => arc;
        }

        public VariableSet? VariableSet
        {
            get => variableSet;
        }
    }
}
