/*
 * Caches dimension members per link, then per dimension qname, then per member qname, so a member
 * in a given link and dimension is built once and shared. GetDM either returns the cached member
 * or constructs a DimensionExplicitMember, whose constructor calls GetDM again for each of its
 * children.
 */
using System.Collections.Generic;
using System.Xml;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.Aspect;

namespace XbrlTaxonomyNet.Dimension;

public class DimensionMembersCollection
    {
        private Dictionary<Link, Dictionary<XmlQualifiedName,
            Dictionary<XmlQualifiedName, DimensionMember>>> _dmByLink 
            = new Dictionary<Link, Dictionary<XmlQualifiedName, Dictionary<XmlQualifiedName, DimensionMember>>>();

        public Dictionary<Link, Dictionary<XmlQualifiedName, Dictionary<XmlQualifiedName, DimensionMember>>> DmByLink
        {
            get
            {
                return _dmByLink;
            }
        }

        /// <summary>
        /// If the link lookup fails, res stays null; if the dimension lookup fails, res2 stays null
        /// (short-circuiting keeps its initial null). The branches below create exactly the missing
        /// levels before the new member is stored.
        /// </summary>
        public DimensionMember GetDM(ITaxonomyXBRL taxonomy, Link link,  XmlQualifiedName dimConceptQname, XmlQualifiedName memConceptQname, bool usable)
        {
            Dictionary<XmlQualifiedName, Dictionary<XmlQualifiedName, DimensionMember>> res;
            Dictionary<XmlQualifiedName, DimensionMember> res2 = null;

            if (_dmByLink.TryGetValue(link, out res) && res.TryGetValue(dimConceptQname, out res2) && res2.TryGetValue(memConceptQname, out DimensionMember res3))
            {
                return res3;
            }
            else
            {
                if (res == null)
                {
                    res = new Dictionary<XmlQualifiedName, Dictionary<XmlQualifiedName, DimensionMember>>();
                    res2 = new Dictionary<XmlQualifiedName, DimensionMember>();
                    res.Add(dimConceptQname, res2);
                    _dmByLink.Add(link, res);
                }
                else if (res2 == null)
                {
                    res2 = new Dictionary<XmlQualifiedName, DimensionMember>();
                    res.Add(dimConceptQname, res2);
                }

                // The member is cached only after its constructor returns, so children created
                // during construction are cached before their parent.
                DimensionExplicitMember dm = new DimensionExplicitMember(taxonomy, this, link, dimConceptQname, memConceptQname, usable);
                res2.Add(dm.Qname, dm);
                return dm;
            }
        }

        /// <summary>
        /// Drops every cached level, so later GetDM calls rebuild members from the taxonomy.
        /// </summary>
        public void Clear()
        {
            this.DmByLink.Clear();
        }
    }
