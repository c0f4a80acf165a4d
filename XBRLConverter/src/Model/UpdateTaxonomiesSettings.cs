/*
 * Holds the taxonomy update settings: a URL, a directory and an auto-update flag. Each setter
 * raises PropertyChanged so that bound views refresh.
 */
using System;
using System.ComponentModel;

namespace XBRLConverter.Model
{
    [Serializable]
    public class UpdateTaxonomiesSettings : INotifyPropertyChanged
    {

       
        private string _updateUrl;
        public string UpdateUrl
        {
            get => _updateUrl;
            set { _updateUrl = value;
                // A blank or non-absolute URL turns auto-update off. IsAutoUpdate raises its own
                // notification before UpdateUrl's, and a valid URL leaves the flag unchanged.
                if(string.IsNullOrWhiteSpace(value) || !Uri.IsWellFormedUriString(value, UriKind.Absolute))
                     IsAutoUpdate = false;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UpdateUrl)));
            }
        }



        private string _updateDirectory;
        public string UpdateDirectory
        {
            get => _updateDirectory;
            set
            {
                _updateDirectory = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UpdateDirectory)));

            }
        }



        private bool _isAutoUpdate;
        public bool IsAutoUpdate
        {
            get => _isAutoUpdate;
            set
            {
                // The notification is raised on every set, even when the value is unchanged.
                _isAutoUpdate = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAutoUpdate)));
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The null-conditional call makes raising the event a no-op when there are no
            // subscribers.
            PropertyChanged?.Invoke(this, e);
        }
    }
}
