/*
 * Describes one schema element: its name and id, abstract and nillable flags, substitution group,
 * type, period type, balance and related references. The Category and DisplayName attributes group
 * and label its properties in a property grid. The constructor sets DefinedType to an empty
 * string, so it starts out non-null.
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
        public string DefinedType { get; set; }

        /// <summary>
        /// Browsable(false) hides this property from the property grid, unlike the other properties
        /// here.
        /// </summary>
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

        public ElementBO()
        {
            DefinedType = "";
        }
    }
}
