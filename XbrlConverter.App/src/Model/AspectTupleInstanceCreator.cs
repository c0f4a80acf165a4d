/*
 * Builds, for each table role that the taxonomy information provider lists, per-axis parsers that
 * read the distinct open-aspect value combinations out of an instance. It then links those
 * combinations into root-anchored chains of TableTuple links inside a converter context. The
 * constructor fills the Parsers map at once, so the instance scan happens during construction.
 * Callers use the public AddToTups, which checks a registry keyed by role, axis, z combination and
 * parent id, so the parser-driven linking runs at most once per key. The private overload does the
 * actual linking, and a header-based overload links a single chain built from table headers.
 */
using System.Reflection;
using CommunityToolkit.Mvvm.DependencyInjection;
using log4net;
using XbrlConverter.Instance;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model;

/// <summary>
/// Класс для создания кортежей из Инстанса по заданной модели
/// </summary>
public class AspectTupleInstanceCreator
{
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Resolved from the default IoC container when the object is built; used only to report roles
    /// that have no parser.
    /// </summary>
    protected ILogService _log = Ioc.Default.GetService<ILogService>();
    private Instance.Instance _instance;
    private InformationProvider _tip;
    /// <summary>
    /// Per role, the axis parsers built by LoadFromInstance(role). It holds only roles where at
    /// least one axis has open aspect nodes.
    /// </summary>
    private Dictionary<string, AspectTupleParsertMember> Parsers;
    /// <summary>
    /// Registry of chains already added: role, then axis, then z-axis header combination, then the
    /// list of parent open-node ids. The z-level dictionaries use
    /// AxisZHeaderCombinationEqualityComparer, so z keys match through that comparer; a null z
    /// combination is stored under a new empty combination.
    /// </summary>
    private Dictionary<string, Dictionary<Axis, Dictionary<AxisZHeaderCombination, List<string>>>> _dictTuplesCreated = new Dictionary<string, Dictionary<Axis, Dictionary<AxisZHeaderCombination, List<string>>>>();


    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="taxonomy">Таксономия</param>
    /// <param name="instance">Инстанс</param>
    public AspectTupleInstanceCreator(XbrlTaxonomyNet.ITaxonomyXBRL taxonomy, Instance.Instance instance)
    {
        Parsers = new Dictionary<string, AspectTupleParsertMember>();
        _tip = new XBRLConvetrerAuxInformationProvider(taxonomy);
        _instance = instance;

        // Loading runs inside the constructor, so _tip and _instance must be assigned before this
        // call.
        LoadFromInstance();
    }

    /// <summary>
    /// Collects every AspectNode below startAn: first the direct AspectNode children, then each
    /// child's own descendants merged in with Union, which drops entries already present. Children
    /// of other types are skipped, along with everything beneath them. The foreach keeps
    /// enumerating the original child list even though res is reassigned. Example: A with children
    /// B and C, where B has child D, gives [B, C, D].
    /// </summary>
    private List<AspectNode> GetOpenAspectNodeChildrenInt(AspectNode startAn)
    {
        var res = startAn.Children.Where(p => p is AspectNode).Select(p => p as AspectNode).ToList();
        if (res.Any())
        {
            foreach (var item in res)
            {
                var resAdd = GetOpenAspectNodeChildrenInt(item);
                res = res.Union(resAdd).ToList();
            }
        }
        return res;
    }

    /// <summary>
    /// Groups open aspect nodes by AspectName. For each name, only the first key of lan that
    /// carries it is used. Its list is that key, then its descendants, then each node lan maps it
    /// to, each followed by its own descendants. The result, keyed by aspect name, is what
    /// AspectTupleInstanceParser turns into one tuple array per entry.
    /// </summary>
    private Dictionary<string, List<AspectNode>> GetOpenAspectNodeChildren(Dictionary<AspectNode, List<AspectNode>> lan)
    {
        var res = new Dictionary<string, List<AspectNode>>();
        var firstAnByName = new Dictionary<string, AspectNode>();
        //сначала уникализация имен
        foreach (var item in lan)
        {
            if (!firstAnByName.Keys.Contains(item.Key.AspectName))
            {
                firstAnByName.Add(item.Key.AspectName, item.Key);
            }
        }
        //потом получение дочерних
        foreach (var item in firstAnByName)
        {
            var lanRes = new List<AspectNode>();
            lanRes.Add(item.Value);
            lanRes.AddRange(GetOpenAspectNodeChildrenInt(item.Value));
            foreach (var itemAspect in lan[item.Value])
            {
                lanRes.Add(itemAspect);
                lanRes.AddRange(GetOpenAspectNodeChildrenInt(itemAspect));
            }
            res.Add(item.Key, lanRes);
        }
        return res;
    }

