/*
 * Node of the primary element tree on which a hypercube is defined, with order, use and label
 * text. Children nests further nodes and is hidden from property grids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TaxonomyReader
{
    [Serializable]
    [Description("Primary element on which hypercube is defined in DefinitionLinkbase")]
    public class HycElement : TaxonomyObject
    {
        public string Id_Title { get; set; }
        public string Id_Label { get; set; }
        public string Use { get; set; }
        public double Order { get; set; }
        [Browsable(false)]
        public List<HycElement> Children { get; set; }
        public string Label { get; set; }
    }
}
