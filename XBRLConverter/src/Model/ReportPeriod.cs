/*
 * A reporting period shown in a WPF view, whose start and end dates are kept in step by the period
 * type. Setting StartDate derives the end date for weekly and daily types and checks the order of
 * the package dates. When the check fails, it shows an error box and keeps the old values.
 * IsSelected and IsExpanded hold view state and, like the date setters, report changes through
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace XBRLConverter.Model
{
    public class ReportPeriod : INotifyPropertyChanged
    {
        private DateTime _startDate;
        private DateTime _endDate;
        /// <summary>
        /// The package dates are the bounds used for validation. The StartDate and EndDate setters
        /// copy into them, while the plain properties below set them with no check or notification.
        /// </summary>
        private DateTime _startDatePackage;
        private DateTime _endDatePackage;
        private ReportPeriodType _reportPeriodType;
        private EntryPoint _entryPoint;

        public EntryPoint EntryPoint
        {
            get => _entryPoint;
            set => _entryPoint = value;
        }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                // An end earlier than the package start is refused: a message box is shown, and
                // neither the date nor the event changes.
                if (_startDatePackage != DateTime.MinValue && value < _startDatePackage)
                {
                    MessageBox.Show($"Дата окончания периода не может быть больше даты начала периода.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
                else
                {
                    _endDate = value;
                    _endDatePackage = _endDate;
                    OnPropertyChanged(new PropertyChangedEventArgs("EndDate"));
                }

            }
        }
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                // The old values are kept so a rejected change can be rolled back.
                var date = _startDate;
                var datePackage = _startDatePackage;

                _startDate = value;
                // ReportPeriodType and its Id must be set before this setter runs. For an Id
                // ending in #w, a start on day N gives an end on day N+6 through the EndDate
                // setter, which also updates _endDatePackage.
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
                // For #r and #s only the package start follows, and the end date is left to the
                // caller.
                if (ReportPeriodType.Id.EndsWith("#r") || (ReportPeriodType.Id.EndsWith("#s")))
                    _startDatePackage = _startDate;
                
                // With #w or #d the end was just set to at least the start, so this check can fail
                // only for the other types.
                if (_endDatePackage != DateTime.MinValue && _startDatePackage > _endDatePackage)
                {
                    MessageBox.Show($"Дата окончания периода не может быть больше даты начала периода.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Stop);
                    _startDate = date;
                    _startDatePackage = datePackage;
                }
                else OnPropertyChanged(new PropertyChangedEventArgs("StartDate"));
            }
        }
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
        bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }
        bool isExpanded;
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
                }
            }
        }

        public string Name => ToString();

        public DateTime StartDatePackage
        {
            get => _startDatePackage;
            set => _startDatePackage = value;
        }

        public DateTime EndDatePackage
        {
            get => _endDatePackage;
            set => _endDatePackage = value;
        }
        public override string ToString()
        {
            // Shows EndDate as a two-digit day and month separated by a dot; Name returns the same
            // text.
            return string.Format("{0}", EndDate.ToString("dd.MM"));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
