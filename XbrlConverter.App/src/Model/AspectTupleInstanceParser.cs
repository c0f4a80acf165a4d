/*
 * Scans every context of an instance and, for each named group of open aspect nodes, collects the
 * distinct combinations of dimension members and periods those contexts carry. The results are
 * stored as one TupleMember array per group. All the work happens in the constructor.
 * ReadTuplesFromInstance fills each aspect from the context's scenario, its period or the
 * taxonomy's default member, drops contexts that leave an aspect empty, and removes duplicates.
 * LoadAspects then turns each combination into a row of typed TupleMember objects, which
 * AspectTupleInstanceCreator links into table tuples.
 */
using System.Xml;
using XbrlConverter.Instance;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model;

/// <summary>
/// Класс для загрузки списка кортежей из инстанса по списку осей
/// </summary>
public class AspectTupleInstanceParser
{
    private ITaxonomyXBRL _taxonomy;
    private Instance.Instance _instance;
    /// <summary>
    /// Keyed by aspect group name; each array is indexed [combination, aspect position].
    /// </summary>
    public Dictionary<string, TupleMember[,]> Tuples { get; } = new Dictionary<string, TupleMember[,]>();
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="instance"></param>
    /// <param name="startAspects"></param>
    public AspectTupleInstanceParser(Instance.Instance instance, Dictionary<string, List<AspectNode>> startAspects, ITaxonomyXBRL taxonomy)
    {
        _instance = instance;
        _taxonomy = taxonomy;
        foreach (var itemAspects in startAspects)
        {
            var readTuples = ReadTuplesFromInstance(itemAspects.Value);
            Tuples.Add(itemAspects.Key, LoadAspects(readTuples, itemAspects.Value));
        }
    }

    /// <summary>
    /// Builds one candidate per context. Concept, entityIdentifier and unit aspects are left out,
    /// period gets no dimension, and every other aspect name becomes a dimension qualified name
    /// through GetQname.
    /// </summary>
    private List<List<AspectTupleContextMember>> ReadTuplesFromInstance(List<AspectNode> listAspects)
    {
        // Duplicates are removed using AspectTupleContextMemberList's Equals and GetHashCode, so
        // contexts that differ only in left-out aspects can collapse into one combination.
        var allTuples = new HashSet<AspectTupleContextMemberList>();

        // есть ли период среди аспектов
        bool bIsAspectPeriodExists = listAspects.Any(p => p.AspectName == "period");

        foreach (var context in _instance.Contexts)
        {
            AspectTupleContextMemberList t = new AspectTupleContextMemberList(
                listAspects.Where(p => p.AspectName != "concept" && p.AspectName != "entityIdentifier" && p.AspectName != "unit")
                .Select<AspectNode, AspectTupleContextMember>(a =>
                    a.AspectName == "period" ?
                    new AspectTupleContextMember() { Aspect = a, Dimension = null } :
                    new AspectTupleContextMember() { Aspect = a, Dimension = a.AspectName.GetQname() }).ToList());
            //explicit members
            if (context.Scenario != null && (context.Scenario.ExplicitMembers.Count > 0 || context.Scenario.TypedMembers.Count > 0))
            {
                AspectTupleContextMember someAspect = null;
                foreach (var emem in context.Scenario.ExplicitMembers)
                {
                    //Only one can be
                    var d = new XmlQualifiedName(emem.Dimension.LocalName(), emem.Dimension.Namespace); ;
                    // XmlQualifiedName's == compares local name and namespace, and the period
                    // entry's null Dimension never matches. Only the first aspect with this
                    // dimension receives the value.
                    someAspect = t.AspectList.FirstOrDefault(p => p.Dimension == d);
                    if (someAspect != null)
                    {
                        someAspect.ExplicitMember = emem.Value;
                    }
                }
                foreach (var emem in context.Scenario.TypedMembers)
                {
                    var d = new XmlQualifiedName(emem.Dimension.LocalName(), emem.Dimension.Namespace);
                    someAspect = t.AspectList.Where(p => p.Dimension == d).FirstOrDefault();
                    if (someAspect != null)
                    {
                        someAspect.TypedMember = emem.Value;
                    }
                }
            }
            //period
            if (bIsAspectPeriodExists)
            {
                foreach (var asPeriod in t.AspectList.Where(p => p.Aspect.AspectName == "period"))
                {
                    //dates
                    if (context.Period.Instant != DateTime.MinValue)
                    {
                        asPeriod.DateInstant = context.Period.Instant;
                    }
                    else
                    {
                        asPeriod.DateStart = context.Period.StartDate;
                        asPeriod.DateEnd = context.Period.EndDate;
                    }
                }
            }
            //default members
            foreach (var asDm in t.AspectList.Where(p => p.Aspect.AspectName != "period" && p.ExplicitMember == null && string.IsNullOrEmpty(p.TypedMember)))
            {
                // A dimension absent from the scenario takes the taxonomy's default member;
                // without a default it stays empty.
                var dm = _taxonomy.Dimensions.DefaultMembers.GetDefaultMember(asDm.Dimension);
                if (dm != null)
                {
                    asDm.ExplicitMember = dm;
                }
            }

            // проверить что во всех ячейках что-то осталось
            var bCorrectAspects = !t.AspectList.Any(p => (p.Aspect.AspectName == "period" && p.DateInstant == DateTime.MinValue && p.DateStart == DateTime.MinValue && p.DateEnd == DateTime.MinValue) ||
            (p.Aspect.AspectName != "period" && p.ExplicitMember == null && string.IsNullOrEmpty(p.TypedMember)));

            if (bCorrectAspects)
            {
                if (!allTuples.Contains(t))
                {
                    allTuples.Add(t);
                }
            }
        }
        var res = new List<List<AspectTupleContextMember>>(allTuples.Select(p => p.AspectList));
        return res;
    }

    private TupleMember[,] LoadAspects(List<List<AspectTupleContextMember>> aspectsToCreateTuples, List<AspectNode> listAspects)
    {
        // Cell [j, i] holds aspect i of combination j. Rows contain only the aspects
        // ReadTuplesFromInstance kept, so any columns past a row's length stay null.
        TupleMember[,] tupleTuple = new TupleMember[aspectsToCreateTuples.Count, listAspects.Count];
        for (int j = 0; j < aspectsToCreateTuples.Count; j++)
        {
            var row = aspectsToCreateTuples[j];
            int nCols = row.Count();
            for (int i = 0; i < nCols; i++)
            {
                var item = row[i];
                // Each cell takes the first kind present, in the order explicit, typed, instant,
                // duration. For example, a period with start and end set and no instant becomes a
                // TupleMemberPeriodDuration.
                if (item.ExplicitMember != null)
                {
                    tupleTuple[j, i] = new TupleMemberExplicit(item.Aspect.AspectName, item.ExplicitMember.ToString());
                }
                else if (item.TypedMember != null)
                {
                    tupleTuple[j, i] = new TupleMemberTyped(item.Aspect.AspectName, item.TypedMember);
                }
                else if (item.DateInstant != DateTime.MinValue)
                {
                    tupleTuple[j, i] = new TupleMemberPeriodInstant(item.DateInstant);
                }
                else if (item.DateStart != DateTime.MinValue && item.DateEnd != DateTime.MinValue)
                {
                    tupleTuple[j, i] = new TupleMemberPeriodDuration(item.DateStart, item.DateEnd);
                }
            }
        }
        return tupleTuple;
    }
}
