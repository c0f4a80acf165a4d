/*
 * Unit aspect built from a formula unit rule, in which each multiplyBy entry becomes a
 * MultiplyByAspect holding a measure expression. Value renders an XBRL instance unit element with
 * one measure child per entry. Each measure's text comes from evaluating its expression through
 * the information provider when Value is read. Labels evaluate the same expressions and keep what
 * GetLocalName returns for each. DivideByAspect only stores a measure string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XbrlTaxonomyNet.Aspect
{
    public class AspectUnit : Aspect
    {
        private List<MultiplyByAspect> _multiplyByAspects;
        private List<DivideByAspect> _divideByAspects;

        public override string Name
        {
            get
            {
                return "unit";
            }
        }

        public override XmlNode[] Value
        {
            get
            {
                XmlDocument doc = new XmlDocument();
                // The unit element is created in the 2003 XBRL instance namespace, in a new
                // document on each read; with no multiply-by entries it has no children.
                XmlNode node = doc.CreateNode(XmlNodeType.Element, "unit", "http://www.xbrl.org/2003/instance");
                foreach (MultiplyByAspect mba in MultiplyByAspects)
                {
                    node.AppendChild(mba.GetXmlNode(doc));
                }
                return new XmlNode[] { node };
            }
        }

        public List<MultiplyByAspect> MultiplyByAspects
        {
            get
            {
                return _multiplyByAspects;
            }
            set
            {
                _multiplyByAspects = value;
            }
        }

        public List<DivideByAspect> DivideByAspects
        {
            get
            {
                return _divideByAspects;
            }
            set
            {
                _divideByAspects = value;
            }
        }

        private AspectUnit(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.aspectsAbstractaspectUnit aut)
            : base(taxonomy)
        {
            // Both lists start empty, so Value and Labels can enumerate them even when the rule
            // has no multiplyBy.
            _multiplyByAspects = new List<MultiplyByAspect>();
            _divideByAspects = new List<DivideByAspect>();

            if (aut.multiplyBy != null)
            {
                foreach (XML.xbrl_org_2008_formula.aspectsAbstractaspectUnitMultiplyBy mba in aut.multiplyBy)
                {
                    MultiplyByAspects.Add(new MultiplyByAspect(taxonomy, mba));
                }
            }

            if (aut.divideBy != null)
            {
                throw new NotImplementedException("DivideByAspects");
            }
        }

        public override IList<string> Labels
        {
            get
            {
                // One label per multiply-by entry, in list order, so entries map to labels by
                // position; a measure that evaluates to null yields a null label.
                return (MultiplyByAspects.Any()) ?
                    MultiplyByAspects.Select(a => a.Label).ToList() :
                    base.Labels;
            }
        }

        public static AspectUnit Create(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.aspectsAbstractaspectUnit aut)
        {
            return new AspectUnit(taxonomy, aut);
        }
    }

    public class MultiplyByAspect
    {
        private string measure;
        /// <summary>
        /// Kept so the measure is evaluated on each GetXmlNode or Label call rather than once at
        /// construction.
        /// </summary>
        private IInformationProvider _taxonomy;

        internal string Measure
        {
            get
            {
                return measure;
            }
            set
            {
                measure = value;
            }
        }

        public MultiplyByAspect(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.aspectsAbstractaspectUnitMultiplyBy multiplyByAspect)
        {
            _taxonomy = taxonomy;
            Measure = multiplyByAspect.measure;
        }

        /// <summary>
        /// d must be the document the result will be appended to, because both the element and its
        /// text are created by d.
        /// </summary>
        public XmlNode GetXmlNode(XmlDocument d)
        {
            XmlNode node = d.CreateNode(XmlNodeType.Element, "measure", "http://www.xbrl.org/2003/instance");
            // The stored measure is an expression; its evaluated string becomes the element text
            // and is evaluated again on every call.
            XmlText measureText = d.CreateTextNode(_taxonomy.EvaluateExpression(measure));
            node.AppendChild(measureText);
            return node;
        }

        public string Label
        {
            get
            {
                string measure1 = _taxonomy.EvaluateExpression(measure);
                // This guard keeps a null evaluation away from GetLocalName.
                if (measure1 == null)
                {
                    return null;
                }

                return Utilities.MyExtensions.GetLocalName(measure1);
            }
        }
    }

    public class DivideByAspect
    {
        private string measure;

        internal string Measure
        {
            get
            {
                return measure;
            }
            set
            {
                measure = value;
            }
        }

        public DivideByAspect(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.aspectsAbstractaspectUnitDivideBy divideByAspect)
        {
            Measure = divideByAspect.measure;
        }
    }
}
