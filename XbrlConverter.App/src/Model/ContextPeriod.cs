/*
 * Models reporting date ranges and collects them from an XBRL instance. ContextPeriod counts two
 * objects as equal when both their dates match. ContextPeriods holds one required current period,
 * an optional additional period and a set of other periods, and indexes all of them by end date.
 * AddAllPeriodsFromInstance passes each context's Instance.Period to AddInstancePeriod. That
 * method builds a ContextPeriod and registers it through AddContextPeriod, which rejects any
 * period whose dates are already held.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;
using XbrlConverter.App.Messages;
using XbrlConverter.Instance;

namespace XbrlConverter.Model
{
    public class ContextPeriod : ObservableObject
    {
        private int _index;
        private DateTime _startDate;
        private DateTime _endDate;
        private string _name;
        private string? _xbrlFileName;
        private bool _isVisible = true;

        public ContextPeriod(DateTime startDate, DateTime endDate)
        {
            _startDate = startDate;
            _endDate = endDate;
            // The name is built from both dates, so 2023-01-01 and 2023-12-31 give "2023-01-01 -
            // 2023-12-31". Later changes to StartDate or EndDate do not rebuild it.
            _name = startDate.ToString("yyyy-MM-dd") + " - " + endDate.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor. After this one, both dates are
        /// DateTime.MinValue, Name is null and IsVisible is true until each is set.
        /// </summary>
        public ContextPeriod()
        {

        }

        public int Index
        {
            get => _index;
            set
            {
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                _endDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }

        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                _startDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string XbrlFileName
        {
            get { return _xbrlFileName; }
            set { _xbrlFileName = value; OnPropertyChanged(nameof(XbrlFileName)); }
        }

        /// <summary>
        /// Excluded from XML, so loading never goes through this setter. Each set sends a
        /// TreePeriodVisibleChangedMessage on the default weak-reference messenger after the new
        /// value is stored, then raises PropertyChanged.
        /// </summary>
        [XmlIgnore]
        public bool IsVisible
        {
            get => _isVisible;
            set 
            {
                _isVisible = value;
                WeakReferenceMessenger.Default.Send(new TreePeriodVisibleChangedMessage(this));
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// The serialized form of the same _isVisible field, written under the element name
        /// "IsVisisble". Its setter sends no message and raises no PropertyChanged, so restoring a
        /// saved period notifies nobody.
        /// </summary>
        [XmlElement(ElementName = "IsVisisble")]
        public bool IsVisibleXml
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
            }
        }

        /// <summary>
        /// Only StartDate and EndDate are compared. Two periods with the same dates but a different
        /// Name, Index or XbrlFileName are equal, so every HashSet below treats them as one period.
        /// </summary>
        public override bool Equals(object? obj)
        {
            var cp = obj as ContextPeriod;
            if (cp != null)
            {
                return EndDate == cp.EndDate && StartDate == cp.StartDate;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Mixes the same two dates that Equals compares, so equal periods always produce the
            // same hash.
            int hashCode = -484703111;
            hashCode = hashCode * -1521134295 + EndDate.GetHashCode();
            hashCode = hashCode * -1521134295 + StartDate.GetHashCode();
            return hashCode;
        }
    }

    public class ContextPeriods
    {
        private ContextPeriod _currentContextPeriod;
        private ContextPeriod _currentAdditionalContextPeriod;
        private HashSet<ContextPeriod> _contextPeriods;
        Dictionary<Instance.Period, HashSet<ContextPeriod>> InstancePeriodToContextPeriodsDict = new Dictionary<Instance.Period, HashSet<ContextPeriod>>();
        private Dictionary<DateTime, HashSet<ContextPeriod>> ContextPeriodsByEndDateDict = new Dictionary<DateTime, HashSet<ContextPeriod>>();

        /// <summary>
        /// Throws when the current period is null. A null additional period is left unset and a
        /// null set becomes an empty one. Each supplied period is then indexed by its end date.
        /// </summary>
        public ContextPeriods(ContextPeriod currentContextPeriod, ContextPeriod? currentAdditionalContextPeriod, HashSet<ContextPeriod>? contextPeriods)
        {
            if (currentContextPeriod == null)
            {
                throw new Exception("Пареметр currentContextPeriod не может быть пустым");
            }

            _currentContextPeriod = currentContextPeriod;
            AddToContextPeriodsByEndDateDict(currentContextPeriod);

            if (currentAdditionalContextPeriod != null)
            {
                _currentAdditionalContextPeriod = currentAdditionalContextPeriod;
                AddToContextPeriodsByEndDateDict(currentAdditionalContextPeriod);
            }

            _contextPeriods = contextPeriods ?? new HashSet<ContextPeriod>();

            foreach (ContextPeriod? cp in _contextPeriods)
            {
                AddToContextPeriodsByEndDateDict(cp);
            }
        }
        public ContextPeriods(ContextPeriod currentContextPeriod) : this(currentContextPeriod, null, null)
        {
        }

        public ContextPeriod CurrentContextPeriod
        {
            get => _currentContextPeriod;
        }

        public ContextPeriod? CurrentAdditionalContextPeriod
        {
            get => _currentAdditionalContextPeriod;
        }

        public HashSet<ContextPeriod> OthersPeriods
        {
            get => _contextPeriods;
            set => _contextPeriods = value;
        }

        /// <summary>
        /// Gets or creates the set for cp.EndDate and adds cp to it. Because the HashSet matches by
        /// dates, a second period with the same range is stored only once.
        /// </summary>
        private void AddToContextPeriodsByEndDateDict(ContextPeriod cp)
        {
            if (!ContextPeriodsByEndDateDict.TryGetValue(cp.EndDate, out HashSet<ContextPeriod>? periodsList))
            {
                periodsList = new HashSet<ContextPeriod>();
                ContextPeriodsByEndDateDict.Add(cp.EndDate, periodsList);
            }

            if (!periodsList.Contains(cp))
            {
                periodsList.Add(cp);
            }
        }

        /// <summary>
        /// Добавить дату с типом Xbrl contxt
        /// </summary>
        /// <param name="cp"></param>
        /// <returns></returns>
        public bool AddContextPeriod(ContextPeriod cp)
        {
            // Returns false when cp's dates match the current period, the additional period or any
            // other period. Otherwise cp joins OthersPeriods and the end-date index, and the
            // method returns true.
            if (CurrentContextPeriod.Equals(cp) ||
                (CurrentAdditionalContextPeriod?.Equals(cp) ?? false) ||
                OthersPeriods.Contains(cp))
            {
                return false;
            }
            OthersPeriods.Add(cp);
            AddToContextPeriodsByEndDateDict(cp);
            return true;
        }

        /// <summary>
        /// Удалить дату с типом Xbrl contxt
        /// </summary>
        /// <param name="cp"></param>
        public void DeleteContextPeriod(ContextPeriod cp)
        {
            // Deleting a period whose dates match the current or the additional period throws.
            if (CurrentContextPeriod?.Equals(cp) ?? false)
            {
                throw new Exception("Основной период не может быть удален");
            }
            if (CurrentAdditionalContextPeriod?.Equals(cp) ?? false)
            {
                throw new Exception("Основной период не может быть удален");
            }

            if (ContextPeriodsByEndDateDict.TryGetValue(cp.EndDate, out HashSet<ContextPeriod>? listPeriods))
            {
                if (!listPeriods.Contains(cp))
                {
                    listPeriods.Remove(cp);
                }
            }

            // Removal matches by dates, so a different object with the same start and end is
            // removed too.
            OthersPeriods.Remove(cp);
        }

        private bool IsPeriodInstant(Instance.Period p)
        {
            // An unset DateTime equals DateTime.MinValue, so a non-default Instant marks an
            // instant period. Otherwise StartDate and EndDate are used.
            return p.Instant != DateTime.MinValue;
        }

        public void AddInstancePeriod(Instance.Period p)
        {
            if (!InstancePeriodToContextPeriodsDict.TryGetValue(p, out HashSet<ContextPeriod>? contextPeriods))
            {
                contextPeriods = new HashSet<ContextPeriod>();
                InstancePeriodToContextPeriodsDict.Add(p, contextPeriods);
            }

            if (IsPeriodInstant(p))
            {
                // An instant becomes a year-to-date range only when the index has no entry for
                // that date yet. For example, instant 2023-06-30 with no such entry yields
                // 2023-01-01 to 2023-06-30.
                if (!ContextPeriodsByEndDateDict.TryGetValue(p.Instant, out HashSet<ContextPeriod>? contextPeriodsByEndDateDict))
                {
                    ContextPeriod cp = new ContextPeriod(new DateTime(p.Instant.Year, 1, 1), p.Instant);

                    AddContextPeriod(cp);
                    contextPeriods.Add(cp);
                }
            }
            else
            {
                ContextPeriod cp = new ContextPeriod(p.StartDate, p.EndDate);

                // Skips a range already recorded for this instance period. AddContextPeriod still
                // rejects the range if its dates are held in any role.
                if (!contextPeriods.Contains(cp))
                {
                    AddContextPeriod(cp);
                    contextPeriods.Add(cp);
                }
            }
        }

        public void AddAllPeriodsFromInstance(Instance.Instance instance)
        {
            HashSet<Instance.Period> periodWasCheck = new HashSet<Period>();

            foreach (Instance.Context context in instance.Contexts)
            {
                if (periodWasCheck.Contains(context.Period))
                {
                    continue;
                }

                // A repeated period changes nothing in AddInstancePeriod: a duration is found in
                // its per-period set, and an instant is found in the end-date index.
                AddInstancePeriod(context.Period);
            }
        }
    }
}
