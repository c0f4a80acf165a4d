/*
 * Models one formula aspect (concept, entity identifier, period, unit or dimension) as a name, an
 * XML value and a list of display labels. The static Create checks the runtime type of a parsed
 * formula aspect and hands it to the matching subclass factory. Dimensions go through
 * AspectDimension.Create, which splits them again into explicit and typed ones. Every instance
 * keeps the information provider passed to its constructor, and subclasses use it to reach the
 * taxonomy for labels and to evaluate expressions.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XbrlTaxonomyNet.Aspect
{
    /// <summary>
    /// Для описания аспектов.
    /// </summary>
    public class Aspect
    {
        /// <summary>
        /// Название аспекта.
        /// </summary>
        public virtual string Name { get; }

        /// <summary>
        /// Null unless a subclass overrides it, because the auto-property has no setter.
        /// </summary>
        public virtual XmlNode[] Value { get; }

        /// <summary>
        /// The default is a new empty list on each read, so a caller may add to it without changing
        /// any other result.
        /// </summary>
        public virtual IList<string> Labels
        {
            get
            {
                return new List<string>();
            }
        }

        public virtual IInformationProvider Taxonomy { get; private set; }

        /// <summary>
        /// Table node the aspect value was made for, when it was made for one.
        /// </summary>
        public IParentChild ParentNode { get; protected set; }

        /// <summary>
        /// Создает новый экземпляр класса с параметрами по умолчанию.
        /// </summary>
        protected Aspect(IInformationProvider taxonomy)
        {
            Taxonomy = taxonomy;
        }

        public static Aspect Create(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.abstractaspecttype aspect)
        {
            Aspect ret = null;

            if (aspect is XML.xbrl_org_2008_formula.aspectsAbstractaspectConcept)
            {
                ret = AspectConcept.Create(taxonomy, (XML.xbrl_org_2008_formula.aspectsAbstractaspectConcept)aspect);
            }
            else if (aspect is XML.xbrl_org_2008_formula.aspectsAbstractaspectEntityIdentifier)
            {
                ret = AspectEntityIdentifier.Create(taxonomy, (XML.xbrl_org_2008_formula.aspectsAbstractaspectEntityIdentifier)aspect);
            }
            else if (aspect is XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriod)
            {
                ret = AspectPeriod.Create(taxonomy, (XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriod)aspect);
            }
            else if (aspect is XML.xbrl_org_2008_formula.aspectsAbstractaspectUnit)
            {
                ret = AspectUnit.Create(taxonomy, (XML.xbrl_org_2008_formula.aspectsAbstractaspectUnit)aspect);
            }
            else if (aspect is XML.xbrl_org_2008_formula.abstractdimensionaspecttype)
            {
                ret = AspectDimension.Create(taxonomy, (XML.xbrl_org_2008_formula.abstractdimensionaspecttype)aspect);
            }
            else
            {
                throw new NotImplementedException(aspect.GetType().ToString());
            }

            return ret;
        }
    }
}
