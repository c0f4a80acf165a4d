/*
 * Describes one taxonomy schema element with the type, period, balance and constraint details read
 * from its declaration. Every property except the raw Type_str string sits under one property-grid
 * category, where Type is captioned Base Type.
 */
using System;
using System.ComponentModel;

namespace TaxonomyReader
{
    [Serializable]
    public class ElementBO
    {
        [Category("Taxonomy Element")]
        public string Name { get; set; }

        [Category("Taxonomy Element")]
        public string Id { get; set; }

        [Category("Taxonomy Element")]
        public bool IsAbstract { get; set; }

        [Category("Taxonomy Element")]
        public XsdSubstitutionGroup SubstitutionGroup { get; set; }

        [Category("Taxonomy Element")]
        [DisplayName("Base Type")]
        public XsdType Type { get; set; }

        [Category("Taxonomy Element")]
        public string Pattern { get; set; }

        [Category("Taxonomy Element")]
        public int Length { get; set; }

        [Category("Taxonomy Element")]
        public string DefinedType { set; get; }

        [Browsable(false)]
        public string Type_str { get; set; }

        [Category("Taxonomy Element")]
        public XsdPeriodType PeriodType { get; set; }

        [Category("Taxonomy Element")]
        public XsdBalance Balance { get; set; }

        [Category("Taxonomy Element")]
        public bool Nillable { get; set; }

        [Category("Taxonomy Element")]
        public string TypedDomainRef { get; set; }

        [Category("Taxonomy Element")]
        public string EnumRole { get; set; }

        [Category("Taxonomy Element")]
        public string Href { get; set; }

        /// <summary>
        /// DefinedType starts as an empty string rather than null, so code reading it before a
        /// value is assigned can call string members on it without a null check.
        /// </summary>
        public ElementBO()
            : base()
        {
            DefinedType = "";
        }
    }
}
