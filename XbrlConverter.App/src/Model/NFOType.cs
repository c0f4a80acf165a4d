using System.Collections.Generic;
using System.ComponentModel;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Institution type of the entry-point tree: Id is "NFOType_NFOTypeRus", the children are its
    /// report types.
    /// </summary>
    public class NFOType : INotifyPropertyChanged
    {
        private bool isExpanded;
        private bool isSelected;

        public string Id { get; set; }

        public string Name { get; set; }

        public IEnumerable<ReportType> ReportTypes { get; set; }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
