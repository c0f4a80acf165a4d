/*
 * Groups the parts of one dimensional relationship set: its role, its consecutive relationship
 * sets and the arcs it contains. The constructor creates both collections empty, and the role
 * stays null until assigned.
 */
using System.Collections.Generic;

using XbrlConverter.Assertion.Linkbase;
namespace XbrlConverter.Assertion.XbrlDimension
{
    public class DimensionalRelationshipSet
    {
        private string drsRole;

        private List<ConsecutiveRelationshipsSet> consecutiveRelationshipsSets;

        /// <summary>
        /// Because this is a HashSet, adding an arc that is already present under Arc's equality
        /// leaves the set unchanged.
        /// </summary>
        private HashSet<Arc> arcRelationshipSet;

        public DimensionalRelationshipSet()
        {
            this.consecutiveRelationshipsSets = new List<ConsecutiveRelationshipsSet>();
            this.arcRelationshipSet = new HashSet<Arc>();
        }

        /**
         * @return the role attribute of the DRS.
         */
        public virtual string DRSRole
        {
            get { return this.drsRole; }
            set { this.drsRole = value; }
        }
        public List<ConsecutiveRelationshipsSet> ConsecutiveRelationshipsSets
        {
            get { return consecutiveRelationshipsSets; }
            set { consecutiveRelationshipsSets = value; }
        }

        public HashSet<Arc> ArcRelationshipSet
        {
            get { return arcRelationshipSet; }
            set { arcRelationshipSet = value; }
        }
    }
}
