/*
 * Node of a presentation tree: each object places an element in the tree, with Children holding
 * further nodes and Order holding a numeric value for the arc. It carries the preferred label role
 * and the available labels, and it inherits Href and element links from TaxonomyObject. Category
 * and DisplayName attributes lay out the properties in a property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TaxonomyReader
{
    [Serializable]
    [Description("Define parent-child relation between two elements")]
    public class PresentationBO : TaxonomyObject
    {
        [Browsable(false)]
        public ArcRole ArcRole { get; set; }

        [Category("Presentation Arc Element Schema Path")]
        [DisplayName("Href Schema Path")]
        public string Element_Href_Schema_Path { get; set; }

        [Browsable(false)]
        public string Element_Title { get; set; }

        [Category("Presentation Arc Element")]
        [DisplayName("Label")]
        public string Element_Label { get; set; }

        [Browsable(false)]
        public List<PresentationBO> Children { get; set; }

        [Category("Presentation Arc Element")]
        [DisplayName("Title")]
        public string Title { get; set; }

        [Category("Presentation Arc Element")]
        [DisplayName("Order")]
        public double Order { get; set; }

        [Browsable(false)]
        public string Show { get; set; }

        [Category("Presentation Arc Element")]
        [DisplayName("Label Role")]
        public string PreferredLabelRole { get; set; }

        [Category("Presentation Arc Element")]
        [DisplayName("Labels Availabe")]
        public List<LabelBO> PresentationLabel { get; set; }

        [Category("Presentation Arc Element")]
        [DisplayName("Preferred Label")]
        public string PreferredLabel { get; set; }
        /// <summary>
        /// This property has no grid attributes, so a property grid shows it under its default
        /// category.
        /// </summary>
        public string Label { get; set; }
    }
}
