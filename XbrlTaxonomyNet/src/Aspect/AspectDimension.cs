/*
 * Base for dimension aspects: it holds the dimension QName, which also serves as the aspect name,
 * and chooses the link role used for labels. Create sends explicit and typed formula dimensions to
 * their own factories and rejects any other type with an ArgumentException. Subclasses call
 * GetConceptLabels, so dimension labels and member labels share one role choice.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XbrlTaxonomyNet.Aspect
{
    public class AspectDimension : Aspect
    {
        public override string Name { get { return Dimension.ToString(); } }


        public override IList<string> Labels
        {
            get
            {
                if (Dimension != null)
                {
                    IConcept element = Taxonomy.Taxonomy.GetConceptByQname(Dimension);
                    return Taxonomy.Taxonomy.GetConceptLabelByHref(element.href);
                }
                else
                {
                    return base.Labels;
                }
            }
        }

        /// <summary>
        /// Dimension.
        /// </summary>
        public XmlQualifiedName Dimension { get; private set; }

        /// <summary>
        /// Link role whose labels name the dimension and member; null uses the link above ParentNode.
        /// </summary>
        public string TargetRole { get; protected set; }

        /// <summary>
        /// TargetRole wins when it is set. Otherwise ParentNode is passed, and ParentNode stays
        /// null for aspects built from formula XML.
        /// </summary>
        protected IList<string> GetConceptLabels(string href)
        {
            return TargetRole != null ? Taxonomy.Taxonomy.GetConceptLabelByHrefForRole(href, TargetRole) :
                Taxonomy.Taxonomy.GetConceptLabelByHrefForRole(href, ParentNode);
        }

        /// <summary>
        /// Builds from a bare QName, as the public subclass constructors do; the next constructor
        /// reads the QName from the parsed aspect's dimension attribute instead.
        /// </summary>
        protected AspectDimension(IInformationProvider taxonomy, XmlQualifiedName dimension)
            : base(taxonomy)
        {
            Dimension = dimension;
        }

        protected AspectDimension(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.abstractdimensionaspecttype aspect)
            : base(taxonomy)
        {
            Dimension = aspect.dimension;
        }


        public static AspectDimension Create(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.abstractdimensionaspecttype aspect)
        {
            if (aspect is XML.xbrl_org_2008_formula.explicitDimension)
            {
                return AspectExplicitDimension.Create(taxonomy, (XML.xbrl_org_2008_formula.explicitDimension)aspect);
            }
            else if (aspect is XML.xbrl_org_2008_formula.typedDimension)
            {
                return AspectTypedDimension.Create(taxonomy, (XML.xbrl_org_2008_formula.typedDimension)aspect);
            }

            throw new ArgumentException($"Некорректный тип {aspect.GetType()}");
        }
    }
}
