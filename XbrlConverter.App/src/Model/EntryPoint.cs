/*
 * Describes one report entry point as a set of string properties: an XSD path, a catalog XML path,
 * and type values in plain, Rus and File forms. Each setter stores its value and raises
 * PropertyChanged through OnPropertyChanged so bound views refresh. The class is also marked
 * Serializable.
 */
using System;
using System.ComponentModel;

namespace XbrlConverter.Model
{
    [Serializable]
    public class EntryPoint : INotifyPropertyChanged
    {
        private string? _pathToXsd;
        private string? _nfoType;
        private string? _nfoType_RuName;
        private string? _nFOTypeRus;
        private string? _reportType;
        private string? _reportType_RuName;
        private string? _reportTypeRus;
        private string? _reportPeriodType;
        private string? _reportPeriodType_RuName;
        private string? _reportPeriodTypeRus;
        private string? _nFOTypeFile;
        private string? _reportTypeFile;
        private string? _reportPeriodTypeFile;
        private string? _reportPeriodTypeNumber;
        private string? _pathCatalogXml;
        private EntryPointLink _entryPointLink;

        public string NFOType
        {
            get
            {
                return _nfoType;
            }
            set
            {
                _nfoType = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NFOType)));
                // Also announces a change to "NFOType_RuName", so listeners bound to that name
                // re-read it whenever NFOType changes.
                OnPropertyChanged(new PropertyChangedEventArgs("NFOType_RuName"));
            }
        }
        public string ReportType
        {
            get
            {
                return _reportType;
            }
            set
            {
                _reportType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReportType)));
                // As with NFOType, a change to ReportType is also announced under
                // "ReportType_RuName".
                OnPropertyChanged(new PropertyChangedEventArgs("ReportType_RuName"));
            }
        }
        public string ReportPeriodType
        {
            get
            {
                return _reportPeriodType;
            }
            set
            {
                _reportPeriodType = value;
                // Unlike NFOType and ReportType, this setter announces no companion name.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReportPeriodType)));
            }
        }
        public string? PathToXsd
        {
            get
            {
                return _pathToXsd;
            }
            set
            {
                // All leading dots are trimmed and backslashes become forward slashes, so
                // "..\schemas\a.xsd" is stored as "/schemas/a.xsd". A null value stays null, and
                // the normalized string is what getters and listeners see.
                _pathToXsd = value?.TrimStart('.')?.Replace('\\', '/');
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PathToXsd)));
            }
        }

        public string NFOTypeFile
        {
            get
            {
                return _nFOTypeFile;
            }
            set
            {
                _nFOTypeFile = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NFOTypeFile)));
            }
        }

        public string ReportTypeFile
        {
            get
            {
                return _reportTypeFile;
            }
            set
            {
                _reportTypeFile = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReportTypeFile)));
            }
        }

        public string ReportPeriodTypeFile
        {
            get
            {
                return _reportPeriodTypeFile;
            }
            set
            {
                _reportPeriodTypeFile = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReportPeriodTypeFile)));
            }
        }

        public string PathCatalogXml
        {
            get
            {
                return _pathCatalogXml;
            }
            set
            {
                _pathCatalogXml = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PathCatalogXml)));
            }
        }

        public string NFOTypeRus
        {
            get
            {
                return _nFOTypeRus;
            }
            set
            {
                _nFOTypeRus = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NFOTypeRus)));

            }
        }
        public string ReportTypeRus
        {
            get
            {
                return _reportTypeRus;
            }
            set
            {
                _reportTypeRus = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReportTypeRus)));

            }
        }
        public string ReportPeriodTypeRus
        {
            get
            {
                return _reportPeriodTypeRus;
            }
            set
            {
                _reportPeriodTypeRus = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReportPeriodTypeRus)));
            }
        }

        /// <summary>
        /// Raised synchronously on the setter's thread for every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Public, so outside code can raise a notification for any name, including a name that
        /// matches no property.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
