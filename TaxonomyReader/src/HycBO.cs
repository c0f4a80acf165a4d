/*
 * Models the dimensional structure of a definition linkbase. A HyperCubeBO ties a primary
 * HycElement to its HycDimension list, and each dimension owns a tree of HycDomain members linked
 * down through ChildDomains and up through ParentDomain. Dimensions and hypercubes can point to
 * other hypercubes through TargetRoleRef and HyperCubeRef, and the three element-bearing types
 * share Href and element references through TaxonomyObject. HyperCubeBO also keeps a per-name
 * index of elements, filled by AddElementByName and read by GetElementByName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TaxonomyReader
{
    [Serializable]
    [Description("Dimension Domains which are contained in the hypercube")]
    public class HycDimension : TaxonomyObject
    {
        public string Initial_Dimension_Href { get; set; }

        public string Dimension_Title { get; set; }

        public string Dimension_Label { get; set; }

        public ArcRole ArcRole { get; set; }

        public List<HycDomain> Domains { get; set; }

        public string TargetRoleRef { get; set; }

        public HyperCubeBO HyperCubeRef { get; set; }

        public bool IsTyped { get; set; }

        public string TypedDomainRef { get; set; }

        public string TypedDomainRefNmsp { get; set; }
    }

    [Serializable]
    public class HycDomain : TaxonomyObject
    {
        public string Initial_Domain_Href { get; set; }

        public string Domain_Title { get; set; }

        public string Domain_Label { get; set; }

        public ArcRole ArcRole { get; set; }

        public List<HycDomain> ChildDomains { get; set; }

        /// <summary>
        /// Back link to the domain whose ChildDomains holds this one, so the tree can be walked
        /// upward.
        /// </summary>
        public HycDomain ParentDomain { get; set; }

        public string DisplayName { get; set; }

        public bool IsTyped { get; set; }

        public bool IsSelected { get; set; }

        public string OldName { set; get; }

        public bool IsGlobal { get; set; }
    }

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

    [Serializable]
    public class HyperCubeBO
    {
        /// <summary>
        /// Maps a fact name to its elements; it stays null until the first AddElementByName call.
        /// </summary>
        private Dictionary<string, List<HycElement>> _Elements;

        public string Hypercube_Href { get; set; }

        public string Hypercube_Title { get; set; }

        public string Hypercube_Label { get; set; }

        public string HypercubeDefinedOn { get; set; }

        public string HypercubeDefinedOnHref { get; set; }

        public HycElement HycPrimElement { get; set; }

        public List<HycDimension> Dimensions { set; get; }

        public ContextElement ContextElement { get; set; }

        public ArcRole ArcRole { set; get; }

        public string TargetRole { set; get; }

        public string TargetRoleRef { set; get; }

        public HyperCubeBO HyperCubeRef { get; set; }

        /// <summary>
        /// Returns false only while nothing has been added; after that it returns true even for an
        /// unknown name, with list set to null, so callers must check list as well as the result.
        /// </summary>
        public bool GetElementByName(string name, out List<HycElement> list)
        {
            list = null;

            if (_Elements == null) return false;

            _Elements.TryGetValue(name, out list);

            return true;
        }

        /// <summary>
        /// Appends to the list for factName, creating that list on first use, so one name can
        /// collect several elements and repeated elements are kept.
        /// </summary>
        public void AddElementByName(string factName, HycElement elem)
        {
            List<HycElement> _list = null;

            if (_Elements == null)
            {
                _Elements = new Dictionary<string, List<HycElement>>();
            }

            if (!_Elements.TryGetValue(factName, out _list))
            {
                _list = new List<HycElement>();

                _Elements.Add(factName, _list);
            }

            _list.Add(elem);
        }
    }
}
