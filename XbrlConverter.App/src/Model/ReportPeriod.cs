/*
 * Models one report period chosen in the package editor: start and end dates with validation
 * limits, tree selection state and a display name. Setting StartDate or EndDate raises
 * notifications for both dates and revalidates both through the string indexer. The indexer
 * records messages in a dictionary that GetErrors and HasErrors expose. The Id suffix of
 * ReportPeriodType decides how StartDate moves EndDate, and the *Package dates hold the bounds
 * that the ordering checks compare. ReportPeriodType carries that Id along with a name, entry
 * points and selection flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Linq;
using XbrlConverter.App.UIDialogs.PackageEditDlg;

namespace XbrlConverter.Model
{
    public class ReportPeriod : ObservableObject, INotifyDataErrorInfo
    {
        private EntryPoint _entryPoint;
        /// <summary>
        /// ToString reads its NFOType, so it must be set before the name is shown.
        /// </summary>
        public EntryPoint EntryPoint { get { return _entryPoint; } set { _entryPoint = value; } }     
        /// <summary>
        /// When set, each validation pass asks it to re-evaluate ApplyPackageNameCommandCanExecute.
        /// </summary>
        public PackageEditControlViewModel ViewModel  { get;set; }   

        /// <summary>
        /// Upper limit for EndDate during validation. With the default MaxValue, this check can
        /// never fail.
        /// </summary>
        private DateTime _maxEndDate = DateTime.MaxValue;
        public DateTime MaxEndDate { get { return this._maxEndDate; } set { this._maxEndDate = value; } }

        /// <summary>
        /// Lower limit for StartDate during validation. With the default MinValue, this check can
        /// never fail.
        /// </summary>
        private DateTime _minStartDate = DateTime.MinValue;
        public DateTime MinStartDate { get { return this._minStartDate; } set { this._minStartDate = value; } }

        private DateTime _endDate;

        public DateTime EndDate
        {
            get { return _endDate; }
            // Also copies the value to EndDatePackage, then notifies and revalidates both dates,
            // because each date's rule compares it against the other.
            set
            {
                _endDate = value;
                _endDatePackage = _endDate;
                OnPropertyChanged("EndDate");
                OnPropertyChanged("StartDate");
                this.ValidateProperty("EndDate");
                this.ValidateProperty("StartDate");
            }
        }
        /// <summary>
        /// Cached results of the suffix tests below, where null means not computed yet. They are
        /// computed from the ReportPeriodType present at first read and are not recomputed if it
        /// changes.
        /// </summary>
        public Boolean? isUserDefinedPeriod;
        public Boolean? isUserDefinedDate;

        /// <summary>
        /// True only when the type Id ends with neither "#r" nor "#d".
        /// </summary>
        public Boolean IsDefinedInTaxonomy
        {
            get { return !this.IsUserDefinedPeriod && !this.IsUserDefinedDate; }
        }


        /// <summary>
        /// ReportPeriodType must be set before the first read, since its Id is dereferenced.
        /// </summary>
        public Boolean IsUserDefinedPeriod
        {
            get
            {
                if (this.isUserDefinedPeriod == null)
                {
                    this.isUserDefinedPeriod = this.ReportPeriodType.Id.EndsWith("#r");
                }
                return (Boolean)this.isUserDefinedPeriod;
            }
        }
        public Boolean IsUserDefinedDate
        {
            get
            {
                if (this.isUserDefinedDate == null)
                {
                    this.isUserDefinedDate = this.ReportPeriodType.Id.EndsWith("#d");
                }
                return (Boolean)this.isUserDefinedDate;
            }
        }



        private DateTime _startDate;
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _ = _startDate;
                _ = _startDatePackage;
                _startDate = value;
                // With "#w" the end is six days after the start, so a start on the 1st of a month
                // gives an end on the 7th. That EndDate assignment runs its own notifications,
                // validation and package copy.
                if (ReportPeriodType.Id.EndsWith("#w"))
                {
                    _startDatePackage = _startDate;
                    EndDate = _startDate.AddDays(6);
                }
                if (ReportPeriodType.Id.EndsWith("#d"))
                {
                    _startDatePackage = _startDate;
                    EndDate = _startDate;
                }
                // These suffixes only update StartDatePackage and leave EndDate alone. Any other
                // suffix updates neither package date.
                if (ReportPeriodType.Id.EndsWith("#r") || ReportPeriodType.Id.EndsWith("#s"))
                {
                    _startDatePackage = _startDate;
                }
                // Notifications and validation run after EndDate may have moved, so bindings see
                // the final pair of dates.
                OnPropertyChanged("StartDate");
                OnPropertyChanged("EndDate");
                this.ValidateProperty("StartDate");
                this.ValidateProperty("EndDate");
            }
        }

        /// <summary>
        /// Must be set before StartDate is assigned or the IsUserDefined flags are read, since both
        /// use its Id.
        /// </summary>
        private ReportPeriodType _reportPeriodType;
        public ReportPeriodType ReportPeriodType
        {
            get
            {
                return _reportPeriodType;
            }
            set
            {

                _reportPeriodType = value;

            }
        }
        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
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
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public string Name
        {
            get
            {
                return this.ToString();
            }
        }
        /// <summary>
        /// Package copies of the bounds. Validation compares the start against EndDatePackage and
        /// the end against StartDatePackage. Assigning these directly raises no notification but
        /// changes the outcome of the next validation.
        /// </summary>
        private DateTime _startDatePackage;

        public DateTime StartDatePackage
        {
            get { return _startDatePackage; }
            set
            {
                _startDatePackage = value;

            }
        }

        private DateTime _endDatePackage;

        public DateTime EndDatePackage
        {
            get { return _endDatePackage; }
            set
            {
                _endDatePackage = value;

            }
        }
        /// <summary>
        /// Holds the current message for each property name. An entry exists only while that
        /// property is invalid.
        /// </summary>
        Dictionary<string, string> errors = new Dictionary<string, string>();

        public bool HasErrors
        {
            get
            {
                return errors.Any();
            }
        }

        /// <summary>
        /// Validates one property, updates errors, and returns the message, or an empty string for
        /// a valid or unrecognised name. StartDate fails if _startDate is below MinStartDate, or if
        /// EndDatePackage is set and StartDatePackage is later. EndDate fails if it is above
        /// MaxEndDate, or if StartDatePackage is set and EndDate is earlier. The limit checks take
        /// precedence over the ordering checks, and DateTime.MinValue in a package date means
        /// unset.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;

                if ((columnName == "StartDate"))
                {
                    if (_startDate < this.MinStartDate)
                    {
                        result = "Дата начала периода не может быть меньше " + MinStartDate.ToString("dd.MM.yyyy");
                    }
                    else if (_endDatePackage != DateTime.MinValue && (_startDatePackage > _endDatePackage))
                    {
                        result = "Дата начала периода не может быть больше даты окончания периода.";
                    }

                }
                else if ((columnName == "EndDate"))
                {
                    if (_endDate > this.MaxEndDate)
                    {
                        result = "Дата окончания периода не может быть больше " + MaxEndDate.ToString("dd.MM.yyyy");
                    }
                    else if (_startDatePackage != DateTime.MinValue && (_endDate < _startDatePackage))
                    {
                        result = "Дата окончания периода не может быть меньше даты начала периода.";
                    }
                }

                if (string.IsNullOrEmpty(result))
                {

                    if (errors.ContainsKey(columnName))
                        errors.Remove(columnName);
                }
                else
                {
                    string currentError;
                    if (errors.TryGetValue(columnName, out currentError))
                    {
                        errors[columnName] = result;
                    }
                    else
                    {
                        errors.Add(columnName, result);
                    }
                }
                // Runs on every call, even when the result is unchanged, so the apply command
                // re-checks whether errors remain.
                ViewModel?.OnPropertyChangedExt("ApplyPackageNameCommandCanExecute");
                return result;
            }
        }
        /// <summary>
        /// When the entry point's NFOType is "KO" and the end falls on the last day of its month,
        /// shows the first of the next month: an end of 31.01 displays as "01.02". Otherwise it
        /// shows the end as day and month, such as "15.03".
        /// </summary>
        public override string ToString()
        {

            if (this.EntryPoint.NFOType == "KO")
            {
                if (this.EndDate.Day == DateTime.DaysInMonth(this.EndDate.Year, this.EndDate.Month))
                {
                    return string.Format("{0}", EndDate.AddMonths(1).ToString("01.MM"));
                }
            }
            return string.Format("{0}", EndDate.ToString("dd.MM"));
        }

        #region INotifyDataErrorInfo Members  
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// Returns an empty list when the property has no error. A null name throws
        /// ArgumentNullException from the dictionary lookup.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            var error = new List<string>();
            string currentError;
            if (errors.TryGetValue(propertyName, out currentError))
                error.Add(currentError);
            return error;
        }
        #endregion
        #region Validation Methods  
        /// <summary>
        /// Runs the indexer for its effects on errors and ViewModel and discards the returned
        /// message. It then raises ErrorsChanged even if nothing changed.
        /// </summary>
        public virtual void ValidateProperty(string propertyName)
        {

            var error = this[propertyName];

            OnErrorsChanged(propertyName);
        }
        public void OnErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion

    }
   




    /// <summary>
    /// A period-type node in the selection tree, whose Id suffix drives how ReportPeriod moves its
    /// dates. Id and Name raise PropertyChanged on every assignment, while the selection flags
    /// raise it only on an actual change.
    /// </summary>
    public class ReportPeriodType : INotifyPropertyChanged
    {
        private string _id;

        /// <summary>
        /// Not written when this type is serialized with XmlSerializer.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<ReportPeriod> ReportPeriodes { get; set; }
        /// <summary>
        /// ReportPeriod tests this value for the suffixes "#w", "#d", "#r" and "#s".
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

        private string _name;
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

        private EntryPoint _entryPoint;

        public EntryPoint EntryPoint { get { return _entryPoint; } set { _entryPoint = value; } }

        private List<EntryPoint> _odsEntryPoints;

        public List<EntryPoint> OdsEntryPoints { get { return _odsEntryPoints; } set { _odsEntryPoints = value; } }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }

        #endregion

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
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

    }
}
