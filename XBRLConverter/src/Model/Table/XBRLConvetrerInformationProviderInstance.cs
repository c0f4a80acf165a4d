/*
 * Supplies the possible values of an open aspect while a table is built, taken from tuple
 * combinations stored in the data package under the selected table's role. GetOpenAspects first
 * finds the axis of the nearest breakdown above the requested node. It then picks that axis's
 * tuple set, taking account of the selected Z header, and keeps the tuples that belong under the
 * node. Each kept tuple becomes a typed-dimension, explicit-dimension or period aspect value,
 * unless the user's dimension filter deselects it. The services are resolved when the object is
 * created, and the package and main view model must already hold a table and tuples. Parameters
 * builds the expression variables lazily from the taxonomy parameters.
 */
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XBRLConverter.Expression;
using XBRLConverter.Infrastructure;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Aspect;
using XBRLConverter.Taxonomy.Table;
using XBRLConverter.ViewModel;

namespace XBRLConverter.Model.Table
{
    /// <summary>
    /// Класс для получения информации XBRLConvetrer
    /// </summary>
    public class XBRLConvetrerInformationProviderInstance : InformationProvider
    {
        /// <summary>
        /// Данные приложения
        /// </summary>
        protected IDataService _data = ServiceLocator.Current.GetInstance<IDataService>();

        /// <summary>
        /// Supplies the selected table and the Z headers that GetOpenAspects reads on every call;
        /// the `as` cast leaves this null when the registered view model is of another type.
        /// </summary>
        protected MainViewModel _mvm = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
        /// <summary>
        /// Used only by Parameters, to record parameters whose evaluation throws.
        /// </summary>
        protected ILogService _log = ServiceLocator.Current.GetInstance<ILogService>();

