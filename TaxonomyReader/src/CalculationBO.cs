/*
 * Models calculation linkbases as a three-level tree: a CalculationLinkbaseBO holds
 * CalculationLinkBO objects, one per extended link role, and each of those holds root
 * CalculationBO arcs whose Children lists carry the nested summation items. Component-model
 * attributes decide how a CalculationBO appears in a property grid: Category groups the visible
 * properties under one heading, DisplayName sets their captions, and Browsable(false) hides the
 * arc role, element title, children and Show flag. Every class is marked Serializable so the whole
 * tree can go through binary serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TaxonomyReader
{
    [Serializable]
    [Description("Define summation-item relation between two elements")]
    public class CalculationBO
    {
        [Browsable(false)]
        public ArcRole ArcRole { get; set; }

        [Category("Calculation Arc Element")]
        [DisplayName("Href")]
        public string Element_Href { get; set; }

        [Browsable(false)]
        public string Element_Title { get; set; }

        [Category("Calculation Arc Element")]
        [DisplayName("Label")]
        public string Element_Label { get; set; }

        [Browsable(false)]
        public List<CalculationBO> Children { get; set; }

        [Category("Calculation Arc Element")]
        [DisplayName("Title")]
        public string Title { get; set; }

        [Category("Calculation Arc Element")]
        [DisplayName("Order")]
        public double Order { get; set; }

        [Browsable(false)]
        public string Show { get; set; }

        [Category("Calculation Arc Element")]
        [DisplayName("Weight")]
        public double Weight { get; set; }
    }

    [Serializable]
    public class CalculationLinkbaseBO
    {
        public string Href { get; set; }

        public string LinkBaseName { get; set; }

        public List<CalculationLinkBO> CalculationLinks { get; set; }
    }

    [Serializable]
    public class CalculationLinkBO
    {
        public string Href { get; set; }

        public string ExtendedLinkRole { get; set; }

        public List<CalculationBO> Calculations { get; set; }
    }
}
