/*
 * A typed-dimension member, identified by the dimension qname plus a free-form Name string instead
 * of a member qname.
 */
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using System.Xml;

namespace XbrlTaxonomyNet.Dimension;

public class DimensionTypedMember : DimensionMember
    {
        public string Name;

        public DimensionTypedMember(XmlQualifiedName dimensionQname, string name) : base(dimensionQname)
        {
            Name = name;
        }
    }
