using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using XbrlConverter.Services;
using XbrlTaxonomyNet;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Moves the report's values when the package's period parameters change: every instant and end
    /// date equal to a changed parameter's old value takes its new value. A duration that starts
    /// after refPeriodStart, as the package does, follows it; any other duration keeps its length
    /// (one from 1 January starts on 1 January of its new end's year), so a prior year stays a
    /// whole prior year. A value is not moved (it is skipped) when its target context holds the
    /// same concept in a value that stays there; the package's other periods follow their values.
    /// </summary>
    public class PeriodDataMover
    {
        private readonly IDataService _data;

        public PeriodDataMover(IDataService data, ILogService log, IDialogService dialog, IDispatcherService dispatcher, ObservableCollection<TableModel> tables)
        {
            _data = data;
        }

        public int MovedVals { get; private set; }

        public int SkippedVals { get; private set; }

        public void MoveData(IList<Parameter> parameters, List<ParameterDateValue> changedDateParams)
        {
            // The old date is the parameter's value in the package: the dialog writes the new values
            // after the move (a ParameterDateValue's OldValue follows every assignment).
            var moves = changedDateParams
                .Where(p => p.IsChanged && p.Value.HasValue)
                .Select(p => (p.Name, Old: OldDate(parameters, p.Name), New: p.Value.Value))
                .Where(d => d.Old.HasValue && d.Old != d.New).ToList();
            Dictionary<DateTime, DateTime> newDates = moves.GroupBy(d => d.Old.Value).ToDictionary(g => g.Key, g => g.First().New);
            DateTime Move(DateTime date) => newDates.TryGetValue(date, out DateTime newDate) ? newDate : date;
            // A duration starts the day after refPeriodStart (the same day for "r" entry points), as the package does.
            int shift = _data.Package.EntryPoint.ReportPeriodType == "r" ? 0 : 1;
            DateTime? start = OldDate(parameters, "refPeriodStart")?.AddDays(shift);
            Dictionary<DateTime, DateTime> newStarts = moves.Where(d => d.Name == "refPeriodStart").ToDictionary(d => d.Old.Value.AddDays(shift), d => d.New.AddDays(shift));
            DateTime MoveStart(DateTime date) => newStarts.TryGetValue(date, out DateTime newDate) ? newDate : date;
            Instance.Period MovePeriod(Instance.Period period)
            {
                if (period.Instant != DateTime.MinValue)
                    return new Instance.Period(Move(period.Instant));
                DateTime end = Move(period.EndDate);
                if (period.StartDate == start)
                    return new Instance.Period(MoveStart(period.StartDate), end);
                DateTime newStart = period.StartDate == new DateTime(period.EndDate.Year, 1, 1) ? new DateTime(end.Year, 1, 1)
                    : period.StartDate.AddMonths((end.Year - period.EndDate.Year) * 12 + end.Month - period.EndDate.Month);
                return new Instance.Period(newStart, end);
            }

            Instance.Instance instance = _data.Package.XBRLInstance;
            var oldContexts = instance.Contexts.Where(c => !MovePeriod(c.Period).Equals(c.Period)).ToHashSet();
            var targets = new Dictionary<Instance.Fact, Instance.Context>();
            foreach (Instance.Fact fact in instance.Facts.Where(f => oldContexts.Contains(f.Context)).ToList())
                targets.Add(fact, instance.Contexts.Add(new Instance.Context { Entity = fact.Context.Entity, Period = MovePeriod(fact.Context.Period), Scenario = fact.Context.Scenario }));
            // A value that moves away does not hold its context; one that stays there, or is skipped, does.
            bool Taken(Instance.Fact fact, Instance.Context context) => instance.GetFactByQName(fact.Metric, context.Id).Any(f => !targets.ContainsKey(f));
            bool skipped;
            do
            {
                skipped = false;
                foreach (var (fact, context) in targets.ToList())
                    if (Taken(fact, context))
                    {
                        targets.Remove(fact);
                        SkippedVals++;
                        skipped = true;
                    }
            } while (skipped);
            foreach (var (fact, context) in targets.ToList())
            {
                bool taken = Taken(fact, context); // another value moved there first
                targets.Remove(fact);
                if (taken)
                {
                    SkippedVals++;
                    continue;
                }
                fact.Context = context;
                MovedVals++;
            }
            // An old context that no fact refers to any more is removed.
            oldContexts.ExceptWith(instance.Facts.Select(f => f.Context));
            foreach (Instance.Context context in oldContexts)
                instance.Contexts.Remove(context);
            ContextPeriodsManager periods = _data.Package.ContextPeriodsManager;
            foreach (ContextPeriod period in periods.OthersPeriods.ToList())
            {
                Instance.Period moved = MovePeriod(new Instance.Period(period.StartDate, period.EndDate));
                if (moved.StartDate == period.StartDate && moved.EndDate == period.EndDate)
                    continue;
                periods.DeleteOtherContextPeriod(period);
                periods.AddContextPeriod(new ContextPeriod(moved.StartDate, moved.EndDate) { XbrlFileName = period.XbrlFileName, IsVisibleXml = period.IsVisible });
            }
            periods.AddAllPeriodsFromInstance(instance);
        }

        private DateTime? OldDate(IList<Parameter> parameters, string name) =>
            DateTime.TryParse(parameters.FirstOrDefault(p => p.Name.Name == name)?.GetValue(_data.TaxonomyInfo)?.GetResult<string>(), out DateTime date) ? date : null;
    }
}
