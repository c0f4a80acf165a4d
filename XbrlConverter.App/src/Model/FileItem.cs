/*
 * Holds a named file entry whose display label falls back from Description to Name. It raises
 * change notifications so bound views refresh DisplayName whenever either value is set.
 */
using System;
using System.ComponentModel;

namespace XbrlConverter.Model
{
    [Serializable]
    public class FileItem : INotifyPropertyChanged
    {
        string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                // DisplayName has no setter, so each setter raises its notification too; otherwise
                // bound labels would go stale.
                OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
            }
        }

        string _description;

        /// <summary>
        /// XmlSerializer calls this pattern method and omits Description when it is null or empty;
        /// a whitespace-only Description is still written.
        /// </summary>
        public bool ShouldSerializeDescription()
        {
            return (!string.IsNullOrEmpty(_description));
        }

        public string Description
        {
            get { return _description; }
            set 
            { 
                _description = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Description"));
                OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
            }
        }

        public string DisplayName
        {
            get
            {
                // Whitespace-only Description counts as absent, so a Description of "  " shows
                // Name.
                if(string.IsNullOrWhiteSpace(Description))
                {
                    return Name;
                }
                return Description;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