        /// <summary>
        /// Возвращает возможные значения указанного аспекта
        /// </summary>
        /// <param name="aspectName">Имя аспекта</param>
        /// <param name="parentNode">Родительский узел аспекта</param>
        /// <returns>Возможные значения аспекта</returns>
        public override List<TupleOpenAspectNode> GetOpenAspects(string aspectName, IParentChild parentNode)
        {
            // These three aspect names are rejected before any lookup, so callers get
            // NotImplementedException rather than an empty list.
            if (aspectName == "concept" || aspectName == "entityIdentifier" || aspectName == "unit")
            {
                throw new NotImplementedException("Не поддерживается " + aspectName);
            }

            List<TupleOpenAspectNode> list = new List<TupleOpenAspectNode>();

            // With no table selected there is nothing to look up, and the caller gets an empty
            // list rather than an error.
            if (_mvm.SelectedTable == null)
            {
                return list;
            }

            // Tuple sets are keyed by table role, so a role with no stored tuples also yields an
            // empty list.
            if (!_data.Package.TableTuples.Keys.Contains(_mvm.SelectedTable.Role))
            {
                return list;
            }

            List<TableTuples> tupless = _data.Package.TableTuples[_mvm.SelectedTable.Role];

            // Определяем ось
            IParentChild parent = parentNode;
            // The walk starts at parentNode itself and follows Parent links until the first
            // Breakdown; that breakdown's Axis decides which tuple set applies.
            bool foundAxis = false;
            Axis axis = Axis.None;
            while (parent != null)
            {
                Breakdown breakdown;
                if ((breakdown = parent as Breakdown) != null)
                {
                    axis = breakdown.Axis;
                    foundAxis = true;
                    break;
                }

                parent = parent.Parent;
            }

            // A node with no breakdown above it is treated as a broken table definition and
            // throws, unlike missing data, which returns empty.
            if (!foundAxis)
                throw new Exception("Не найдена ось для получения кортежей при построении таблицы");


            TableTuples tuples = null;
            // With Z headers present, only combinations of this axis that match the selected Z
            // header are taken.
            if (_mvm.ZHeaders?.SelectedZHeaders != null && _mvm.ZHeaders.ZHeaders.Count > 0)
            {
                // Object.Equals tolerates a null AxisZ, and only the first matching set is used.
                tuples = tupless.Where(p =>
                    (axis == p.Axistype)
                        && Equals(p.AxisZ, _mvm.ZHeaders?.SelectedZHeaders)
              ).FirstOrDefault();
            }
            else
            {
                // Without Z headers, a Z axis takes any Z set, while other axes take only sets
                // with no AxisZ; for example, an X set that carries an AxisZ is skipped here.
                tuples = tupless.Where(p =>
                    ((axis == Axis.Z && p.Axistype == Axis.Z)
                        || (axis == p.Axistype && p.AxisZ == null)
                    ) 
              ).FirstOrDefault();
            }

            if (tuples == null)
            {
                // Ничего не нашли для данной оси
                return list;
            }

            // Stays the root member when the parent aspect node is not found among the tuples'
            // second members, so the lookup below then returns top-level values.
            TupleMember parentMember = TupleMember.RootTupleMember;

            // Определяем, что это
            List<TableTuple> lTuples = new List<TableTuple>();
            AspectNode aspectNode;
            // The children are chosen by the kind of parent node: AspectNode, Node or Breakdown.
            // Any other kind leaves lTuples empty, and the result is then empty.
            if ((aspectNode = parentNode as AspectNode) != null)
            {
                string parentNodeId = null;
                AspectNode parentAspectNode;
                if ((parentAspectNode = (parentNode as AspectNode)) != null)
                {
                    parentNodeId = parentAspectNode.IdNode;
                }

                // Finds the tuple that produced the parent aspect node, by its second member's Id.
                // Its children are the tuples whose Member1 is that member and whose second member
                // matches aspectName by dimension qname or aspect name.
                TableTuple tableTuple = tuples.Tuples.Where(p => p.Member2.Id == parentNodeId).FirstOrDefault();
                if (tableTuple != null)
                {
                    parentMember = tableTuple.Member2;
                }

                // Сам обьект является аспектом
                lTuples = tuples.Tuples.Where(t =>
                    t.Member1.Id == parentMember.Id && (t.Member2.DimensionQname == aspectName ||
                                                        t.Member2.AspectName == aspectName)
                ).ToList();
            }
            else
            {
                Node node;
                if ((node = parentNode as Node) != null)
                {
                    // Это ряд
                    string parentNodeId = node.IdNode;
                    // For a row node, its IdNode is compared directly with Member1.Id, with no
                    // intermediate tuple lookup.
                    lTuples = tuples.Tuples.Where(t => t.Member1.Id == parentNodeId
                        && (t.Member2.DimensionQname == aspectName || t.Member2.AspectName == aspectName)
                    ).ToList();
                }
                else
                {
                    Breakdown breakdown;
                    if ((breakdown = parentNode as Breakdown) != null)
                    {
                        // Directly under a breakdown, every tuple for the aspect is taken,
                        // whatever its Member1.
                        lTuples = tuples.Tuples.Where(t => (t.Member2.DimensionQname == aspectName ||
                                                        t.Member2.AspectName == aspectName)
                        ).ToList();
                    }
                }
            }

            // Each kept tuple yields at most one node, built according to its second member's
            // kind; members of any other kind are dropped silently.
            foreach (var tableTuple in lTuples)
            {
                TupleMemberTyped tmt;
                if ((tmt = tableTuple.Member2 as TupleMemberTyped) != null)
                {
                    if (_data.Filter != null)
                    {
                        // A typed member is hidden only when its dimension is in the filter and
                        // the entry whose display name equals the member value is deselected;
                        // members absent from the filter are kept.
                        FilterDimension filterDimension = _data.Filter.Dimensions.FirstOrDefault(p => p.Qname == QnameExtension.GetQname(tmt.DimensionQname));
                        if (filterDimension != null)
                        {
                            FilterMember filterMember = filterDimension.Members.FirstOrDefault(
                                p => p.DisplayName == tmt.MemberValue);
                            if (filterMember != null && filterMember.IsSelected == false)
                            {
                                // Фильтруем
                                continue;
                            }
                        }
                    }

                    // A typed dimension value has to be an XML element, so aspectName is resolved
                    // to the dimension concept, and its TypedDomainRef is followed to find the
                    // element's name.
                    XmlDocument document = new XmlDocument();
                    XmlQualifiedName elementQname = QnameExtension.GetQname(aspectName);
                    IConcept concept = Taxonomy.GetConceptByQname(elementQname);
                    var elements = Taxonomy.GetElementByHref(concept.TypedDomainRef);

                    XmlQualifiedName qnameProducts = null;
                    // The first Concept among the referenced elements gives the qualified name;
                    // other element kinds are skipped.
                    foreach(IHrefElement e in elements)
                    {
                        Concept c;
                        if ((c = e as Concept) != null)
                        {
                            qnameProducts = c.Qname;
                            break;
                        }
                    }
                    // A typed domain with no concept behind it cannot form a value, so the whole
                    // call fails here.
                    if (qnameProducts == null)
                        throw new Exception(@"Не найдено имя элемента для домена " + concept.TypedDomainRef);

                    // The element takes the domain concept's name and namespace and carries the
                    // member value as its only text.
                    XmlElement valueElementProducts = document.CreateElement(qnameProducts.Name, qnameProducts.Namespace);
                    valueElementProducts.AppendChild(document.CreateTextNode(tmt.MemberValue));

                    // The node carries its own member Id and its parent's Member1 Id, so later
                    // calls for nested aspects can find their tuples through the lookup above.
                    list.Add(new TupleOpenAspectNode(new AspectTypedDimension(this,
                        QnameExtension.GetQname(tmt.DimensionQname), false, valueElementProducts), tmt.Id,
                        tableTuple.Member1.Id, false)); 
                }
                else
                {
                    TupleMemberExplicit tme;
                    if ((tme = tableTuple.Member2 as TupleMemberExplicit) != null)
                    {
                        if (_data.Filter != null)
                        {
                            // Explicit members are matched against the filter by member qname
                            // rather than by display name; the skip rule is the same as for typed
                            // members.
                            FilterDimension filterDimension = _data.Filter.Dimensions.FirstOrDefault(p => p.Qname == QnameExtension.GetQname(tme.DimensionQname));
                            if (filterDimension != null)
                            {
                                FilterMember filterMember = filterDimension.Members.FirstOrDefault(
                                    p => p.Qname == QnameExtension.GetQname(tme.MemberQname));
                                if (filterMember != null && filterMember.IsSelected == false) 
                                {
                                    // Фильтруем
                                    continue;
                                }
                            }
                        }

                        list.Add(new TupleOpenAspectNode(new AspectExplicitDimension(this,
                            QnameExtension.GetQname(tme.DimensionQname), false, QnameExtension.GetQname(tme.MemberQname)), tme.Id,
                            tableTuple.Member1.Id, false));
                    }
                    else
                    {
                        TupleMemberPeriodInstant tmpi;
                        if ((tmpi = tableTuple.Member2 as TupleMemberPeriodInstant) != null)
                        {
                            // The stored date string is wrapped as an XPath literal: a Date of D
                            // becomes the expression xs:date('D').
                            list.Add(new TupleOpenAspectNode(new AspectPeriod(this, new AspectPeriodInstant(this, @"xs:date('" + tmpi.Date + @"')")), tmpi.Id,
                                tableTuple.Member1.Id, false));
                        }
                        else
                        {
                            TupleMemberPeriodDuration tmpd;
                            if ((tmpd = tableTuple.Member2 as TupleMemberPeriodDuration) != null)
                            {
                                // A duration gets two such literals, one built from DateStart and
                                // one from DateEnd.
                                list.Add(new TupleOpenAspectNode(new AspectPeriod(this, new AspectPeriodDuration(this, @"xs:date('" + tmpd.DateStart + @"')", @"xs:date('" + tmpd.DateEnd + @"')")), tmpd.Id,
                                    tableTuple.Member1.Id, false));
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Возвращает список параметров
        /// </summary>
        public override List<IExpressionVariable> Parameters
        {
            get
            {
                // Built once on first read and then cached in the inherited _parameters field;
                // later reads return the same list.
                if (_parameters == null)
                {
                    _parameters = new List<IExpressionVariable>();
                    foreach (var parameter in Taxonomy.Parameters)
                    {
                        try
                        {
                            // Each parameter is evaluated against InstanceDocument at the time of
                            // this first read.
                            _parameters.Add(new XPath2ExpressionVariable(parameter.Name, parameter.GetValue(InstanceDocument), false));
                        }
                        catch (Exception ex)
                        {
                            // A failing parameter is logged and left out, so the list can hold
                            // fewer entries than Taxonomy.Parameters.
                            _log.Write(string.Format(@"Ошибка при вычислении параметра {0}:", parameter.Name), LogLevelEnum.Error, ex);
                        }
                    }
                }

                return _parameters;
            }
        }
    }
}
