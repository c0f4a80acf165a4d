/*
 * Represents one taxonomy dimension with its AxisMember list and a paginator that shows the
 * members a page at a time. The dimension definition is stored as a copy whose Domains list is
 * empty. Domain data therefore lives in the members held here, not in that copy.
 */
using System.Collections.Generic;
using TaxonomyReader;

namespace XbrlConverter.Model
{
    public class DimensionAxis : AxisBase
    {
        public readonly HycDimensionExt Dimension;
        private ListPaginator<AxisMember> membersPaginator;
        private List<AxisMember> members;

        public string Name { get; set; }
        public string Href { get; set; }
        public ListPaginator<AxisMember> MembersPage => membersPaginator;
        /// <summary>
        /// Each assignment builds a new paginator over the assigned list, while adding to the list
        /// in place keeps the existing paginator. MembersPage raises no change notification of its
        /// own.
        /// </summary>
        public List<AxisMember> Members
        {
            get => members;
            set
            {
                SetProperty(ref members, value);
                membersPaginator = new ListPaginator<AxisMember>(members);
            }
        }

        public DimensionAxis(HycDimensionExt dimension)
        {
            // Assigning through the setter also creates the paginator before Dimension is set.
            Members = new List<AxisMember>();
            Dimension = CopyDimensionWithoutDomains(dimension);
        }

        public override bool HasSelectedMembers()
        {
            // Only members are searched, and the axis's own IsSelected is not considered. An empty
            // Members list returns false.
            bool found = false;
            foreach (AxisMember d in Members)
            {
                found = d.HasSelectedMembers();
                if (found)
                    break;
            }

            return found;
        }

        public HycDimensionExt CopyDimensionWithoutDomains(HycDimensionExt dimension)
        {
            // Every listed field is carried over except Domains, which starts as a new empty list.
            HycDimensionExt result = new HycDimensionExt {
                Qname = dimension.Qname,
                Href = dimension.Href,
                Dimension_Label = dimension.Dimension_Label,
                Dimension_Title = dimension.Dimension_Title,
                TargetRoleRef = dimension.TargetRoleRef,
                HyperCubeRef = dimension.HyperCubeRef,
                TypedDomainRef = dimension.TypedDomainRef,
                TypedDomainRefNmsp = dimension.TypedDomainRefNmsp,
                ArcRole = dimension.ArcRole,
                IsTyped = dimension.IsTyped,
                Domains = new List<HycDomain>(),
                Element = dimension.Element,
                XSD_OfElement = dimension.XSD_OfElement
            };

            return result;
        }
    }
}