    /// <summary>
    /// Создание кортежей из инстанса по списку таблиц
    /// </summary>
    public void LoadFromInstance()
    {
        // Clearing first lets a repeated call rebuild the map instead of failing in Add on roles
        // already present.
        Parsers.Clear();
        foreach (var item in _tip.ListTables)
        {
            var sRole = item.Item1;
            var prs = LoadFromInstance(sRole);
            // Tables with no open aspect node on any axis get no entry; AddToTups then logs such a
            // role as missing.
            if (prs.ParserX != null ||
                prs.ParserY != null ||
                prs.ParserZ != null)
            {
                Parsers.Add(sRole, prs);
            }
        }
    }

    /// <summary>
    /// Паблик для поддержки автомата
    /// </summary>
    /// <param name="role"></param>
    /// <returns></returns>
    public AspectTupleParsertMember LoadFromInstance(string role)
    {
        // Builds an SModel for the role. For each axis in the order z, y, x that has open aspect
        // nodes, it groups them and creates a parser, which scans the whole instance. Axes without
        // open nodes leave their list and parser unset.
        AspectTupleParsertMember apr = new AspectTupleParsertMember();
        apr.SM = new SModel(_tip, role, null);
        var lanz = apr.SM.GetListOpenAspectNodes(Axis.z);
        if (lanz.Any())
        {
            apr.ListAspectNodeZ = GetOpenAspectNodeChildren(lanz);
            apr.ParserZ = new AspectTupleInstanceParser(_instance, apr.ListAspectNodeZ, _tip.Taxonomy);
        }

        var lany = apr.SM.GetListOpenAspectNodes(Axis.y);
        if (lany.Any())
        {
            apr.ListAspectNodeY = GetOpenAspectNodeChildren(lany);
            apr.ParserY = new AspectTupleInstanceParser(_instance, apr.ListAspectNodeY, _tip.Taxonomy);
        }

        var lanx = apr.SM.GetListOpenAspectNodes(Axis.x);
        if (lanx.Any())
        {
            apr.ListAspectNodeX = GetOpenAspectNodeChildren(lanx);
            apr.ParserX = new AspectTupleInstanceParser(_instance, apr.ListAspectNodeX, _tip.Taxonomy);
        }

        return apr;
    }

