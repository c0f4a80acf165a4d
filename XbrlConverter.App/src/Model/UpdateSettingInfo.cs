/*
 * Holds update preferences as a serializable object whose four properties each store a value and
 * then raise PropertyChanged with that property's name. Bindings or other listeners see every
 * assignment. Nothing is validated, and nothing here decides when checks or downloads happen.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace XbrlConverter.Model
{
    [Serializable]
    public class UpdateSettingInfo : INotifyPropertyChanged
    {

        private bool _isCheckUpdate;
        public bool IsCheckUpdate
        {
            get { return _isCheckUpdate; }
            // There is no equality check, so assigning the same value still raises
            // PropertyChanged. The event name is a hard-coded string, so renaming the property
            // means updating that string too, or listeners will stop matching it.
            set {
                _isCheckUpdate = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsCheckUpdate"));
            }
         
        }

        /// <summary>
        /// Nullable, so null can mean no start date has been set, separate from any real date.
        /// </summary>
        private DateTime? _startUpdateDate;
        public DateTime? StartUpdateDate
        {
            get { return _startUpdateDate; }
            set
            {
                _startUpdateDate = value;
                OnPropertyChanged(new PropertyChangedEventArgs("StartUpdateDate"));
            }

        }
        
        private UpdatePeriodTypeEnum? _updatePeriodType;
        public UpdatePeriodTypeEnum? UpdatePeriodType
        {
            get { return _updatePeriodType; }
            set { 
                _updatePeriodType = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UpdatePeriodType"));
            }

        }

        private bool _isLoadUpdate;
        public bool IsLoadUpdate
        {
            get { return _isLoadUpdate; }
            set { 
                _isLoadUpdate = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsLoadUpdate"));
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers the null-conditional call does nothing, and because the method
            // is public, outside code can raise the event too.
            PropertyChanged?.Invoke(this, e);
        }

    }

}
