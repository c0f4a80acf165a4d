/*
 * Supplies the table-rendering engine with the open aspect values of a selected table, taken from
 * tuples held in the converter context rather than from facts in an XBRL instance. GetOpenAspects
 * finds the axis of the nearest breakdown at or above the requested node. It asks the context's
 * tuple creator to register tuples for that node or breakdown. It then picks the tuple set stored
 * for the selected table role and axis, and turns each matching tuple member into a
 * typed-dimension, explicit-dimension or period aspect. The context object is the shared state:
 * the selected role, the z headers, the filter and the tuple stores all come from it. Expressions
 * see a cached instance document that holds only an empty xbrl root element.
 */
using XbrlTaxonomyNet;
using Table = XbrlTaxonomyNet.Table;
using Saxon.Api;
using System.Collections.Generic;
using System;
using System.Linq;
using XPath2ExpressionNet;
using System.Xml;
using System.Xml.XPath;
using XbrlTaxonomyNet.Aspect;

namespace XbrlConverter.Model
{
    public class XBRLConvetrerInformationProviderCtx : InformationProvider
    {
        /// <summary>
        /// Shared context read on every GetOpenAspects call: the selected table role and z headers,
        /// the tuple creator and tuple store, the filter and the closed-dimension manager.
        /// </summary>
        protected IXBRLConverterContext _ctx;

        /// <summary>
        /// just empty instance document
        /// </summary>
        private XdmItem emptyInstanceDocument = null;
        /// <summary>
        /// Taxonomy is set here because the typed-dimension branch of GetOpenAspects and the empty
        /// document's name table both read it; a null taxonomy fails only when those are reached.
        /// </summary>
        public XBRLConvetrerInformationProviderCtx(ITaxonomyXBRL taxonomy, IXBRLConverterContext ctx)
        {
            _ctx = ctx;
            Taxonomy = taxonomy;
        }

        public override string EvaluateExpression(string expression)
        {
            return base.EvaluateExpression(expression);
        }

        /// <summary>
        /// Отдаем пустой документ
        /// </summary>
        /// <param name="processor"></param>
        /// <returns></returns>
        public XdmItem GetEmptyInstanceDocument(Processor processor = null)
        {
            // The processor argument matters only on the first call. Once built, the document is
            // cached and returned unchanged, even when a different processor is passed later.
            Processor p = processor == null ? XPath2Processor.Instance.Processor : processor;

            if (emptyInstanceDocument == null)
            {
                // The document shares the name table of the taxonomy's namespace manager. Its
                // single child is an empty xbrl root element in the XBRL 2003 instance namespace,
                // so expressions evaluated against it see an instance with no facts.
                XmlDocument doc = new XmlDocument(Taxonomy.NamespaceManager.NameTable);
                doc.AppendChild(doc.CreateElement("xbrl", "http://www.xbrl.org/2003/instance"));
                emptyInstanceDocument = p.NewDocumentBuilder().Build(doc);
            }
            return emptyInstanceDocument;
        }

        public override XdmItem InstanceDocument
        {
            get
            {
                // Every access returns the same empty document, built with this provider's
                // Processor on first use.
                return GetEmptyInstanceDocument(Processor);
            }
        }

