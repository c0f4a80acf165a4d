/*
 * Stores TableTuple links, each joining a Member1 to a Member2, in a master HashSet and in two
 * TableTupleSet indexes keyed by Member1.Id and Member2.Id. AddTuple and DelTuple update all three
 * together. DelTuplesById uses the indexes to follow the chain of links onward from a member and
 * deletes the whole chain. SetTupleParentForDataEntryById uses them to set data-entry flags. The
 * Id lookups create and store an empty bucket for any unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model;

public class TableTuples
{
    private HashSet<TableTuple> Tuples { get; set; } = new();

    private Dictionary<string, TableTupleSet> TuplesByMember1IdDict { get; set; } = new();

    private Dictionary<string, TableTupleSet> TuplesByMember2IdDict { get; set; } = new();

    public TableTuples()
    {
    }

    public AxisZHeaderCombination AxisZ { get; set; }

    public Axis Axistype { get; set; }

    /// <summary>
    /// Добавляет кортеж в список кортежей, учитывая индексы
    /// </summary>
    /// <param name="t"></param>
    public void AddTuple(TableTuple t)
    {
        TableTupleSet m1;
        TableTupleSet m2;

        if (!TuplesByMember1IdDict.TryGetValue(t.Member1.Id, out m1))
        {
            m1 = new TableTupleSet();
            TuplesByMember1IdDict.Add(t.Member1.Id, m1);
        }

        if (!TuplesByMember2IdDict.TryGetValue(t.Member2.Id, out m2))
        {
            m2 = new TableTupleSet();
            TuplesByMember2IdDict.Add(t.Member2.Id, m2);
        }

        // The master set and both buckets ignore a tuple they already hold, so adding the same
        // tuple twice leaves one copy.
        Tuples.Add(t);
        m1.Add(t);
        m2.Add(t);
    }

    /// <summary>
    /// Удаляет кортеж из списка кортежей, учитывая индексы
    /// </summary>
    /// <param name="t"></param>
    public void DelTuple(TableTuple t)
    {
        // Unknown ids are skipped, and buckets emptied here stay in the dictionaries.
        if (TuplesByMember1IdDict.TryGetValue(t.Member1.Id, out var m1))
        {
            m1.Remove(t);
        }

        if (TuplesByMember2IdDict.TryGetValue(t.Member2.Id, out var m2))
        {
            m2.Remove(t);
        }

        Tuples.Remove(t);
    }

    /// <summary>
    /// Возвращает полный список кортежей
    /// </summary>
    /// <returns></returns>
    public HashSet<TableTuple> GetTuplesList()
    {
        // Returns the live set, so changes made by the caller bypass both indexes.
        return Tuples;
    }

    private TableTupleSet GetTuplesById(string id, Dictionary<string, TableTupleSet> dict)
    {
        TableTupleSet retList = null;
        // Unlike the TableTupleSet lookups, a missing id gets a new bucket that is stored, so
        // later AddTuple calls for that id land in the returned set.
        if (!dict.TryGetValue(id, out retList))
        {
            retList = new TableTupleSet();
            dict.Add(id, retList);
        }

        return retList;
    }

    public TableTupleSet GetTuplesByMember1Id(string id)
    {
        return GetTuplesById(id, TuplesByMember1IdDict);
    }

    public TableTupleSet GetTuplesByMember2Id(string id)
    {
        return GetTuplesById(id, TuplesByMember2IdDict);
    }

    public void DelTuplesById(string id)
    {
        // Starts from the tuples whose Member2.Id is id; ids yields their Member2 ids and is read
        // in the first pass, before that pass widens targetTuples.
        var targetTuples = new TableTupleSet();
        targetTuples.UnionWith(GetTuplesByMember2Id(id));
        var ids = targetTuples.Select(p => p.Member2.Id);

        bool found = false;
        // Each pass takes the tuples whose Member1.Id is one of the previous pass's Member2 ids,
        // and stops when a pass finds none, so the links must end. Example: with links A to B, B
        // to C and C to D, id B collects A to B, then B to C, then C to D, and stops at D.
        do
        {
            var foundTuples = ids
                .Select(p => GetTuplesByMember1Id(p))
                .Aggregate(new TableTupleSet(), (p1, p2) =>
                    {
                        p1.UnionWith(p2);
                        return p1;
                    }
                );
            targetTuples.UnionWith(foundTuples);

            ids = foundTuples.Select(p => p.Member2.Id);

            found = foundTuples.Any();
        } while (found);

        // Deletion runs only after collection is complete, over targetTuples, which DelTuple never
        // changes.
        foreach (var tuple in targetTuples)
        {
            DelTuple(tuple);
        }
    }

    /// <summary>
    /// Устанавливает флаг для ввода данных по кортежу совпадающему с аспектом по идентификатору
    /// </summary>
    /// <param name="id"></param>
    public void SetTupleParentForDataEntryById(string id)
    {
        // 1 - Найти кортеж - потомок, связанный с id
        // 2 - Инициировать идентификатор найденного аспекта
        // 3 - Найти кортежи - предки найденного аспекта
        // 4 - Инициализировать их по флагу ввода данных

        var ids = GetTuplesByMember1Id(id).Select(p => p.Member1.Id);

        // Each entry in ids is the Member1.Id of a tuple filed under id; for each entry, every
        // tuple whose Member2.Id matches gets Member2.ForDataEntry set to true.
        if (ids.Any())
        {
            foreach (var tupleSet in ids.Select(p => GetTuplesByMember2Id(p)))
            {
                foreach (var t in tupleSet)
                {
                    t.Member2.ForDataEntry = true;
                }
            }
        }
    }
}

public class TableTuple
{
    public TableTuple()
    { }

    public TableTuple(
        TupleMember member1, 
        TupleMember member2)
    {
        this.Member1 = member1;
        this.Member2 = member2;
    }

    /// <summary>
    /// The serializer picks the element name from the member's runtime type: a TupleMemberExplicit
    /// is written as TupleMember1Explicit and read back as that type.
    /// </summary>
    [XmlElement(Type = typeof(TupleMember), ElementName = "TupleMember1")]
    [XmlElement(Type = typeof(TupleMemberTyped), ElementName = "TupleMember1Typed")]
    [XmlElement(Type = typeof(TupleMemberExplicit), ElementName = "TupleMember1Explicit")]
    [XmlElement(Type = typeof(TupleMemberPeriodDuration), ElementName = "TupleMember1PeriodDuration")]
    [XmlElement(Type = typeof(TupleMemberPeriodInstant), ElementName = "TupleMember1PeriodInstant")]
    public TupleMember Member1 { get; set; }

    [XmlElement(Type = typeof(TupleMember), ElementName = "TupleMember2")]
    [XmlElement(Type = typeof(TupleMemberTyped), ElementName = "TupleMember2Typed")]
    [XmlElement(Type = typeof(TupleMemberExplicit), ElementName = "TupleMember2Explicit")]
    [XmlElement(Type = typeof(TupleMemberPeriodDuration), ElementName = "TupleMember2PeriodDuration")]
    [XmlElement(Type = typeof(TupleMemberPeriodInstant), ElementName = "TupleMember2PeriodInstant")]
    public TupleMember Member2 { get; set; }
}
