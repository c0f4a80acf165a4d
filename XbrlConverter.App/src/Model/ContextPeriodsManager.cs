/*
 * Manages the periods a view works with: one required current period, an optional additional
 * period and an observable collection of other periods, plus an index from end date to the periods
 * ending then. Setting the current or additional period removes it from the other periods and
 * swaps it in the index, so a range is held in one role at a time. AddAllPeriodsFromInstance
 * converts each distinct period of an XBRL instance and reports whether anything new was added.
 * Changes to OthersPeriods go through _dispatcher.Invoke.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using XbrlConverter.Instance;
using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    public class ContextPeriodsManager : ObservableObject
    {
        private ContextPeriod _currentContextPeriod;
        private ContextPeriod? _currentAdditionalContextPeriod;
        private ObservableCollection<ContextPeriod> _othersPeriods;
        private IDispatcherService _dispatcher;

        private Dictionary<DateTime, HashSet<ContextPeriod>> contextPeriodsByEndDateDict = new Dictionary<DateTime, HashSet<ContextPeriod>>();

        /// <summary>
        /// Throws when the current period is null, and a null collection becomes an empty one. The
        /// supplied collection is kept as the live OthersPeriods, not copied.
        /// </summary>
        public ContextPeriodsManager(ContextPeriod currentContextPeriod, 
            ContextPeriod? currentAdditionalContextPeriod,
            ObservableCollection<ContextPeriod>? contextPeriods,
            IDispatcherService dispatcher)
        {
            if (currentContextPeriod == null)
            {
                throw new Exception("Параметр currentContextPeriod не может быть пустым");
            }

            _dispatcher = dispatcher;
            _currentContextPeriod = currentContextPeriod;
            AddToContextPeriodsByEndDateDict(currentContextPeriod);

            if (currentAdditionalContextPeriod != null)
            {
                _currentAdditionalContextPeriod = currentAdditionalContextPeriod;
                AddToContextPeriodsByEndDateDict(currentAdditionalContextPeriod);
            }

            _othersPeriods = contextPeriods ?? new ObservableCollection<ContextPeriod>();

            foreach (ContextPeriod? cp in _othersPeriods)
            {
                // Each period is already in OthersPeriods, so AddContextPeriod takes its duplicate
                // branch. That branch only indexes the period and never changes the collection
                // being enumerated.
                AddContextPeriod(cp);
            }
        }
        public ContextPeriodsManager(ContextPeriod currentContextPeriod, IDispatcherService dispatcher) : this(currentContextPeriod, null, null, dispatcher)
        {
        }

        public ContextPeriod CurrentContextPeriod
        {
            get => _currentContextPeriod;
            set
            {
                ContextPeriod cp = _currentContextPeriod;
                _currentContextPeriod = value;

                // A value with the same dates skips the index work but still raises
                // PropertyChanged. When the dates differ, the old current period leaves the index
                // and is not moved into OthersPeriods.
                if (!cp.Equals(_currentContextPeriod))
                {
                    DelFromContextPeriodsByEndDateDict(cp);
                    // Order matters here. DeleteOtherContextPeriod also drops the new period from
                    // the end-date index, so the period has to be indexed again afterwards.
                    DeleteOtherContextPeriod(_currentContextPeriod);
                    AddToContextPeriodsByEndDateDict(_currentContextPeriod);
                }

                OnPropertyChanged(nameof(CurrentContextPeriod));
            }
        }

        public ContextPeriod? CurrentAdditionalContextPeriod
        {
            get => _currentAdditionalContextPeriod;

            set
            {
                ContextPeriod? cp = _currentAdditionalContextPeriod;
                _currentAdditionalContextPeriod = value;

                // A null old value skips the removal, and a null new value only removes the old
                // one. For example, setting null drops the previous additional period from the
                // index and adds nothing.
                if (cp == null || !cp.Equals(_currentAdditionalContextPeriod))
                {
                    if (cp != null)
                    {
                        DelFromContextPeriodsByEndDateDict(cp);
                    }

                    if (_currentAdditionalContextPeriod != null)
                    {
                        DeleteOtherContextPeriod(_currentAdditionalContextPeriod);
                        AddToContextPeriodsByEndDateDict(_currentAdditionalContextPeriod);
                    }
                }

                OnPropertyChanged(nameof(CurrentAdditionalContextPeriod));
            }
        }

        public ObservableCollection<ContextPeriod> OthersPeriods
        {
            get => _othersPeriods;
            set
            {
                _othersPeriods = value;
                OnPropertyChanged(nameof(OthersPeriods));
            }
        }

        private void AddToContextPeriodsByEndDateDict(ContextPeriod cp)
        {
            if (!contextPeriodsByEndDateDict.TryGetValue(cp.EndDate, out HashSet<ContextPeriod>? periodsList))
            {
                periodsList = new HashSet<ContextPeriod>();
                contextPeriodsByEndDateDict.Add(cp.EndDate, periodsList);
            }

            if (!periodsList.Contains(cp))
            {
                periodsList.Add(cp);
            }
        }

        private void DelFromContextPeriodsByEndDateDict(ContextPeriod cp)
        {
            if (contextPeriodsByEndDateDict.TryGetValue(cp.EndDate, out HashSet<ContextPeriod>? periodsList))
            {
                periodsList.Remove(cp);
            }
        }

        /// <summary>
        /// Добавить дату с типом Xbrl contxt
        /// </summary>
        /// <param name="cp"></param>
        /// <returns></returns>
        public bool AddContextPeriod(ContextPeriod cp)
        {
            if (CurrentContextPeriod.Equals(cp) ||
                (CurrentAdditionalContextPeriod?.Equals(cp) ?? false) ||
                OthersPeriods.Contains(cp))
            {
                // Duplicates are still indexed before false is returned; this is how the
                // constructor indexes periods that are already in the collection.
                AddToContextPeriodsByEndDateDict(cp);
                return false;
            }

            // The collection is changed inside _dispatcher.Invoke, and the index is updated after
            // that call returns.
            _dispatcher.Invoke(() =>
            {
                OthersPeriods.Add(cp);
            }
            );

            AddToContextPeriodsByEndDateDict(cp);

            return true;
        }

        /// <summary>
        /// Удаляет дату из основной коллекции и из вложенной для быстрого поиска
        /// </summary>
        /// <param name="cp"></param>
        public void DeleteOtherContextPeriod(ContextPeriod cp)
        {
            // Removes cp by date equality from the index and then from OthersPeriods. The current
            // and additional periods are not guarded here, and the setters rely on this when they
            // call it with the new value.
            if (contextPeriodsByEndDateDict.TryGetValue(cp.EndDate, out HashSet<ContextPeriod>? listPeriods))
            {
                if (listPeriods.Contains(cp))
                {
                    listPeriods.Remove(cp);
                }
            }

            _dispatcher.Invoke(() =>
            {
                OthersPeriods.Remove(cp);
            });
        }

        private bool IsPeriodInstant(Instance.Period p)
        {
            return p.Instant != DateTime.MinValue;
        }

        /// <summary>
        /// Returns true only when a new ContextPeriod was added to OthersPeriods. The dictionary
        /// argument lives only for one AddAllPeriodsFromInstance call.
        /// </summary>
        private bool AddInstancePeriod(Instance.Period p, Dictionary<Instance.Period, HashSet<ContextPeriod>> instancePeriodToContextPeriodsDict)
        {
            bool r = false;

            if (!instancePeriodToContextPeriodsDict.TryGetValue(p, out HashSet<ContextPeriod>? contextPeriods))
            {
                contextPeriods = new HashSet<ContextPeriod>();
                instancePeriodToContextPeriodsDict.Add(p, contextPeriods);
            }

            if (IsPeriodInstant(p))
            {
                this.contextPeriodsByEndDateDict.TryGetValue(p.Instant, out HashSet<ContextPeriod>? contextPeriodsByEndDateDict);
                // An instant becomes a range from 1 January of its year. It is skipped only when
                // that exact range is already indexed. For example, instant 2023-06-30 with only
                // 2023-04-01 to 2023-06-30 indexed still adds 2023-01-01 to 2023-06-30.
                ContextPeriod cp = new ContextPeriod(new DateTime(p.Instant.Year, 1, 1), p.Instant);

                if ((contextPeriodsByEndDateDict == null) || !contextPeriodsByEndDateDict.Contains(cp))
                {
                    r = AddContextPeriod(cp);

                    if (r)
                    {
                        contextPeriods.Add(cp);
                    }
                }
            }
            else
            {
                ContextPeriod cp = new ContextPeriod(p.StartDate, p.EndDate);

                // Checks only the ranges recorded during this call. AddContextPeriod then rejects
                // dates that are already held in any role.
                if (!contextPeriods.Contains(cp))
                {
                    r = AddContextPeriod(cp);

                    if (r)
                    {
                        contextPeriods.Add(cp);
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Возвращает true, если были добавлены новые периоды
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public bool AddAllPeriodsFromInstance(Instance.Instance instance)
        {
            bool r = false;

            HashSet<Instance.Period> periodWasCheck = new HashSet<Period>();
            // Используется для того чтобы очистить contextPeriodToInstancePeriodDict которое содержит данные о дате как с справочника и документа, т.к. их нужно очистить, получиться они содержат повторяющиеся данные, объект c датой становиться неуникальной и может привести к ошибкам
            Dictionary<Instance.Period, HashSet<ContextPeriod>> instancePeriodToContextPeriodsDict = new Dictionary<Instance.Period, HashSet<ContextPeriod>>();

            foreach (Instance.Context context in instance.Contexts)
            {
                if (periodWasCheck.Contains(context.Period))
                {
                    continue;
                }

                bool isNewContextPeriod = AddInstancePeriod(context.Period, instancePeriodToContextPeriodsDict);

                if (isNewContextPeriod)
                {
                    r = true;
                }

                // A later context whose Period equals one already seen is skipped at the top of
                // the loop.
                periodWasCheck.Add(context.Period);
            }

            return r;
        }

        /// <summary>
        /// Returns the stored set itself, so a caller's changes alter the index. An unknown date
        /// gets a new empty set that is not stored.
        /// </summary>
        public HashSet<ContextPeriod> GetContextPeriodsByEndDateDict(DateTime date)
        {
            if (contextPeriodsByEndDateDict.TryGetValue(date, out HashSet<ContextPeriod>? r))
            {
                return r;
            }

            return new HashSet<ContextPeriod>();
        }
    }
}
