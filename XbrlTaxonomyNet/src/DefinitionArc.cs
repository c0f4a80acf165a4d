/*
 * Extends Arc with the definition-arc attributes, namely the context element, target role, closed
 * and usable. These are copied from the linkbase arc once at construction and have private
 * setters, so they stay as read.
 */
using System;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;

namespace XbrlTaxonomyNet
{
    /// <summary>
    /// Положение об организации связи
    /// </summary>
    public class DefinitionArc : Arc
    {
        public contextElementType contextElementType { get; private set; }

        public String targetRole { get; private set; }

        public Boolean closed { get; private set; }

        public Boolean usable { get; private set; }

        public DefinitionArc(TaxonomyXBRL taxonomy, definitionArc arc) : base(taxonomy, arc)
        {
            contextElementType = arc.contextElement;
            targetRole = arc.targetRole;
            closed = arc.closed;
            usable = arc.usable;
        }
    }
}