        /// <summary>
        /// Возвращает раскрытия для оси, действующие в заданном контексте - то есть для заданного родительского IParentChild.
        /// </summary>
        /// <param name="aspectName"></param>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        public override List<TupleOpenAspectNode> GetOpenAspects(string aspectName, IParentChild parentNode)
        {
            // These three aspects have no tuple-based source here, so asking for them throws
            // rather than returning an empty list.
            if (aspectName == "concept" || aspectName == "entityIdentifier" || aspectName == "unit")
            {
                throw new NotImplementedException("Не поддерживается " + aspectName);
            }

            List<TupleOpenAspectNode> res = new List<TupleOpenAspectNode>();


            // Without a selected table role there is nothing to look up, so an empty list is
            // returned before any tuples are registered.
            if (_ctx.SelectedTableRole == null)
            {
                return res;
            }

            // Если выбрана какая то таблица, пробегаемся по дереву от parentNode до корня и ищем breakdownaxis
            IParentChild iterator = parentNode;

            bool isFoundBreakdown = false;
            Table.Axis ax = Table.Axis.y;
            // The walk starts at parentNode itself, so a breakdown passed in directly supplies its
            // own axis. The y default never survives, because the loop either finds a breakdown or
            // the method throws below.
            while (iterator != null)
            {
                Table.Breakdown brknd = iterator as Table.Breakdown;
                if (brknd != null)
                {
                    ax = brknd.Axis;
                    isFoundBreakdown = true;
                    break;
                }

                iterator = iterator.Parent;
            }

            if (!isFoundBreakdown)
            {
                throw new Exception("Не найдена ось для получения кортежей при построении таблицы");
            }

            // Если parentNode левый или верхний заголовок, значит построено меню
            // добавим выбранную комбинацию в кортежи - в нее запишутся данные
            string idParentNode = null;
            Table.Node parentNodeNode = parentNode as Table.Node;
            if (parentNodeNode != null)
            {
                idParentNode = parentNodeNode.IdNode;
            }
            // A header node that is not an aspect node registers tuples under its own id. Z
            // headers are passed for the x and y axes, so tuples are scoped to the current z
            // selection, and null is passed for the z axis itself. An aspect node registers
            // nothing here.
            if (parentNode is Table.Node parentNodeNodeRow && !(parentNode is Table.AspectNode))
            {
                _ctx.TupleInstanceCreator.AddToTups(_ctx.SelectedTableRole, ax, _ctx, ax == Table.Axis.z ? null : _ctx.SelectedZHeaders, idParentNode);
            }
            else
            {
                // Добавляем данные один раз на breakdown
                if (parentNode is Table.Breakdown pbd)
                {
                    // Определяем до какого места обходить
                    // узнаем что за brkd
                    List<Table.Breakdown> brknds = new List<Table.Breakdown>();
                    foreach (Table.Breakdown brknItr in pbd.Parent.Children.Where(p => p is Table.Breakdown).Select(p => p as Table.Breakdown))
                    {
                        brknds.Add(brknItr);
                    }

                    Table.Breakdown prevbrk = null;
                    // Sibling breakdowns on the same axis are walked in Order, and prevbrk keeps
                    // the first one met before parentNode, not the nearest. Example: with siblings
                    // of Order 1, 2 and 3 and parentNode at 3, prevbrk is the Order-1 breakdown;
                    // with parentNode at 1, prevbrk stays null.
                    foreach (Table.Breakdown brk in brknds.Where(p => p.Axis == pbd.Axis).OrderBy(p => p.Order))
                    {
                        if (brk == parentNode)
                        {
                            break;
                        }
                        else
                        {
                            if (prevbrk == null)
                            {
                                prevbrk = brk;
                            }
                        }
                    }

                    if (prevbrk != null)
                    {

                        // When an earlier breakdown exists, tuples are registered once per closed
                        // leaf of its tree, keyed by the leaf id, so each of its rows or columns
                        // gets its own combinations. Leaves of other types are skipped.
                        foreach (Table.ClosedNode row in GetLeaves(prevbrk).Where(l => l is Table.ClosedNode).Select(l => l as Table.ClosedNode))
                        {
                            _ctx.TupleInstanceCreator.AddToTups(_ctx.SelectedTableRole, ax, _ctx, ax == Table.Axis.z ? null : _ctx.SelectedZHeaders, row.IdNode);
                        }
                    }
                    else
                    {
                        // A breakdown with no earlier sibling on its axis registers tuples with a
                        // null parent id.
                        _ctx.TupleInstanceCreator.AddToTups(_ctx.SelectedTableRole, ax, _ctx, ax == Table.Axis.z ? null : _ctx.SelectedZHeaders, null);
                    }
                }
            }



            // Смотрим какие кортежи доступны для выбранной таблицы
            TableTuples curtbls = null;
            if (_ctx.TableTuples.Keys.Contains(_ctx.SelectedTableRole))
            {
                // Обработка кортежей для таблицы
                List<TableTuples> tupls = _ctx.TableTuples[_ctx.SelectedTableRole];

                // Only the first matching tuple set is used. For the z axis any z-typed set
                // matches, whatever the z headers are. For x or y the set must carry z headers
                // equal to the selected ones, or none when no z headers are selected or their
                // count is zero.
                if (_ctx.SelectedZHeaders != null && _ctx.ZHeadersCount > 0)
                {
                    curtbls = tupls.Where(p => (ax == Table.Axis.z && p.Axistype == Table.Axis.z) ||
                        (ax == p.Axistype && p.AxisZ?.Equals(_ctx.SelectedZHeaders) == true)).FirstOrDefault();
                }
                else
                {
                    curtbls = tupls.Where(p => (ax == Table.Axis.z && p.Axistype == Table.Axis.z) ||
                        (ax == p.Axistype && p.AxisZ == null)).FirstOrDefault();
                }


                if (curtbls != null)
                {
                    // Выбираем подходящий кортеж - то есть тот у которого node1 соответствует parentNode.

                    TupleMember member1 = TupleMember.RootTupleMember;
                    // Список кортежей
                    HashSet<TableTuple> filteredTuples = new HashSet<TableTuple>();

                    Table.AspectNode an = parentNode as Table.AspectNode;

                    // For an aspect node the lookup takes two steps. The tuple whose second member
                    // has the node's id supplies the member whose children are wanted; if no such
                    // tuple exists, the root tuple member is used instead. Tuples are then
                    // narrowed to that first member and to aspectName.
                    if (an != null)
                    {
                        // Ищем кортеж где второй узел соответствует idNode
                        string idNode = an.IdNode;

                        TableTuple tpl2 = curtbls.GetTuplesByMember2Id(idNode).FirstOrDefault();
                        if (tpl2 != null)
                        {
                            member1 = tpl2.Member2;
                        }

                        // retrieve the required aspect from this tuple
                        filteredTuples = curtbls.GetTuplesByMember1Id(member1.Id).GetTuplesByAspect(aspectName);
                    }
                    else
                    {
                        Table.Node nd = parentNode as Table.Node;

                        // A header node's own id is used directly as the first-member id.
                        if (nd != null)
                        {                            
                            string idNode = nd.IdNode;
                            filteredTuples = curtbls.GetTuplesByMember1Id(idNode).GetTuplesByAspect(aspectName);
                        }
                        else
                        {
                            // A breakdown takes every tuple in the set whose second member names
                            // this aspect, by dimension QName or by aspect name, whatever its
                            // first member is. Any other parent type leaves the set empty, so the
                            // method returns an empty list.
                            if (parentNode is Table.Breakdown)
                            {
                                filteredTuples = curtbls.GetTuplesList().Where(t => t.Member2.DimensionQname == aspectName || t.Member2.AspectName == aspectName).ToHashSet();
                            }
                        }
                    }

                    // формируем TupleOpenAspectNode
                    // пробегаемся по кортежам
                    foreach (TableTuple tpl in filteredTuples)
                    {
                        // The second member's runtime type decides the aspect kind. Members that
                        // are not typed, explicit, instant or duration are skipped without error.
                        TupleMemberTyped mmbrtpl = tpl.Member2 as TupleMemberTyped;
                        if (mmbrtpl != null)
                        {
                            // если был фильтр - проверяем, чтоб знач. было выбрано
                            if (_ctx.Filter != null)
                            {
                                // A tuple is dropped only when the filter knows this dimension,
                                // finds the member value and that member is explicitly unselected.
                                // An unknown dimension or an unknown value keeps the tuple.
                                FilterDimension fltrdmn = _ctx.Filter.FindDimensionByQname(mmbrtpl.DimensionQname.GetQname());
                                if (fltrdmn != null)
                                {
                                    FilterMember fltrmmbr = fltrdmn.FindTypedMemberByValue(mmbrtpl.MemberValue);
                                    if (fltrmmbr?.IsSelected == false)
                                    {
                                        continue;
                                    }
                                }
                            }

                            // создаем элемент для типизированного измерения.
                            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                            XmlQualifiedName aspq = aspectName.GetQname();
                            IConcept cptdim = Taxonomy.GetConceptByQname(aspq);
                            // The element wrapping the typed value is named after the first
                            // Concept found at the dimension's typed-domain reference. If the
                            // reference resolves to no Concept, the whole call throws.
                            var domains = Taxonomy.GetElementByHref(cptdim.TypedDomainRef);
                            XmlQualifiedName domainqn = null;
                            foreach (IHrefElement eit in domains)
                            {
                                Concept cpt = eit as Concept;
                                if (cpt != null)
                                {
                                    domainqn = cpt.Qname;
                                    break;
                                }
                            }
                            if (domainqn == null)
                            {
                                throw new Exception("Не найдено имя элемента для домена " + cptdim.TypedDomainRef);
                            }
                            // The result is a single domain element whose text is the tuple's
                            // member value; for example, value 42 gives a domain-named element
                            // containing 42, in the domain's namespace.
                            var typedmbr = doc.CreateElement(domainqn.Name, domainqn.Namespace);
                            typedmbr.AppendChild(doc.CreateTextNode(mmbrtpl.MemberValue));

                            // The new node takes the second member's id as its own id and the
                            // first member's id as its parent id, which links it back to the tuple
                            // pair. ForDataEntry is copied from the member.
                            res.Add(new TupleOpenAspectNode(
                                new AspectTypedDimension(this, mmbrtpl.DimensionQname.GetQname(), false, typedmbr, null, parentNode), mmbrtpl.Id, tpl.Member1.Id, mmbrtpl.ForDataEntry));
                        }
                        else
                        {
                            TupleMemberExplicit mmbrexpl = tpl.Member2 as TupleMemberExplicit;
                            if (mmbrexpl != null)
                            {
                                // если был фильтр - проверяем, чтоб знач. было выбрано
                                if (_ctx.Filter != null)
                                {
                                    FilterDimension fltrdmn = _ctx.Filter.FindDimensionByQname(mmbrexpl.DimensionQname.GetQname());
                                    if (fltrdmn != null)
                                    {
                                        // This is the same filter rule as in the typed branch,
                                        // except that the member is matched by QName instead of by
                                        // value.
                                        FilterMember fltrmmbr = fltrdmn.FindExplicitMemberByQname(mmbrexpl.MemberQname.GetQname());
                                        if (fltrmmbr?.IsSelected == false)
                                        {
                                            continue;
                                        }
                                    }
                                }

                                // explicit dimension member of an aspect for explicitly given dimension
                                Table.AspectNode an2 = Utility.GetAspectNode4Filter(parentNode, aspectName);
                                // получаем ссылку на сводную таблицу для участника
                                string targetRole = _ctx.ClosedDimMembersManager.GetClosedDimension(mmbrexpl.DimensionQname.GetQname(), _ctx.SelectedTableRole, an2, this)
                                    .GetMember(mmbrexpl.MemberQname.GetQname())?.TargetRole;

                                // targetRole comes from the closed dimension resolved for this
                                // table role and the nearest aspect node of this aspect. It is
                                // null when GetMember finds no such member.
                                res.Add(new TupleOpenAspectNode(
                                    new AspectExplicitDimension(this, mmbrexpl.DimensionQname.GetQname(), false, mmbrexpl.MemberQname.GetQname(), null, parentNode, targetRole), mmbrexpl.Id, tpl.Member1.Id, mmbrexpl.ForDataEntry));
                            }
                            else
                            {
                                // Period members become xs:date expressions built by string
                                // concatenation: a Date of D yields xs:date('D'). The text is
                                // passed on unparsed, so any format problem surfaces only when the
                                // expression is evaluated.
                                TupleMemberPeriodInstant mmbrinst = tpl.Member2 as TupleMemberPeriodInstant;
                                if (mmbrinst != null)
                                {
                                    // period instant
                                    res.Add(new TupleOpenAspectNode(
                                        new AspectPeriod(this, new AspectPeriodInstant(this, "xs:date('" + mmbrinst.Date + "')"), parentNode), mmbrinst.Id, tpl.Member1.Id, mmbrinst.ForDataEntry));
                                }
                                else
                                {
                                    // A duration builds two such expressions, one from the
                                    // member's start date and one from its end date.
                                    TupleMemberPeriodDuration mmbrdur = tpl.Member2 as TupleMemberPeriodDuration;
                                    if (mmbrdur != null)
                                    {
                                        // period duration
                                        res.Add(new TupleOpenAspectNode(
                                            new AspectPeriod(this, new AspectPeriodDuration(this, "xs:date('" + mmbrdur.DateStart + "')", "xs:date('" + mmbrdur.DateEnd + "')"), parentNode), mmbrdur.Id, tpl.Member1.Id, mmbrdur.ForDataEntry));

                                    }
                                }

                            }
                        }


                    }
                }
            }


            return res;
        }

