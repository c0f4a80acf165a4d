/*
 * Bindable model of one axis and its observable list of members, raising property-change notices
 * so a view can follow the list and whether it is empty. Replacing the Members collection moves
 * the CollectionChanged handler from the old list to the new one and announces both Members and
 * IsEmpty. After that, every add or remove on the current list announces IsEmpty again.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using TaxonomyReader;
using System.Collections.Specialized;


namespace XBRLConverter.Model
{
    public class AxisWithMembers : INotifyPropertyChanged
    {
        private ObservableCollection<Member> _members;
        public HycDimension Axis { get; set; }

        public string DisplayName { get; set; }
        public ObservableCollection<Member> Members
        {
            get
            {
                return _members;
            }
            set{
                // Unhooking the old list stops it from raising IsEmpty here after it is replaced,
                // and stops it from keeping this object alive.
                if(_members!=null)
                    _members.CollectionChanged-=_members_CollectionChanged;
                _members = value;
                if (_members != null)
                    _members.CollectionChanged += _members_CollectionChanged;
                OnPropertyChanged(new PropertyChangedEventArgs("Members"));
                OnPropertyChanged(new PropertyChangedEventArgs("IsEmpty"));
            }
        }

        void _members_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("IsEmpty"));
            
        }
        public string TypedDomainRef { get; set; }
        public string TypedDomainRefNmsp { get; set; }
        public string AxisNamespace { get; set; }

        public string AxisName { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public bool IsEmpty
        {
            get
            {
                // Throws if Members has never been set, because the field starts as null.
                return Members.Count() == 0;
            }
        }

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Nothing is raised when no handler is attached.
            if (PropertyChanged != null) PropertyChanged(this, e);

        }

        
    }

    public class Member
    {
        public string Name { get; set; }
    }
}
