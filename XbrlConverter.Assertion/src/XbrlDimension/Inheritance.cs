/*
 * Relationship record that ties a primary item and a hypercube to a list of inherited primary
 * items. The constructor creates only that list, empty, so PrimaryItem and Hypercube remain null
 * until they are set.
 */
using System.Collections.Generic;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
namespace XbrlConverter.Assertion.XbrlDimension
{
    public class Inheritance : DRSRelationship
    {
        private Concept primaryItem;
        private List<Concept> primaryItemsInherited;

        private Hypercube hypercube;

        public Concept PrimaryItem
        {
            get { return primaryItem; }
            set { primaryItem = value; }
        }

        public List<Concept> PrimaryItemsInherited
        {
            get { return primaryItemsInherited; }
            set { primaryItemsInherited = value; }
        }

        public Hypercube Hypercube
        {
            get { return hypercube; }
            set { hypercube = value; }
        }

        public Inheritance() 
        {
            primaryItemsInherited = new List<Concept>();
        }
    }
}
