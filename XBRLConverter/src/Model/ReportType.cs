/*
 * Describes a kind of report by Id, Name and NFOTypeId. Each of these raises PropertyChanged on
 * every assignment, even when the value is unchanged. The period types that belong to the report
 * are held in ReportPeriodTypes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace XBRLConverter.Model
{
    public class ReportType : INotifyPropertyChanged
    {
        /// <summary>
        /// Excluded from XML serialization, so a deserialized instance has this null until it is
        /// assigned.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<ReportPeriodType> ReportPeriodTypes { get; set; }
        private string _id;
        private string _nFOTypeId;
        private string _name;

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

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends this object as the sender with the given arguments; nothing happens when no one is
        /// subscribed.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
