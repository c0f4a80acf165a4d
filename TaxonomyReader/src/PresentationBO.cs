/*
 * Models presentation linkbases as a tree: PresentationLinkbaseBO holds one PresentationLinkBO per
 * extended link role, and each of those holds root PresentationBO arcs whose Children carry the
 * nested parent-child hierarchy. PresentationBO inherits Href and element references from
 * TaxonomyObject, and its attributes decide how it shows in a property grid, with the schema path
 * under its own category and the arc role, element title, children and Show flag hidden.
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
        public ArcRole ArcRole { set; get; }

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

        /// <summary>
        /// Holds label objects rather than text, beside the PreferredLabelRole and PreferredLabel
        /// strings.
        /// </summary>
        [Category("Presentation Arc Element")]
        [DisplayName("Labels Availabe")]
        public List<LabelBO> PresentationLabel { get; set; }

        [Category("Presentation Arc Element")]
        [DisplayName("Preferred Label")]
        public string PreferredLabel { get; set; }

        /// <summary>
        /// Has no component-model attributes, so a property grid lists it under its default
        /// category.
        /// </summary>
        public string Label { get; set; }
    }

    [Serializable]
    public class PresentationLinkbaseBO
    {
        public string Href { get; set; }

        public string LinkBaseName { get; set; }

        [Browsable(false)]
        public List<PresentationLinkBO> PresentationLinks { get; set; }
    }

    [Serializable]
    public class PresentationLinkBO
    {
        public string Href { get; set; }

        public string ExtendedLinkRole { get; set; }

        [Browsable(false)]
        public List<PresentationBO> Presentations { get; set; }
    }
}
