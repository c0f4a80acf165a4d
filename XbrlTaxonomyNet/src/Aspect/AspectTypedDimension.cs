/*
 * Typed dimension aspect that is either omitted or given by a literal XML element or an XPath
 * string. Built from formula XML, it takes its state from the runtime type of the item; the public
 * constructors take the flags and values directly, with an optional table node for label roles.
 * Value returns the literal element itself as the only node. Labels appends the element's first
 * child value to each dimension label.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XbrlTaxonomyNet.Aspect
{
    public class AspectTypedDimension : AspectDimension
    {
        public bool Omit { get; private set; }

        /// <summary>
        /// Value. Значение измерения. (Value XOr Xpath)
        /// </summary>
        public XmlElement XmlElementValue { get; private set; }

        /// <summary>
        /// Xpath. Значение измерения. (Value XOr Xpath)
        /// </summary>
        public string Xpath { get; private set; }

        public override XmlNode[] Value
        {
            get
            {
                if (Omit)
                {
                    return null;
                }

                if (XmlElementValue != null)
                {
                    // The element is the stored instance, not a copy, so any change a caller makes
                    // to it also shows up here.
                    return new XmlNode[] { XmlElementValue };
                }
                else if (Xpath != null && !Xpath.Equals(string.Empty))
                {
                    throw new NotImplementedException("SMAspectExplicitDimension QnameExpression");
                }
                else
                {
                    return null;
                }
            }
        }

        public override IList<string> Labels
        {
            get
            {
                if (Dimension != null)
                {
                    IConcept element = Taxonomy.Taxonomy.GetConceptByQname(Dimension);
                    // Read through the inherited role choice: TargetRole, which these constructors
                    // never set, and otherwise ParentNode.
                    IList<string> label = GetConceptLabels(element.href);
                    if (!Omit && XmlElementValue != null)
                    {
                        // Example: dimension label "Code" and element <v>42</v> give "Code - 42".
                        List<string> newList = new List<string>();

                        foreach (string item in label)
                        {
                            // Assumes the literal element has a first child; an XPath-only
                            // value keeps the plain labels.
                            newList.Add(item + " - " + XmlElementValue.FirstChild.Value);
                        }

                        label = newList;
                    }
                    return label;
                }
                else
                {
                    return base.Labels;
                }
            }
        }

        protected AspectTypedDimension(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.typedDimension aspect)
            : base(taxonomy, aspect)
        {
            // An omit item sets Omit, an XmlElement becomes the literal value and a string becomes
            // the XPath. Any other item leaves the aspect not omitted and without a value.
            if (aspect.Item is XML.xbrl_org_2008_formula.typedDimensionOmit)
            {
                Omit = true;
            }
            else if (aspect.Item is XmlElement)
            {
                Omit = false;
                XmlElementValue = (XmlElement)aspect.Item;
            }
            else if (aspect.Item is string)
            {
                Omit = false;
                Xpath = (string)aspect.Item;
            }
        }

        public AspectTypedDimension(IInformationProvider taxonomy, XmlQualifiedName dimension, bool omit, XmlElement xmlElementValue, string xpathExpression)
            : base(taxonomy, dimension)
        {
            Omit = omit;
            // When the dimension is omitted, the element and the XPath are ignored; otherwise both
            // are stored as given.
            if (!omit)
            {
                XmlElementValue = xmlElementValue;
                Xpath = xpathExpression;
            }
        }

        public AspectTypedDimension(IInformationProvider taxonomy, XmlQualifiedName dimension, bool omit, XmlElement xmlElementValue, string xpathExpression, IParentChild parentNode)
            : this(taxonomy, dimension, omit, xmlElementValue, xpathExpression)
        {
            // The table node only steers which link role the labels are read from.
            ParentNode = parentNode;
        }

        public static AspectTypedDimension Create(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.typedDimension aspect)
        {
            return new AspectTypedDimension(taxonomy, aspect);
        }
    }
}