    /// <summary>
    /// Walks the registry level by level, and any missing level means the chain was not created. A
    /// null axisZ is looked up as a new empty combination, the same key SetTupleCreated stores, so
    /// the match depends on the comparer treating empty combinations as equal.
    /// </summary>
    public bool CheckTupleCreated(string role, Axis axisType, string parentNodeId, AxisZHeaderCombination axisZ)
    {
        Dictionary<Axis, Dictionary<AxisZHeaderCombination, List<string>>> dctAxis;
        Dictionary<AxisZHeaderCombination, List<string>> dctAxisZ;

        if (_dictTuplesCreated.TryGetValue(role, out dctAxis))
        {
            if (dctAxis.TryGetValue(axisType, out dctAxisZ))
            {
                var dctKey = axisZ ?? new AxisZHeaderCombination();
                if (dctAxisZ.TryGetValue(dctKey, out var lstIds))
                {
                    if (lstIds.Contains(parentNodeId))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Creates any missing level on the way down and records the parent id once, so repeating a
    /// call with the same key changes nothing.
    /// </summary>
    public void SetTupleCreated(string role, Axis axisType, string parentNodeId, AxisZHeaderCombination axisZ)
    {
        Dictionary<Axis, Dictionary<AxisZHeaderCombination, List<string>>> dctAxis = null;
        Dictionary<AxisZHeaderCombination, List<string>> dctAxisZ = null;
        List<string> lstIds = null;

        if (!_dictTuplesCreated.TryGetValue(role, out dctAxis))
        {
            dctAxis = new Dictionary<Axis, Dictionary<AxisZHeaderCombination, List<string>>>();
            _dictTuplesCreated.Add(role, dctAxis);
        }

        if (!dctAxis.TryGetValue(axisType, out dctAxisZ))
        {
            dctAxisZ = new Dictionary<AxisZHeaderCombination, List<string>>(new AxisZHeaderCombinationEqualityComparer());
            dctAxis.Add(axisType, dctAxisZ);
        }

        var dctKey = axisZ ?? new AxisZHeaderCombination();
        if (!dctAxisZ.TryGetValue(dctKey, out lstIds))
        {
            lstIds = new List<string>();
            dctAxisZ.Add(dctKey, lstIds);
        }

        if (!lstIds.Contains(parentNodeId))
        {
            lstIds.Add(parentNodeId);
        }
    }

    /// <summary>
    /// Добавляет кортежи в контекст
    /// </summary>
    /// <param name="ctx">Контекст</param>
    /// <param name="axisType">Тип оси x/y/z</param>
    /// <param name="axisZ">Значения аспектов z-оси</param>
    /// <param name="parentNodeId">Открытое измерение, по которому идет дублирование. Находится на оси x или y</param>
    public void AddToTups(string role, Axis axisType, IXBRLConverterContext ctx, AxisZHeaderCombination axisZ, string parentNodeId)
    {
        // This registry check makes the call idempotent per role, axis, parent id and z
        // combination.
        if (!CheckTupleCreated(role, axisType, parentNodeId, axisZ))
        {
            if (this.Parsers.ContainsKey(role))
            {
                AspectTupleInstanceParser axisParser = null;
                AspectTupleParsertMember parser = this.Parsers[role];

                switch (axisType)
                {
                    case Axis.x:
                        axisParser = parser.ParserX;
                        break;
                    case Axis.y:
                        axisParser = parser.ParserY;
                        break;
                    case Axis.z:
                        axisParser = parser.ParserZ;
                        break;
                }

                // When the axis has no parser, nothing is recorded, so a later call with the same
                // key checks again.
                if (axisParser != null)
                {
                    AddToTups(role, axisType, ctx, axisZ, axisParser, parentNodeId);
                    SetTupleCreated(role, axisType, parentNodeId, axisZ);
                }
            }
            else
            {
                _log.Write("Не найден AspectTupleParser для role = " + role, LogLevelEnum.Error);
                // A missing role is still recorded, so the error is logged once per key rather
                // than on every call.
                SetTupleCreated(role, axisType, parentNodeId, axisZ);
            }
        }
    }

    private void AddToTups(string role, Axis axisType, IXBRLConverterContext ctx, AxisZHeaderCombination axisZ, AspectTupleInstanceParser prs, string parentIdOpenAspectNode)
    {
        var tts = ctx.GetTuplesForTable(role);
        // For the z axis, any tuple set of that axis is reused. For x and y, the set's AxisZ must
        // also match: both null, or Equals. A missing set is created and added to the context's
        // list.
        var currAxisTuples = tts.FirstOrDefault(p => p.Axistype == axisType && (axisType == Axis.z || (p.AxisZ == null && axisZ == null) || (p.AxisZ?.Equals(axisZ) ?? false)));
        if (currAxisTuples == null)
        {
            currAxisTuples = new TableTuples() { AxisZ = axisZ, Axistype = axisType };
            tts.Add(currAxisTuples);
        }
        // Becomes true exactly when parentIdOpenAspectNode is non-empty. It is set at the very
        // first cell, before any member is processed, so in that case every member in the call is
        // cloned.
        bool bIsDataEntry = false;
        TupleMember prevMember = TupleMember.RootTupleMember;
        // Each value is a [combination, aspect position] array, so the outer loop walks aspect
        // positions and the inner loop walks combinations. Every cell of position j-1 is therefore
        // final before position j reads it as a predecessor.
        foreach (var axisTuples in prs.Tuples)
        {
            //строки
            for (int j = 0; j < axisTuples.Value.GetLength(1); j++)
            {
                //колонки
                for (int i = 0; i < axisTuples.Value.GetLength(0); i++)
                {
                    // The first position hangs off the shared root member, or off the root member
                    // for the parent open node when one is given.
                    if (j == 0)
                    {
                        //самый первый заголовок
                        if (string.IsNullOrEmpty(parentIdOpenAspectNode))
                        {
                            prevMember = TupleMember.RootTupleMember;
                        }
                        else
                        {
                            //максимум в parentAxis1 и parentAxis2, т.к. нельзя положить открытое измерение на разные оси.
                            prevMember = TupleMember.GetRootTupleMember(parentIdOpenAspectNode);
                            bIsDataEntry = true;
                        }
                    }
                    else
                    {
                        // Later positions chain to the previous cell of the same combination,
                        // which may already be a clone or an existing member swapped in below.
                        prevMember = axisTuples.Value[i, j - 1];
                    }
                    if (bIsDataEntry)
                    {
                        // The clone is written back into the parser's array, so the array keeps
                        // the clone for this call and any later one.
                        axisTuples.Value[i, j] = (TupleMember)axisTuples.Value[i, j].Clone();
                        //у члена у которого перемещение по файлу данных, всегда потом будут 2 члена, 
                        //поэтому ему ставится false.
                        axisTuples.Value[i, j].ForDataEntry = false;
                    }
                    var currMember = axisTuples.Value[i, j];
                    TableTuple ttFind = null;
                    if (j == 0)
                    {
                        //если начало заголовка, то добавляем в корень
                        if (string.IsNullOrEmpty(parentIdOpenAspectNode))
                        {
                            //всегда начинается с корня
                            ttFind = currAxisTuples.GetTuplesByMember1Id(TupleMember.RootTupleMember.Id).GetTuplesByTupleMember2(currMember).FirstOrDefault();
                        }
                        else
                        {
                            ttFind = currAxisTuples.GetTuplesByMember1Id(prevMember.Id).GetTuplesByTupleMember2(currMember).FirstOrDefault();
                        }
                    }
                    else
                    {
                        ttFind = currAxisTuples.GetTuplesByMember1Id(prevMember.Id).GetTuplesByTupleMember2(currMember).FirstOrDefault();
                    }

                    // A new link is added only when no link from prevMember matching this member
                    // exists. Otherwise the existing Member2 replaces the cell, so the next
                    // position chains from that instance and equal prefixes share one path.
                    // Example: when the lookup matches, combinations (A, B) and (A, C) yield
                    // root→A, A→B and A→C through a single A.
                    if (ttFind == null)
                    {
                        currAxisTuples.AddTuple(new TableTuple(prevMember, currMember));
                    }
                    else
                    {
                        axisTuples.Value[i, j] = ttFind.Member2;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Добавляет кортежи в контекст
    /// </summary>
    /// <param name="ctx">Контекст</param>
    /// <param name="axisType">Тип оси x/y/z</param>
    /// <param name="axisZ">Значения аспектов z-оси</param>
    /// <param name="parentHeader">Открытое измерение, по которому идет дублирование. Находится на оси x или y</param>
    public void AddToTups(string role, Axis axisType, IXBRLConverterContext ctx, AxisZHeaderCombination axisZ, List<ITableCellHeader> cns, ITableCellHeader parentHeader)
    {
        var nCols = cns.Count();

        var tupleTuple = new List<TupleMember>();

        var tts = ctx.GetTuplesForTable(role);
        var currAxisTuples = tts.FirstOrDefault(p => p.Axistype == axisType && (axisType == Axis.z || (p.AxisZ == null && axisZ == null) || (p.AxisZ?.Equals(axisZ) ?? false)));
        if (currAxisTuples == null)
        {
            currAxisTuples = new TableTuples() { AxisZ = axisZ, Axistype = axisType };
            tts.Add(currAxisTuples);
        }
        TupleMember prevMember = TupleMember.RootTupleMember;
        for (int i = 0; i < nCols; i++)
        {
            // Each header becomes a member built from its first open-node constraint (null when
            // there is none) and its open aspect node id.
            tupleTuple.Add(TupleMember.GetTupleMember(this._tip.Taxonomy, cns[i].OpenNodeConstraints.FirstOrDefault(), cns[i].IdOpenAspectNode, false));
            if (i == 0)
            {
                //самый первый заголовок
                if (string.IsNullOrEmpty(parentHeader?.IdOpenAspectNode))
                {
                    prevMember = TupleMember.RootTupleMember;
                }
                else
                {
                    //максимум в parentAxis1 и parentAxis2, т.к. нельзя положить открытое измерение на разные оси.
                    prevMember = TupleMember.GetRootTupleMember(parentHeader.IdOpenAspectNode);
                }
            }
            else
            {
                prevMember = tupleTuple[i - 1];
            }
            var currMember = tupleTuple[i];
            TableTuple ttFind = null;
            if (i == 0)
            {
                //если начало заголовка, то добавляем в корень
                if (string.IsNullOrEmpty(parentHeader?.IdOpenAspectNode))
                {
                    //всегда начинается с корня
                    ttFind = currAxisTuples.GetTuplesByMember1Id(TupleMember.RootTupleMember.Id).GetTuplesByTupleMember2(currMember).FirstOrDefault();
                }
                else
                {
                    ttFind = currAxisTuples.GetTuplesByMember1Id(parentHeader?.IdOpenAspectNode).GetTuplesByTupleMember2(currMember).FirstOrDefault();
                }
            }
            else
            {
                ttFind = currAxisTuples.GetTuplesByMember1Id(prevMember.Id).GetTuplesByTupleMember2(currMember).FirstOrDefault();
            }

            if (ttFind == null)
            {
                currAxisTuples.AddTuple(new TableTuple(prevMember, currMember));
            }
            else
            {
                tupleTuple[i] = ttFind.Member2;
            }
        }
    }
}
