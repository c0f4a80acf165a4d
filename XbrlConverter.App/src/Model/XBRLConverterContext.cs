/*
 * State for table building: the selected role and z-header combinations, the structural model,
 * table model and linkbase from the most recent build, the default entity, periods and unit, the
 * instance, and tuple lists per table. Callers such as DecimalsUnitsManagerTableRole write into it
 * during a build and read it back afterwards.
 */
using XbrlConverter.Instance;
using XbrlConverter.Model.Tree;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;
using System.Collections;
using System.Collections.Generic;

namespace XbrlConverter.Model;

/// <summary>
/// Контекст для сборки таблиц
/// </summary>
public class XBRLConverterContext : IXBRLConverterContext
{
    public string SelectedTableRole { get; set; }

    public AxisZHeaderCombination SelectedZHeaders { get; set; }
    /// <summary>
    /// Cached combinations, which GetZHeaders returns while SelectedTableRole still matches the
    /// requested role.
    /// </summary>
    public IList<AxisZHeaderCombination> AllZHeaderCombinatons { get; set; }
    public AspectTupleInstanceCreator TupleInstanceCreator { get; set;}

    public TableFilter Filter { get; set; }

    //Количество заголовков
    public int ZHeadersCount { get; set; }

    public SModel StructuralTableModel { get; set; }
    public XbrlTaxonomyNet.XML.xbrl_org_2014_table_model.tableModel TableModel { get; set; }
    public TableLinkbase TableLinkbaseModel { get; set; }


    /// <summary>
    /// Can be replaced through the setter; GetTuplesForTable always works against whichever
    /// dictionary is assigned at the time of the call.
    /// </summary>
    public IDictionary<string, List<TableTuples>> TableTuples { get; set; } = new Dictionary<string, List<TableTuples>>();

    public List<TableTuples> GetTuplesForTable(string key)
    {
        List<TableTuples> facts;
        // A missing key gets a new empty list stored under it, so items added to the returned list
        // persist in the dictionary and later calls with that key return the same list.
        if (!TableTuples.TryGetValue(key, out facts))
        {
            facts = new List<TableTuples>();
            TableTuples.Add(key, facts);
        }

        return facts;
    }

    /// <summary>
    /// Starts empty, keyed by role and header combination.
    /// </summary>
    public IDictionary<RoleHeadersCombination, bool> SliceEliminationCompleted { get; set; } = new Dictionary<RoleHeadersCombination, bool>();

    public XbrlConverter.Instance.Period DefInstantPeriod { get; set; }
    public XbrlConverter.Instance.Period DefDurationPeriod { get; set; }
    public XbrlConverter.Instance.Unit DefaultUnit { get; set; }
    public Instance.Entity DefEntity { get; set; }

    public string SchemaReferenceHref { get; set; }

    public Instance.Instance XBRLInstance { get; set; }

    //используется для передачи измерений из ведомостей
    public TreeItemHypercube TreeHypercube { get; set; }
    public ClosedDimMembersManager ClosedDimMembersManager { get; set; }
}
