/*
 * Records one dimension of a hypercube with its domains, arc role and typed-dimension references.
 * Because it derives from TaxonomyObject, it also carries Href and the XmlIgnore element links.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TaxonomyReader
{
    [Description("Dimension Domains which are contained in the hypercube")]
    [Serializable]
    public class HycDimension : TaxonomyObject
    {
        public string Initial_Dimension_Href { get; set; }
        public string Dimension_Title { get; set; }
        public string Dimension_Label { get; set; }
        public ArcRole ArcRole { get; set; }
        public List<HycDomain> Domains { get; set; }
        public string TargetRoleRef { get; set; }
        /// <summary>
        /// Object reference to a HyperCubeBO, which in turn lists HycDimension objects in its
        /// Dimensions property.
        /// </summary>
        public HyperCubeBO HyperCubeRef { get; set; }
        public bool IsTyped { get; set; }
        public string TypedDomainRef { get; set; }
        public string TypedDomainRefNmsp { get; set; }
    }
}
