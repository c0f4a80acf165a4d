/*
 * Reads a general variable's select expression and bind-as-sequence flag from a taxonomy resource,
 * and reports which other variables that expression refers to. The constructor throws
 * ArgumentException when the resource is not a generalVariable, and a missing select becomes an
 * empty string. Dependencies are computed on first access and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlAssertionNet
{
    public sealed class GeneralVariable : Variable
    {
        private readonly bool bindAsSequence;
        private readonly string select;

        private bool? isDependOnVariables;
        private ISet<XmlQualifiedName> dependOnVariables;

        public GeneralVariable(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
            generalVariable variableObject = resource.ElementObject as generalVariable;
            if (variableObject != null)
            {
                bindAsSequence = variableObject.bindAsSequence;
                if (variableObject.select == null)
                    select = "";
                else
                    select = variableObject.select;
            }
            else
                throw new ArgumentException();
        }

        public string Select => select;
        public bool IsBindAsSequence => bindAsSequence;
        public override bool IsDependOnVariables
        {
            get
            {
                if (!isDependOnVariables.HasValue)
                    isDependOnVariables = DependOnVariables.Any();
                return isDependOnVariables.Value;
            }
        }

        public override ISet<XmlQualifiedName> DependOnVariables
        {
            get
            {
                // Parsed once from the select text using the taxonomy's namespace manager;
                // IsDependOnVariables reuses this set and is true when it has any entry.
                if (dependOnVariables == null)
                    dependOnVariables = Utils.GetVaribles(Taxonomy.NamespaceManager, Select);
                return dependOnVariables;
            }
        }
    }
}
