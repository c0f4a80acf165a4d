/*
 * Supplies open-aspect tuples to table building for the table selected in the context. It first
 * registers the requested axis with the context's tuple instance creator, then reads the package's
 * saved tuple sets for that table's role. GetOpenAspects climbs from the parent node to its
 * Breakdown to find the axis and picks the matching TableTuples entry. It keeps tuples that belong
 * to the parent and name the requested aspect, drops members the context filter has deselected,
 * and wraps each remaining member as a typed-dimension, explicit-dimension, instant or duration
 * aspect. The taxonomy is taken from the data service once at construction, while the context's
 * state is read again on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Table;
using XBRLConverter.TaxonomyCategories;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy.Aspect;
using System.Xml;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Информация для получения контекстных данных для таблицы?
    /// </summary>
    public class XBRLConvetrerInformationProviderCtx : InformationProvider
    {
        /// <summary>
        /// Data service that supplies the taxonomy at construction and the package whose saved
        /// tuple sets are searched by role.
        /// </summary>
        protected IDataService _data;
        /// <summary>
        /// Context read on every call: selected table, selected Z headers and their count, filter,
        /// and tuple instance creator.
        /// </summary>
        protected IXBRLConverterContext _ctx;
        public XBRLConvetrerInformationProviderCtx(IDataService data, IXBRLConverterContext ctx)
        {
            this._data = data;
            this._ctx = ctx;

            // Set once here, so the data service's taxonomy must already be loaded; typed-domain
            // concept lookups in GetOpenAspects go through it.
            this.Taxonomy = _data.TaxonomyInfo.Taxonomy;
        }


        /// <summary>
        /// Delegates unchanged to the base implementation.
        /// </summary>
        public override string EvaluateExpression(string expression)
        {
            return base.EvaluateExpression(expression);
        }

        /// <summary>
        /// Cached instance document; it stays null until the InstanceDocument getter first runs.
        /// </summary>
        XmlNode instanceDocument;
        public override XmlNode InstanceDocument
        {
            get
            {
                // Built on first read and reused by later reads; as created here it holds only an
                // empty xbrl root element in the XBRL 2003 instance namespace.
                if (instanceDocument == null)
                {
                    var doc = new XmlDocument();
                    var r = doc.CreateElement("xbrl", "http://www.xbrl.org/2003/instance");
                    doc.AppendChild(r);
                    this.instanceDocument = doc;
                }

                return instanceDocument;
            }
        }


        /// <summary>
        /// .//conversion.TaxonomyInformationProvider.cs : это метод создания OpenAspectTuple, у родителя создается по isTuple, что отличает AspectOpen от TupleOpenAspectNode
        /// </summary>
        /// <param name="aspectName"></param>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        public override List<TupleOpenAspectNode> GetOpenAspects(string aspectName, IParentChild parentNode)
        {
            // Stays empty when no table is selected, the role has no saved tuple sets, or no entry
            // matches, so callers get an empty list, not null.
            List<TupleOpenAspectNode> listTupleOpenAspect = new List<TupleOpenAspectNode>();

            // These aspect names are rejected before any registration; every other name is treated
            // below as a dimension QName or an aspect name.
            if (aspectName == "concept" || aspectName == "entityIdentifier"
                || aspectName == "unit")
            {
                throw new NotImplementedException("Не поддерживается " + aspectName);//mon_001
            }



            // With no selected table nothing is registered and the empty list is returned.
            if (_ctx.SelectedTable != null)
            {
                // вычисление оси для которой запрашиваются кортежи
                IParentChild ocn = parentNode;
                bool isFindAxis = false;
                Axis axis = Axis.Y;
                // Starts at parentNode itself and follows Parent links; the nearest Breakdown sets
                // the axis, and reaching null without one throws.
                while (ocn != null)
                {
                    var b = ocn as Breakdown;
                    if (b != null)
                    {
                        axis = b.Axis;
                        isFindAxis = true;
                        break;
                    }
                    ocn = ocn.Parent;
                }
                if (!isFindAxis)
                    throw new Exception("Не найдена ось для получения кортежей при построении таблицы");

                // Stays null for a Breakdown parent; for a Node parent it carries that node's id
                // into the registration below.
                string parentNodeId = null;
                var n = parentNode as Node;
                if (n != null)
                {
                    parentNodeId = n.IdNode;
                }

                // Registration happens before the saved tuples are read; a Z-axis request passes
                // null instead of the selected Z headers. An AspectNode parent fails this test and
                // is not a Breakdown either, so nothing is registered for it.
                if (parentNode is Node && !(parentNode is AspectNode))
                {
                    _ctx.TupleInstanceCreator.AddToTups(_ctx.SelectedTable.Role, axis, axis == Axis.Z ? null : _ctx.SelectedZHeaders, parentNodeId);
                }
                else
                {
                    Breakdown pbd = parentNode as Breakdown;
                    if (pbd != null)
                    {
                        // Among sibling breakdowns on the same axis, sorted by Order, end becomes
                        // the first one unless pbd is itself first. Example: siblings with Order
                        // 1, 2, 3 and pbd at Order 3 give end = Order 1; pbd at Order 1 breaks at
                        // once and leaves end null.
                        var w = pbd.Parent.Children.Where(p => p is Breakdown).Select(p => p as Breakdown);
                        Breakdown end = null;
                        foreach (var a in w.Where(p => p.Axis == pbd.Axis).OrderBy(p => p.Order))
                        {
                            if (a == pbd)
                                break;
                            if (end == null)
                                end = a;
                        }

                        if (end != null)
                        {
                            // Each closed leaf of that first breakdown is registered as a parent
                            // id, so tuples for pbd are registered under every such leaf; leaves
                            // of other kinds are skipped.
                            List<IParentChild> l = GetLeaves(end);
                            foreach (ClosedNode node in l.Where(p => p is ClosedNode).Select(p => p as ClosedNode))
                            {
                                _ctx.TupleInstanceCreator.AddToTups(_ctx.SelectedTable.Role, axis, axis == Axis.Z ? null : _ctx.SelectedZHeaders, node.IdNode);
                            }
                        }
                        else
                            _ctx.TupleInstanceCreator.AddToTups(_ctx.SelectedTable.Role, axis, axis == Axis.Z ? null : _ctx.SelectedZHeaders, null);
                    }
                }


                // В этом месте осуществлено построение Таблицы. Теперь можно вычислять кортежи:

                //fix открытого аспекта кортежа : в процессе создания таблицы осуществлеяется вычисление ячейки слоя Z, результатом вычисления должны быть сформированы кортежи
                // fix кортежа конкретной таблицы: например, ОФП "ДОБАВОЧНЫЙ КАПИТАЛ" может иметь разные кортежи в зависимости если эта форма разопубликована дважды

                TableTuples tableTuples = null;
                Package package = _data.Package;
                // A role with no saved tuple sets leaves tableTuples null and the method returns
                // the empty list.
                if (package.TableTuples.Keys.Contains(_ctx.SelectedTable.Role))
                {
                    List<TableTuples> l = package.TableTuples[_ctx.SelectedTable.Role];


                    // With a Z header selected, a Z-axis request takes the saved entry whose AxisZ
                    // equals the selected headers, and X/Y requests take their own axis's entry
                    // for the selected headers. Without one, Z takes any Z entry and X/Y take their
                    // own axis with no AxisZ. The first match wins.
                    if (_ctx.SelectedZHeaders != null && _ctx.ZHeadersCount > 0) // есть заголовок по Z =ai+
                        tableTuples = l.Where(p => ((axis == Axis.Z && p.Axistype == Axis.Z && p.AxisZ != null && p.AxisZ.Equals(_ctx.SelectedZHeaders))
                         || (axis != Axis.Z && p.Axistype == axis && p.AxisZ != null && p.AxisZ.Equals(_ctx.SelectedZHeaders)))).FirstOrDefault();
                    else // нет заголовка по Z
                        tableTuples = l.Where(p => ((axis == Axis.Z && p.Axistype == Axis.Z)
                      || (axis == p.Axistype && p.AxisZ == null))).FirstOrDefault();

                    if (tableTuples != null)
                    {
                        // Fallback parent member used when no tuple's Member2 has the AspectNode's
                        // id.
                        TupleMember rootMember = TupleMember.RootTupleMember;
                        var tupleTuples = new List<TableTuple>();

                        // For an AspectNode parent, the tuple whose Member2 is that node supplies
                        // the parent member. The kept tuples are its children, meaning tuples
                        // whose Member1 has that id and whose Member2 names aspectName as
                        // dimension QName or aspect name.
                        if (parentNode is AspectNode parentAspectNode)
                        {
                            parentNodeId = parentAspectNode.IdNode;
                            TableTuple tupleTupleRoot = tableTuples.Tuples.Where(p => p.Member2.Id == parentNodeId).FirstOrDefault();
                            if (tupleTupleRoot != null)
                            {
                                rootMember = tupleTupleRoot.Member2;
                            }

                            tupleTuples = tableTuples.Tuples.Where(t => t.Member1.Id == rootMember.Id && (t.Member2.DimensionQname == aspectName || t.Member2.AspectName == aspectName)).ToList();
                        }
                        else
                        {
                            // For any other Node, Member1 is compared with the node's id directly.
                            if (parentNode is Node parentNodeLev)
                            {
                                parentNodeId = parentNodeLev.IdNode;
                                tupleTuples = tableTuples.Tuples.Where(t => t.Member1.Id == parentNodeId && (t.Member2.DimensionQname == aspectName || t.Member2.AspectName == aspectName)).ToList();
                            }
                            else
                            {
                                // For a Breakdown parent, every tuple whose Member2 names the
                                // aspect is kept, whatever its parent member.
                                Breakdown pbdLev = parentNode as Breakdown;
                                if (pbdLev != null)
                                {
                                    tupleTuples = tableTuples.Tuples.Where(t => t.Member2.DimensionQname == aspectName || t.Member2.AspectName == aspectName).ToList();
                                }
                            }
                        }

                        // Each kept tuple becomes one node, in list order; Member2 kinds other
                        // than the four handled below add nothing.
                        foreach (var t in tupleTuples)
                        {
                            var tupleMember = t.Member2;
                            if (tupleMember is TupleMemberTyped tmt)
                            {
                                // A member is skipped only when the filter has its dimension,
                                // lists a member with the same display name as the typed value,
                                // and marks it unselected; a missing dimension or member keeps it.
                                if (_ctx.Filter != null)
                                {
                                    FilterDimension d = _ctx.Filter.Dimensions.FirstOrDefault(p => p.Qname == tmt.DimensionQname.GetQname());
                                    if (d != null)
                                    {
                                        FilterMember fm = d.Members.FirstOrDefault(p => p.DisplayName == tmt.MemberValue);
                                        if (fm?.IsSelected == false)
                                            continue;
                                    }
                                }


                                // The typed value needs an element name: the concept for
                                // aspectName is looked up, its TypedDomainRef is resolved, and the
                                // first Concept found supplies name and namespace; if none is
                                // found, an exception is thrown.
                                var xmlDoc = new XmlDocument();
                                var qn = aspectName.GetQname();
                                var c = Taxonomy.GetConceptByQname(qn);
                                var list = Taxonomy.GetElementByHref(c.TypedDomainRef);
                                System.Xml.XmlQualifiedName qn2 = null;
                                foreach (var element in list)
                                {
                                    if (element is Concept lc)
                                    {
                                        qn2 = lc.Qname;
                                        break;
                                    }
                                }
                                if (qn2 == null)
                                    throw new Exception("Не найдено имя элемента для домена " + c.TypedDomainRef);
                                // The element's only content is the member's value as text.
                                var inner = xmlDoc.CreateElement(qn2.Name, qn2.Namespace);
                                inner.AppendChild(xmlDoc.CreateTextNode(tmt.MemberValue));
                                // Each node carries the member id, the parent member id from
                                // Member1, and the member's ForDataEntry flag.
                                listTupleOpenAspect.Add(new TupleOpenAspectNode(new AspectTypedDimension(this, tmt.DimensionQname.GetQname(),
                                    false, inner), tmt.Id, t.Member1.Id, tmt.ForDataEntry));
                            }
                            else
                            {
                                tupleMember = t.Member2;
                                if (tupleMember is TupleMemberExplicit tme)
                                {
                                    if (_ctx.Filter != null)
                                    {
                                        // Explicit members are matched in the filter by member
                                        // QName, not by display name.
                                        FilterDimension d = _ctx.Filter.Dimensions.FirstOrDefault(p => p.Qname == tme.DimensionQname.GetQname());
                                        if (d != null)
                                        {
                                            FilterMember fm = d.Members.FirstOrDefault(p => p.Qname == tme.MemberQname.GetQname());
                                            if (fm?.IsSelected == false)
                                                continue;
                                        }
                                    }

                                    listTupleOpenAspect.Add(new TupleOpenAspectNode(new AspectExplicitDimension(this, tme.DimensionQname.GetQname(), false,
                                    tme.MemberQname.GetQname()), tme.Id, t.Member1.Id, tme.ForDataEntry));
                                }
                                else
                                {
                                    // Period members bypass the filter; the stored date text is
                                    // placed inside an xs:date(' ') literal for the period aspect.
                                    if (t.Member2 is TupleMemberPeriodInstant tmpi)
                                    {
                                        listTupleOpenAspect.Add(new TupleOpenAspectNode(new AspectPeriod(this,
                                        new AspectPeriodInstant(this, "xs:date('" + tmpi.Date + "')")), tmpi.Id, t.Member1.Id, tmpi.ForDataEntry));
                                    }
                                    else
                                    {
                                        if (t.Member2 is TupleMemberPeriodDuration tmpd)
                                        {
                                            // Duration members produce start and end literals
                                            // built the same way.
                                            listTupleOpenAspect.Add(new TupleOpenAspectNode(new AspectPeriod(this,
                                            new AspectPeriodDuration(this, "xs:date('" + tmpd.DateStart + "')", "xs:date('" + tmpd.DateEnd + "')")), tmpd.Id, t.Member1.Id, tmpd.ForDataEntry));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            return listTupleOpenAspect;
        }


        /// <summary>
        /// Возвращает полный список детей (в глубину)
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        private List<IParentChild> GetLeaves(IParentChild start)
        {
            // Collects leaves depth first, keeping child order; a start with no children returns a
            // list holding only itself. Example: A with children B (children C, D) and E gives [C,
            // D, E].
            var list = new List<IParentChild>();
            if (start.Children.Any())
            {
                foreach (var child in start.Children)
                {
                    if (child.Children.Any())
                    {
                        var b = this.GetLeaves(child);
                        list.AddRange(b);
                    }
                    else
                    {
                        list.Add(child);
                    }
                }
            }
            else
            {
                list.Add(start);
            }

            return list;
        }
    }

    /// <summary>
    /// Класс для сортировки детей открытого аспекта кортежей
    /// </summary>
    class TupleOpenAspectNodeSort : TupleOpenAspectNode
    {
        /// <summary>
        /// Adds only a Sort string to the base node, empty by default; every other argument goes to
        /// the base constructor.
        /// </summary>
        public TupleOpenAspectNodeSort(Aspect aspect, string idNode = null,string idParentNode = null, bool forDataEntry = false, string sort = "") : base(aspect, idNode, idParentNode, forDataEntry)
        {
            this.Sort = sort;
        }
        public string Sort
        {
            set;
            get;
        }
    }


}