        /// <summary>
        /// Collects leaves depth-first in child order; a node with no children is returned as its
        /// own single leaf. Example: a start node with children A (which has children A1 and A2)
        /// and B returns [A1, A2, B]. Recursion depth follows the depth of the tree.
        /// </summary>
        private List<IParentChild> GetLeaves(IParentChild start)
        {
            List<IParentChild> res = new List<IParentChild>();
            if (start.Children.Any())
            {
                foreach (IParentChild itm in start.Children)
                {
                    if (itm.Children.Any())
                    {
                        List<IParentChild> lst = GetLeaves(itm);
                        res.AddRange(lst);
                    }
                    else
                    {
                        res.Add(itm);
                    }
                }
            }
            else
            {
                res.Add(start);
            }

            return res;
        }
    }

    /// <summary>
    /// A TupleOpenAspectNode that carries an extra Sort string, empty by default; all other
    /// arguments go straight to the base constructor.
    /// </summary>
    internal class TupleOpenAspectNodeSort : TupleOpenAspectNode
    {
        public TupleOpenAspectNodeSort(Aspect aspect,
            string idNode = null,
            string idParentNode = null,
            bool forDataEntry = false, string sort = "") : base(aspect, idNode, idParentNode, forDataEntry)
        {
            this.Sort = sort;
        }
        public string Sort { get; set; }
    }
}
