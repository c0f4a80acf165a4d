/*
 * Reads the contexts of an XBRL instance into a matrix of TupleMember values, with one row per
 * distinct combination of aspect values. The constructor first runs ReadTuplesFromInstance, which
 * turns each context into a list of per-aspect values from scenario members, period dates and
 * taxonomy defaults. Only complete, distinct lists are kept. LoadAspects then converts those lists
 * into typed TupleMember objects, exposed through Tuples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XBRLConverter.Instance;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model
{
    //Тут логика парсинга инстанции.

    public class AspectTupleInstanceParser
    {
        /// <summary>
        /// Ordered aspect nodes; ReadTuplesFromInstance builds each row's values in this order.
        /// </summary>
        private List<AspectNode> _aspects;
        public List<AspectNode> Aspects
        {
            get
            {
                return _aspects;
            }
        }


        private Instance.Instance _instance;

        /// <summary>
        /// A cell is null when LoadAspects found no value for it. The array elements can be
        /// overwritten by callers even though the property setter is private.
        /// </summary>
        public TupleMember[,] Tuples
        {
            get; private set;
        }

        /// <summary>
        /// Aspects.Count taken at construction; it sets the column count of Tuples.
        /// </summary>
        public int NumAspects
        {
            get { return _numAspects; }
        }
        // временно в prs количество аспектов хранится
        private int _numAspects = 0;

        private IDataService _data = null;

        public AspectTupleInstanceParser(Instance.Instance instance, List<AspectNode> aspects, IDataService dataService)
        {
            _aspects = aspects;
            _numAspects = _aspects.Count;
            _instance = instance;
            _data = dataService;
            
            
            // Both steps read the fields set above, so they must stay after them.
            List< List<AspectTupleContextMember> > aspectsToCreateTuples = ReadTuplesFromInstance();

            Tuples = LoadAspects(aspectsToCreateTuples);
            

        }


        /// <returns> Список кортежей, каждый кортеж содержит список Aspect+explicitMembers (на входе), и в конце может содержать
        /// результат добавления тюлей (Aspect value) для первой таблицы</returns>
        private List<List<AspectTupleContextMember>> ReadTuplesFromInstance()
        {
           // Дедупликация - HashSet instance с уникальными тюплами
            HashSet<List<AspectTupleContextMember>> instanceContextULs = new HashSet<List<AspectTupleContextMember>>();

            // Period is the only kept aspect filled from the context's dates rather than from
            // scenario members.
            bool hasPeriodAspect = Aspects.Any(p => p.AspectName == "period");

            foreach (var cn in _instance.Contexts)
            {
                // заполняем на текущую инстанцию все аспекты
                var listmt = Aspects.Where(p=>p.AspectName != "concept" && p.AspectName != "entityIdentifier" && p.AspectName != "unit").Select(a => 
                {
                    // concept, entityIdentifier and unit get no slot. Other aspects get a slot
                    // whose Dimension is the qualified name of the aspect name, used to match
                    // scenario dimensions; period keeps a null Dimension.
                    if (a.AspectName != "period")
                        return new AspectTupleContextMember() { Aspect = a, Dimension = QnameExtension.GetQname(a.AspectName) };
                    else
                        return new AspectTupleContextMember() { Aspect = a, Dimension = null };
                }).ToList();


                if (cn.Scenario != null)
                {
                    if ( (cn.Scenario.ExplicitMembers.Count>0) || (cn.Scenario.TypedMembers.Count>0))
                    { 
                        AspectTupleContextMember mt = null;

                        foreach (ExplicitMember em in cn.Scenario.ExplicitMembers)
                        {
                            // приводим к XmlQualifiedName, т.к. дальше XmlQualifiedName.Equals способ сравнивать аспекты
                            XmlQualifiedName qn = new XmlQualifiedName(em.Dimension.LocalName(), em.Dimension.Namespace);

                            // XmlQualifiedName == compares local name and namespace. A dimension
                            // not among the aspects is ignored, and when a dimension repeats the
                            // last member wins.
                            mt = listmt.FirstOrDefault(p =>p.Dimension == qn );

                            if (mt != null)
                            {
                                mt.ExplicitMember = em.Value;
                            }
                        }

                        foreach (TypedMember tm in cn.Scenario.TypedMembers)
                        {
                            // приводим к XmlQualifiedName, т.к. дальше XmlQualifiedName.Equals способ сравнивать аспекты
                            XmlQualifiedName qn = new XmlQualifiedName(tm.Dimension.LocalName(), tm.Dimension.Namespace);

                            mt = listmt.Where(p => p.Dimension == qn).FirstOrDefault();

                            if (mt != null)
                            {
                                mt.TypedMember = tm.Value;
                            }
                        }
                    } 

                }


                if (hasPeriodAspect)
                {
                    IEnumerable<AspectTupleContextMember> atcms = listmt.Where(p => p.Aspect.AspectName == "period");
                    foreach (var atcm in atcms)
                    {
                        // DateTime.MinValue means no instant, so the start and end dates are taken
                        // instead.
                        if (cn.Period.Instant != DateTime.MinValue)
                            atcm.DateInstant = cn.Period.Instant;
                        else
                        {
                            // Нам это прозрачно = если это forever, то будет таксономический дефолт..., а когда мы это поддержим, сделаем специальный случай
                            atcm.DateStart = cn.Period.StartDate;
                            atcm.DateEnd = cn.Period.EndDate;
                        }
                    }
                }

                // Dimensions the scenario did not mention receive the taxonomy's default member,
                // if it has one.
                var listmt2 = listmt.Where(p => p.Aspect.AspectName != "period" && p.ExplicitMember == null && string.IsNullOrEmpty(p.TypedMember)).ToList();
                foreach(AspectTupleContextMember atcm in listmt2)
                {
                    XmlQualifiedName defQMember = _data.TaxonomyInfo.Taxonomy.Dimensions.DefaultMembers.GetDefaultMember(atcm.Dimension);
                    if (defQMember != null)
                    {
                        atcm.ExplicitMember = defQMember;
                    }
                }


                // A context is kept only when every slot has a value: period needs at least one
                // date, and any other aspect needs an explicit or typed member.
                if (!listmt.Any(p => (p.Aspect.AspectName == "period" && p.DateInstant == DateTime.MinValue 
                && p.DateStart == DateTime.MinValue && p.DateEnd == DateTime.MinValue) || (p.Aspect.AspectName != "period" && p.ExplicitMember == null
                && string.IsNullOrEmpty(p.TypedMember))))
                {
                    // The HashSet compares lists by reference, so duplicates are caught by
                    // SameTuple instead.
                    if (!instanceContextULs.Any(l => SameTuple(l, listmt)))
                        instanceContextULs.Add(listmt);
                }

            }

            List< List<AspectTupleContextMember> > res = new List<List<AspectTupleContextMember>>(instanceContextULs);

            return res;

        }


        private TupleMember[,] LoadAspects(List<List<AspectTupleContextMember>> aspectsToCreateTuples)
        {
            // Cells stay null past the end of a row's list and where a slot has no explicit, typed
            // or period value.
            TupleMember[,] res = new TupleMember[aspectsToCreateTuples.Count, _numAspects];

            for (int i = 0; i< aspectsToCreateTuples.Count; i++)
            {
                var listul = aspectsToCreateTuples[i];
                int c = listul.Count();
                for (int t = 0; t< c; t++)
                {
                    var aspectul = listul[t];
                    // Explicit members take precedence over typed ones, and both take precedence
                    // over period dates. A duration needs both start and end set.
                    if (aspectul.ExplicitMember!=null)
                        res[i, t] = new TupleMemberExplicit(aspectul.Aspect.AspectName, aspectul.ExplicitMember.ToString(), null);
                    else
                    {
                        if (aspectul.TypedMember!=null)
                            res[i, t] = new TupleMemberTyped(aspectul.Aspect.AspectName, aspectul.TypedMember, null);
                        else
                        {
                            if (aspectul.DateInstant != DateTime.MinValue)
                                res[i, t] = new TupleMemberPeriodInstant(aspectul.DateInstant, null);
                            else if (aspectul.DateStart != DateTime.MinValue && aspectul.DateEnd != DateTime.MinValue)
                                res[i, t] = new TupleMemberPeriodDuration(aspectul.DateStart, aspectul.DateEnd, null);
                        }               
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Two lists are equal when they have the same length and, at each position, the same
        /// Aspect reference, equal explicit and typed members and equal dates. Example: a context
        /// naming a dimension's default member and one omitting that dimension compare equal,
        /// because the default was filled in above.
        /// </summary>
        private static bool SameTuple(List<AspectTupleContextMember> a, List<AspectTupleContextMember> b)
        {
            return a.Count == b.Count && a.Zip(b, (x, y) => x.Aspect == y.Aspect
                && Equals(x.ExplicitMember, y.ExplicitMember) && Equals(x.TypedMember, y.TypedMember)
                && x.DateInstant == y.DateInstant && x.DateStart == y.DateStart && x.DateEnd == y.DateEnd).All(s => s);
        }
    }
}
