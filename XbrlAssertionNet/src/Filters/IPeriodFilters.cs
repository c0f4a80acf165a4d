namespace XbrlAssertionNet.Filters;

/// <summary>
/// Marks the filters that test a fact's period: period, period-start/end/instant and
/// instant-duration.
/// </summary>
public interface IPeriodFilters
{
}
