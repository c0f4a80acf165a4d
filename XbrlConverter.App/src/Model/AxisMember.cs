/*
 * Represents one dimension member as a node in a tree, with child members in Members and an
 * optional ParentMember. Each member keeps the DimensionAxis it came from. It also holds its own
 * HycDomain built from the given one, so later changes to the source domain object do not reach
 * it. Typed members use their label as their Id.
 */
using System.Collections.ObjectModel;
using XbrlConverter.Enums;
using TaxonomyReader;

namespace XbrlConverter.Model
{
    public class AxisMember : AxisBase
    {
        private readonly DimensionAxis _sourceAxis;
        public readonly TaxonomyReader.HycDomain Domain;

        public AxisMember ParentMember { get; set; }
        public bool IsNew { get; set; }
        public bool IsGlobalRename { get; set; }

        public override string Label
        {
            get => _label;
            set
            {
                if (_label != value)
                {
                    _label = value;
                    // For a typed member the Id follows the label, so renaming a typed member also
                    // changes its identifier.
                    if (this.IsTyped)
                    {
                        this.Id = value;
                    }
                    OnPropertyChanged(nameof(Label));
                }
            }
        }
        public ObservableCollection<AxisMember> Members { get; set; }

        public AxisMember(DimensionAxis source, TaxonomyReader.HycDomain domain)
        {
            _sourceAxis = source;
            Domain = CopyHycDomain(domain);
            // IsTyped is taken from the domain here, so the Label rule above applies to every
            // label assigned after construction.
            this.IsTyped = domain.IsTyped;
            Members = new ObservableCollection<AxisMember>();
        }

        public DimensionAxis GetAxis()
        {
            return _sourceAxis;
        }

        public override bool HasSelectedMembers()
        {
            // The search is depth-first: the member itself counts first, then each child subtree,
            // stopping at the first hit. An unselected leaf returns false.
            bool found = IsSelected;
            if (found)
                return found;

            foreach (var member in Members)
            {
                found = member.HasSelectedMembers();
                if (found)
                    break;
            }

            return found;
        }

        /// <summary>
        /// Builds a typed domain whose display name, title and label all equal the given id. Href
        /// and the other fields stay unset.
        /// </summary>
        public static HycDomain GetNewTypeHycDomain(string id)
        {
            return new HycDomain {
                IsTyped = true,
                DisplayName = id,
                Domain_Title = id,
                Domain_Label = id,
            };
        }

        public static HycDomain CopyHycDomain(HycDomain domain)
        {
            HycDomain result = new HycDomain();
            // For a typed domain every text field is filled from DisplayName, including Href and
            // Initial_Domain_Href. With DisplayName "X", the copy has Href "X" and Domain_Title
            // "X". An explicit domain has each field copied as it is.
            if (domain.IsTyped)
            {
                result.DisplayName = domain.DisplayName;
                result.Href = domain.DisplayName;
                result.Initial_Domain_Href = domain.DisplayName;
                result.Domain_Title = domain.DisplayName;
                result.Domain_Label = domain.DisplayName;
                result.ArcRole = domain.ArcRole;
                result.IsTyped = domain.IsTyped;
            }
            else
            {
                result.DisplayName = domain.DisplayName;
                result.Href = domain.Href;
                result.Initial_Domain_Href = domain.Initial_Domain_Href;
                result.Domain_Title = domain.Domain_Title;
                result.Domain_Label = domain.Domain_Label;
                result.ArcRole = domain.ArcRole;
                result.IsTyped = domain.IsTyped;
            }

            return result;
        }
    }
}
