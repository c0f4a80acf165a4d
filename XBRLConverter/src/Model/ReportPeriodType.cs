/*
 * Describes a kind of reporting period, identified by Id and Name, with its entry points and the
 * periods of that kind. Id and Name raise PropertyChanged on every assignment, even when the value
 * is unchanged, while the other properties raise nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace XBRLConverter.Model
{
    public class ReportPeriodType : INotifyPropertyChanged
    {

        private string _id;
        private string _name;
        private EntryPoint _entryPoint;
        private List<EntryPoint> _odsEntryPoints;

        public List<EntryPoint> OdsEntryPoints
        {
            get => _odsEntryPoints;
            set => _odsEntryPoints = value;
        }

        /// <summary>
        /// Left out of XML serialization, so a deserialized instance has no periods until they are
        /// assigned.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<ReportPeriod> ReportPeriodes { get; set; }

        /// <summary>
        /// ReportPeriod.StartDate reads the ending of this Id (#w, #d, #r or #s) to decide how its
        /// dates follow each other.
        /// </summary>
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
        public EntryPoint EntryPoint
        {
            get => _entryPoint;
            set => _entryPoint = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
