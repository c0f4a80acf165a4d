/*
 * Holds one calculation arc node with its weight and order, and nests further nodes through
 * Children to form a tree. The Category and DisplayName attributes group and label properties in a
 * property grid, and Browsable(false) hides the others from it.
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

        /// <summary>
        /// Each child is another CalculationBO, so the tree can nest to any depth.
        /// </summary>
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
}
