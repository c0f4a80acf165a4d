/*
 * Holds a file name and an optional description for data binding. Each setter raises
 * PropertyChanged for its own property and for DisplayName, so a bound view shows the description
 * when there is one and the name otherwise.
 */
using GalaSoft.MvvmLight;
using System;
using System.ComponentModel;

namespace XBRLConverter.Model
{
    [Serializable()]
    public class FileItem : INotifyPropertyChanged
    {
        private String _name;
        private String _description;

        #region Свойства

        public event PropertyChangedEventHandler PropertyChanged;

        public FileItem()
        {
        }

        public String Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                // DisplayName has no setter and no field of its own, so the Name setter has to
                // announce it as well, or a view bound to DisplayName would keep the old text.
                OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
            }
        }

        public String Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Description"));
                OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
            }
        }

        /// <summary>
        /// A description that is null, empty or only white space counts as absent: " " gives Name,
        /// and "Q1 data" gives "Q1 data".
        /// </summary>
        public String DisplayName { get => String.IsNullOrWhiteSpace(Description) ? Name : Description; }

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // A null check means that raising the event with no subscribers does nothing instead
            // of throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #endregion
    }
}
