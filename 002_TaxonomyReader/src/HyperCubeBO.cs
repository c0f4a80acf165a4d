/*
 * Describes one hypercube with its primary element, dimensions, arc role and target role. It also
 * keeps a private index from fact name to HycElement lists, which AddElementByName fills and
 * GetElementByName reads.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader
{
    [Serializable]
    public class HyperCubeBO
    {
        public string Hypercube_Href { get; set; }
        public string Hypercube_Title { get; set; }
        public string Hypercube_Label { get; set; }
        public string HypercubeDefinedOn { get; set; }
        public string HypercubeDefinedOnHref { get; set; }
        public HycElement HycPrimElement { get; set; }
        public List<HycDimension> Dimensions { get; set; }
        public ContextElement ContextElement { get; set; }
        public ArcRole ArcRole { get; set; }
        public string TargetRole { get; set; }
        public string TargetRoleRef { get; set; }
        public HyperCubeBO HyperCubeRef { get; set; }

        /// <summary>
        /// Created on the first AddElementByName call. Several elements may share a name, so each
        /// key holds a list. The field is not marked NonSerialized, so it travels with the object.
        /// </summary>
        private Dictionary<string, List<HycElement>> _Elements;

        public bool GetElementByName(string name, out List<HycElement> list)
        {
            // Returns false only while nothing has been added yet. After that it returns true even
            // for an unknown name and leaves list null, so callers must also check list.
            list = null;
            if (_Elements == null)
            {
                return false;
            }
            _Elements.TryGetValue(name, out list);
            return true;
        }

        public void AddElementByName(string factName, HycElement elem)
        {
            List<HycElement> list = null;
            if (_Elements == null)
            {
                _Elements = new Dictionary<string, List<HycElement>>();
            }
            if (!_Elements.TryGetValue(factName, out list))
            {
                list = new List<HycElement>();
                _Elements.Add(factName, list);
            }
            list.Add(elem);
        }
    }
}
