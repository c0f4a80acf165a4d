using System.Collections.Generic;
using XbrlConverter.Services;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model;

/// <summary>
/// Taxonomy URI together with its tuple sets.
/// </summary>
public class TableSettings
{
    /// <summary>
    /// Uri Таксономии
    /// </summary>
    private string TableUri { get; set; }

    /// <summary>
    /// Кортежи
    /// </summary>
    private List<TableTuples> Tuples { get; set; }
}
