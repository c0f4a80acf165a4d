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
    /// date equal to a changed parameter's old value takes its new value, and a duration's start
    /// follows refPeriodStart. A value is not moved (it is skipped) when the report already holds
    /// the same concept in the target context.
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
            Dictionary<DateTime, DateTime> newStarts = moves.Where(d => d.Name == "refPeriodStart").ToDictionary(d => d.Old.Value.AddDays(shift), d => d.New.AddDays(shift));
            DateTime MoveStart(DateTime date) => newStarts.TryGetValue(date, out DateTime newDate) ? newDate : date;

            Instance.Instance instance = _data.Package.XBRLInstance;
            var oldContexts = new HashSet<Instance.Context>();
            foreach (Instance.Fact fact in instance.Facts.ToList())
            {
                Instance.Period period = fact.Context.Period;
                Instance.Period newPeriod = period.Instant != DateTime.MinValue ? new Instance.Period(Move(period.Instant)) : new Instance.Period(MoveStart(period.StartDate), Move(period.EndDate));
                if (newPeriod.Equals(period))
                    continue;
                Instance.Context context = instance.Contexts.Add(new Instance.Context { Entity = fact.Context.Entity, Period = newPeriod, Scenario = fact.Context.Scenario });
                if (instance.GetFactByQName(fact.Metric, context.Id).Any(f => f != fact))
                {
                    SkippedVals++;
                    continue;
                }
                oldContexts.Add(fact.Context);
                fact.Context = context;
                MovedVals++;
            }
            // An old context that no fact refers to any more is removed.
            oldContexts.ExceptWith(instance.Facts.Select(f => f.Context));
            foreach (Instance.Context context in oldContexts)
                instance.Contexts.Remove(context);
        }

        private DateTime? OldDate(IList<Parameter> parameters, string name) =>
            DateTime.TryParse(parameters.FirstOrDefault(p => p.Name.Name == name)?.GetValue(_data.TaxonomyInfo)?.GetResult<string>(), out DateTime date) ? date : null;
    }
}
