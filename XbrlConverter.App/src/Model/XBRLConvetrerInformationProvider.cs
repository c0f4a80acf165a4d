/*
 * Builds the open-aspect entries that a table layout needs for a node, using the tuples stored in
 * the loaded package, and exposes taxonomy parameters as expression variables. GetOpenAspects
 * walks up from the node to its breakdown to find the axis. It then asks the package's tuple
 * creator to fill tuples for that node, or for the leaves of an earlier breakdown. Next it picks
 * the tuple set for the selected table role that matches the axis and the current Z selection.
 * Finally it turns each tuple for the requested aspect into a typed-dimension, explicit-dimension
 * or period aspect, skipping members the active filter has deselected. The selected table, Z
 * headers, filter and package all come from shared services, so results depend on the current UI
 * state.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlConverter.App;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Instance;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using Table = XbrlTaxonomyNet.Table;
using Aspect = XbrlTaxonomyNet.Aspect;
using XPath2ExpressionNet;

namespace XbrlConverter.Model
{
    public class XBRLConvetrerInformationProvider: InformationProvider
    {
        /// <summary>
        /// These services are resolved from the default container once, when the provider is
        /// constructed, so the container must already be set up; the members below use them without
        /// null checks.
        /// </summary>
        protected IDataService _data = Ioc.Default.GetService<IDataService>();
        protected MainViewModel _mvm = Ioc.Default.GetService<MainViewModel>();
        protected ILogService _log = Ioc.Default.GetService<ILogService>();

        public override List<TupleOpenAspectNode> GetOpenAspects(string aspectName, IParentChild parentNode)
        {
            // Concept, entity identifier and unit aspects are rejected before any state is read;
            // only dimension and period aspects are turned into nodes further down.
            if (aspectName == "concept" || aspectName == "entityIdentifier" || aspectName == "unit")
            {
                throw new NotImplementedException($"Не поддерживается {aspectName}");
            }

            // Если не выбрана таблица, возвращаем пустой список
            List<TupleOpenAspectNode> ret = new List<TupleOpenAspectNode>();
            // Tuples are keyed by the table role, so with no table selected there is nothing to
            // look up.
            if (_mvm.SelectedTable == null)
            {
                return ret;
            }

            // Ось, к которой принадлежит узел
            IParentChild parent = parentNode;
            // The walk starts at parentNode itself and stops at the nearest Breakdown, whose Axis
            // selects the tuple set later on. The COLUMN start value is only a placeholder: if no
            // breakdown is found, the method throws instead of using it.
            bool found = false;
            Table.Axis axis = Table.Axis.COLUMN;
            while (parent != null)
            {
                if (parent is Table.Breakdown)
                {
                    Table.Breakdown bd = (Table.Breakdown)parent;
                    axis = bd.Axis;
                    found = true;
                    break;
                }
                parent = parent.Parent;
            }
            if(!found)
            {
                throw new Exception($"Не найдена ось для получения кортежей при построении таблицы");
            }

            string nodeid = null;
            // nodeid stays null for anything that is not a Node, such as a Breakdown; the branches
            // below rely on this.
            if (parentNode is XbrlTaxonomyNet.Table.Node n)
            {
                nodeid = n.IdNode;
            }

            // Наполняем кортежами сам узел
            if (parentNode is XbrlTaxonomyNet.Table.Node && !(parentNode is XbrlTaxonomyNet.Table.AspectNode))
            {
                // Only plain nodes, not aspect nodes, get tuples created for their own id. The Z
                // selection is passed on every axis except OPENINGS, where tuples are not tied to
                // a Z slice.
                _data.Package.AspectTupleInstanceCreator.AddToTups(
                    _mvm.SelectedTable.Role,
                    axis,
                    _data.Context,
                    (axis == Table.Axis.OPENINGS) ? null : _mvm.ZHeaders?.SelectedZHeaders,
                    nodeid);
            }

            // Для разреза смотрим на родителей этого разреза
            else if (parentNode is XbrlTaxonomyNet.Table.Breakdown pbd)
            {
                // Среди братьев разреза выбираем его позицию
                IEnumerable<Table.Breakdown> bds = pbd.Parent.Children.Where(p => p is Table.Breakdown).Select(p => p as Table.Breakdown);
                // Sibling breakdowns on the same axis are visited by Order until pbd is reached,
                // and start keeps the first one seen. For example, with orders 1, 2 and 3 and pbd
                // at 3, start is the breakdown with order 1, not order 2; with pbd at 1, start
                // stays null.
                Table.Breakdown start = null;
                foreach (Table.Breakdown bd in bds.Where(p => p.Axis == pbd.Axis).OrderBy(p => p.Order))
                {
                    if (bd == pbd)
                    {
                        break;
                    }
                    if (start == null)
                    {
                        start = bd;
                    }
                }

                // When an earlier breakdown exists, tuples are created for every closed leaf under
                // it, so each of its rows or columns can carry its own open members.
                if (start != null)
                {
                    // Добавляем кортежи для всех узлов
                    foreach (Table.ClosedNode child in GetLeaves(start).Where(l => l is Table.ClosedNode).Select(l => l as Table.ClosedNode))
                    {
                        _data.Package.AspectTupleInstanceCreator.AddToTups(
                            _mvm.SelectedTable.Role,
                            axis,
                            _data.Context,
                            (axis == Table.Axis.OPENINGS) ? null : _mvm.ZHeaders?.SelectedZHeaders,
                            child.IdNode);
                    }
                }
                else
                {
                    // With no earlier breakdown on the axis, tuples are created once with a null
                    // node id, which is not tied to any header node.
                    _data.Package.AspectTupleInstanceCreator.AddToTups(
                                _mvm.SelectedTable.Role,
                                axis,
                                _data.Context,
                                (axis == Table.Axis.OPENINGS) ? null : _mvm.ZHeaders?.SelectedZHeaders,
                                null);
                }
            }

            // Получаем кортежи
            TableTuples tt = null;
            // If the role has no tuple sets, the result is an empty list, although AddToTups above
            // may already have changed the package.
            if (_data.Package.TableTuples.Keys.Contains(_mvm.SelectedTable.Role))
            {
                List<TableTuples> tts = _data.Package.TableTuples[_mvm.SelectedTable.Role];

                // Если есть редактирование по z, пробуем найти подходящие таблицы с кортежами
                if (_mvm.ZHeaders?.SelectedZHeaders != null && _mvm.ZHeaders?.ZHeaders.Count > 0)
                {
                    // With an active Z selection, an OPENINGS tuple set matches whatever its Z is.
                    // Other axes need an AxisZ equal to the selected Z headers. The first match in
                    // list order is used.
                    tt = tts.Where(p =>
                        (axis == Table.Axis.OPENINGS && p.Axistype == Table.Axis.OPENINGS) ||
                        (axis == p.Axistype && (p.AxisZ?.Equals(_mvm.ZHeaders?.SelectedZHeaders) ?? false)))
                        ?.FirstOrDefault();
                }
                else
                {
                    // Without Z editing, only sets with no Z binding match on the non-OPENINGS
                    // axes.
                    tt = tts.Where(p =>
                        (axis == Table.Axis.OPENINGS && p.Axistype == Table.Axis.OPENINGS) ||
                        (axis == p.Axistype && p.AxisZ == null))
                        ?.FirstOrDefault();
                }

                if(tt != null)
                {
                    // The root member is the fallback parent when an aspect node has no tuple that
                    // points to it as Member2.
                    TupleMember m1 = TupleMember.RootTupleMember;
                    HashSet<TableTuple> tups = new HashSet<TableTuple>();
                    // For an aspect node, the tuple whose Member2 has the node's id gives the
                    // parent member. The aspect's tuples are then taken from under that member, so
                    // nested open aspects attach to the right parent.
                    if (parentNode is Table.AspectNode an)  // редактирование в аспекте, разрезе
                    {
                        nodeid = an.IdNode;
                        TableTuple tt2 = tt.GetTuplesByMember2Id(nodeid)?.FirstOrDefault();
                        if (tt2 != null)
                        {
                            m1 = tt2.Member2;
                        }
                        tups = tt.GetTuplesByMember1Id(m1.Id).GetTuplesByAspect(aspectName);
                    }
                    else if (parentNode is Table.Node n2)       // редактирование в y-узле заголовка
                    {
                        nodeid = n2.IdNode;
                        // For a header node, the tuples hang directly under the node's own id as
                        // Member1.
                        tups = tt.GetTuplesByMember1Id(nodeid).GetTuplesByAspect(aspectName);
                    }
                    else if (parentNode is Table.Breakdown)     // редактирование в итоге - ищем все
                    {
                        // For a breakdown (a total), every tuple in the set is scanned. The aspect
                        // name is compared as a string with both the member's dimension QName and
                        // its aspect name.
                        tups = tt.GetTuplesList().Where(t => t.Member2.DimensionQname == aspectName || t.Member2.AspectName == aspectName).ToHashSet();
                    }
                    foreach(TableTuple tup in tups)
                    {
                        // Формируем аспект кортежа
                        if (tup.Member2 is TupleMemberTyped typed)      // типизированное измерение
                        {
                            // The filter applies only when it belongs to the selected table. A
                            // member is skipped only if the filter lists it and it is unselected;
                            // members the filter does not know are kept.
                            if (_data.Filter != null && _data.Filter.TableUri == _mvm.SelectedTable.Role)
                            {
                                FilterDimension fd = _data.Filter.FindDimensionByQname(typed.DimensionQname.GetQname());
                                if(fd != null)
                                {
                                    FilterMember ftmem = fd.FindTypedMemberByValue(typed.MemberValue);
                                    if (ftmem != null)
                                    {
                                        if (!ftmem.IsSelected)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }

                            // The typed value is wrapped in an XML element named after the first
                            // Concept among the elements referenced by the dimension's
                            // TypedDomainRef. If there is no such concept, the method throws. A
                            // MemberValue of "A1" becomes a single element whose text is "A1".
                            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();                 // вложение в item типизированного измерения
                            System.Xml.XmlQualifiedName qnameAspect = aspectName.GetQname();
                            IConcept tp = Taxonomy.GetConceptByQname(qnameAspect);
                            IList<IHrefElement> te = Taxonomy.GetElementByHref(tp.TypedDomainRef);
                            System.Xml.XmlQualifiedName qPeriodName = null;
                            foreach (IHrefElement el in te)
                            {
                                if (el is Concept c)
                                {
                                    qPeriodName = c.Qname;
                                    break;
                                }
                            }
                            if (qPeriodName == null)
                            {
                                throw new Exception($"Не найдено имя элемента для домена {tp.TypedDomainRef}");
                            }
                            System.Xml.XmlElement qname = doc.CreateElement(qPeriodName.Name, qPeriodName.Namespace);    // эдемент типизированного измерения
                            qname.AppendChild(doc.CreateTextNode(typed.MemberValue));
                            // Each node carries the tuple member id, its parent member id
                            // (Member1) and the ForDataEntry flag, so entries can later be traced
                            // back to their tuples.
                            ret.Add(new TupleOpenAspectNode(
                                new Aspect.AspectTypedDimension(
                                    this,
                                    typed.DimensionQname.GetQname(),
                                    false,
                                    qname,
                                    null,
                                    parentNode),
                                typed.Id,
                                tup.Member1.Id,
                                typed.ForDataEntry));
                        }
                        else if (tup.Member2 is TupleMemberExplicit explicitd)      // явное измерение
                        {
                            if (_data.Filter != null && _data.Filter.TableUri == _mvm.SelectedTable.Role)
                            {
                                FilterDimension fd = _data.Filter.FindDimensionByQname(explicitd.DimensionQname.GetQname());
                                if(fd != null)
                                {
                                    FilterMember fmem = fd.FindExplicitMemberByQname(explicitd.MemberQname.GetQname());
                                    if (fmem != null)
                                    {
                                        if (!fmem.IsSelected)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }

                            // The closed dimension is looked up for this dimension, table role and
                            // aspect node. The member's TargetRole is passed on, and it is null
                            // when the closed dimension does not contain the member.
                            System.Xml.XmlQualifiedName memberRef = explicitd.DimensionQname.GetQname();
                            Table.AspectNode aspectNode = Utility.GetAspectNode4Filter(parentNode, aspectName);
                            string targetRole = _data.ClosedDimMembersManager.GetClosedDimension(memberRef, _mvm.SelectedTable.Role, aspectNode, _data.TaxonomyInfo).GetMember(explicitd.MemberQname.GetQname())?.TargetRole;
                            ret.Add(
                                new TupleOpenAspectNode(
                                    new Aspect.AspectExplicitDimension(
                                        this,
                                        explicitd.DimensionQname.GetQname(),
                                        false, 
                                        explicitd.MemberQname.GetQname(),
                                        null,
                                        parentNode,
                                        targetRole),
                                    explicitd.Id,
                                    tup.Member1.Id,
                                    explicitd.ForDataEntry));
                        }
                        else if (tup.Member2 is TupleMemberPeriodInstant instant)        // мгновенный период
                        {
                            // Period members become XPath xs:date literals built from the stored
                            // date strings; an instant uses Date, and a duration uses DateStart
                            // and DateEnd.
                            ret.Add(
                                new TupleOpenAspectNode(
                                    new Aspect.AspectPeriod(
                                        this,
                                        new Aspect.AspectPeriodInstant(
                                            this,
                                            $"xs:date('{instant.Date}')"
                                            ), parentNode),
                                    instant.Id,
                                    tup.Member1.Id,
                                    instant.ForDataEntry));
                        }
                        else if (tup.Member2 is TupleMemberPeriodDuration duration)        // период
                        {
                            ret.Add(
                                new TupleOpenAspectNode(
                                    new Aspect.AspectPeriod(
                                        this,
                                        new Aspect.AspectPeriodDuration(
                                            this,
                                            $"xs:date('{duration.DateStart}')",
                                            $"xs:date('{duration.DateEnd}')"
                                            ), parentNode),
                                    duration.Id,
                                    tup.Member1.Id,
                                    duration.ForDataEntry));
                        }
                    }
                }
            }
            // The list is in tuple order and may be empty if no tuples matched or the filter
            // skipped them all.
            return ret;
        }

        /// <summary>
        /// Collects leaves depth-first in child order, and returns start itself when it has no
        /// children. For a start with children A (which has A1 and A2) and B, the result is A1, A2,
        /// B.
        /// </summary>
        private List<IParentChild> GetLeaves(IParentChild start)
        {
            List<IParentChild> ret = new List<IParentChild>();
            if (start.Children.Any())
            {
                foreach (IParentChild p in start.Children)
                {
                    if (p.Children.Any())
                    {
                        List<IParentChild> leaves = GetLeaves(p);
                        ret.AddRange(leaves);
                    }
                    else
                    {
                        ret.Add(p);
                    }
                }
            }
            else
            {
                ret.Add(start);
            }
            return ret;
        }

        /// <summary>
        /// The list is built on first access and cached in _parameters. Each taxonomy parameter is
        /// evaluated with this provider as its context. A parameter that throws is logged and left
        /// out, and it is not retried later because the cache is already non-null.
        /// </summary>
        public override List<IExpressionVariable> Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = new List<IExpressionVariable>();
                    foreach (Parameter param in Taxonomy.Parameters)
                    {
                        try
                        {
                            // The value is cast with as, so a result that is not IGetXdmValue
                            // gives a variable with a null value rather than an error.
                            _parameters.Add(new XPath2ExpressionVariable(param.Name, param.GetValue(this) as IGetXdmValue, false));
                        }
                        catch (Exception ex)
                        {
                            _log.Write($"Ошибка при вычислении параметра {param.Name}:", LogLevelEnum.Error, ex);
                        }
                    }
                }
                return _parameters;
            }
        }
    }
}
