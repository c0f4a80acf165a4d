/*
 * Describes a report type node with an id, a name, an NFOTypeId and its period types, plus tree
 * selection and expansion flags. Setting Id, Name or NFOTypeId always raises PropertyChanged, even
 * when the value is the same. IsSelected and IsExpanded notify only on an actual change.
 * ReportPeriodTypes is skipped by XmlSerializer, so it is not part of any XML written for this
 * type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace XbrlConverter.Model
{    
    public class ReportType : INotifyPropertyChanged
    {
        #region Fields
        private string _id;

        private string _nFOTypeId;

        private string _name;

        #endregion Fields

        #region Properties

        [XmlIgnore]
        public IEnumerable<ReportPeriodType> ReportPeriodTypes { get; set; }

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;

                OnPropertyChanged(new PropertyChangedEventArgs("Id"));
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;

                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        public string NFOTypeId
        {
            get
            {
                return _nFOTypeId;
            }

            set
            {
                _nFOTypeId = value;

                OnPropertyChanged(new PropertyChangedEventArgs("NFOTypeId"));
            }
        }

        #endregion Properties

        #region Methods

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; the method is public,
        /// so other code can raise notifications for this object.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // The equality check means that assigning the current value raises no event.
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        private bool isExpanded;

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
                }
            }
        }

        #endregion Methods
    }
}
