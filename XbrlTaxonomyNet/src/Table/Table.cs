/*
 * Builds one table of a table linkbase and renders it as a table-model structure. The constructor
 * follows the table's table-breakdown arcs, creates a Breakdown for each arc and files it under
 * its x, y or z axis. JoinBDsWithAspectNodes then hangs the aspect nodes of later breakdowns on an
 * axis under the leaves of that axis's first breakdown, and drops the merged breakdowns. GetTM
 * turns each axis's remaining breakdowns, taken in Order, into one header block, folding each
 * further breakdown into the accumulated header with ProjectingHeader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.Utilities;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlTaxonomyNet.Table;

public class Table : IParentChild
    {
        private IParentChild _parentNode = null;

        public IParentChild Parent
        {
            get
            {
                return _parentNode;
            }

            set
            {
                _parentNode = value;
            }
        }

        private List<IParentChild> _children = null;
        public List<IParentChild> Children
        {
            get
            {
                if (_children == null) _children = new List<IParentChild>();
                return _children;
            }
        }

        public void AddChild(IParentChild newChild)
        {
            Children.Add(newChild);
            newChild.Parent = this;
        }

        public void RemoveChild(IParentChild newChild)
        {
            Children.Remove(newChild);
            newChild.Parent = null;
        }


        /// <summary>
        /// Breakdowns grouped by axis. The dictionary is created lazily with empty lists for x, y
        /// and z, so the constructor's lookups rely on each arc's axis being one of those three.
        /// </summary>
        private Dictionary<Axis, List<Breakdown>> _bd = null;

        public Dictionary<Axis, List<Breakdown>> Bd
        {
            get 
            {
                if (_bd == null)
                {
                    _bd = new Dictionary<Axis, List<Breakdown>>();
                    _bd.Add(Axis.x, new List<Breakdown>());
                    _bd.Add(Axis.y, new List<Breakdown>());
                    _bd.Add(Axis.z, new List<Breakdown>());
                }
                return _bd;
            }
        }

            /// <summary>
            /// Only arcs with the table-breakdown arcrole whose element object is a
            /// tableBreakdownArc produce a breakdown. The target is the first labelled element
            /// inside the same link with the arc's to label, and its element object is cast to
            /// breakdowntype. The arc's order becomes the breakdown's Order, which is used for
            /// sorting later.
            /// </summary>
            public Table(IInformationProvider taxonomy, XML.xbrl_org_2014_table.tabletype tableItem, Resource tableResource, Link tableEnclosingLink, IParentChild parent)
                : base()
            {
                foreach (Arc tableBreakdown in taxonomy.Taxonomy.GetArcByStartLabel(tableEnclosingLink, tableItem.label))
                {
                    if (tableBreakdown.arcrole == "http://xbrl.org/arcrole/2014/table-breakdown")
                    {
                        tableBreakdownArc ar = (tableBreakdown.ElementObject as tableBreakdownArc);
                        if (ar != null)
                        {
                            ILabeledElement element = taxonomy.Taxonomy.GetElementByLabelInsideLink(tableEnclosingLink, tableBreakdown.to).FirstOrDefault();

                            Bd[(Axis)ar.axis].Add(new Breakdown(taxonomy, (breakdowntype)element.ElementObject, element, tableEnclosingLink, ar.axis, tableBreakdown.order, this));
                        }
                    }
                }

                // Runs after every breakdown is filed, because it needs all breakdowns of an axis
                // to find the first one by Order.
                JoinBDsWithAspectNodes();
            }

            /// <summary>
            /// Folds item, the next breakdown's header, under header, the header accumulated so
            /// far, and returns header modified in place. If either side has no header rows, header
            /// is returned as is; the only change is that item's open-aspect name is passed to
            /// last-row cells that have none.
            /// </summary>
            private headerstype ProjectingHeader(headerstype item, headerstype header)
            {
                if (item.group[0].header == null || header.group[0].header == null)
                {
                    if (header.group[0].header != null && !String.IsNullOrEmpty(item.childNodeOpenAspectName))
                    {
                        foreach (headerCelltype cell in header.group[0].header[header.group[0].header.Length - 1].cell)
                        {
                            if (String.IsNullOrEmpty(cell.childNodeOpenAspectName))
                                cell.childNodeOpenAspectName = item.childNodeOpenAspectName;
                        }
                    }

                    return header;
                }

                // itemRowSpan is the total span across item's first row. A missing or unparsable
                // span counts as 1, because TryParse sets span to 0 on failure. Example: spans "2"
                // and "" give 3.
                int itemRowSpan = 0;
                //считаем количество строчек в item
                foreach (headerCelltype cell in item.group[0].header[0].cell)
                {
                    int span = 1;

                    if (!Int32.TryParse(cell.span, out span)) span = 1;

                    itemRowSpan += span;
                }

                int headerRowCount = header.group[0].header.Length;

                List<headertype> rowItems = header.group[0].header.ToList();
                headertype[] tempItemsRows = null;

                // Every existing header cell's span is multiplied by itemRowSpan, so each original
                // column covers one full copy of item. Example: with itemRowSpan 3, a cell of span
                // 2 becomes 6.
                for (int i = 0; i < headerRowCount; i++)
                {
                    foreach (headerCelltype cell in header.group[0].header[i].cell)
                    {
                        int span = 1;

                        if (!Int32.TryParse(cell.span, out span)) span = 1;

                        cell.span = (span * itemRowSpan).ToString();

                        //если индекс это последняя строчка в header
                        if (i == headerRowCount - 1)
                        {
                            //если у ячейки угтановлен emptyNode - то пропускаем
                            if (!cell.emptyNode && String.IsNullOrEmpty(cell.childNodeOpenAspectName))
                                cell.childNodeOpenAspectName = item.childNodeOpenAspectName;

                            // One new row per item row is appended below header's rows, once.
                            // Every last-row header cell then appends a full copy of the matching
                            // item row to it, so item repeats once per last-row cell. Example: a
                            // last row of A and B plus a one-row item p, q gives the new row p, q,
                            // p, q, with A and B at span 2.
                            if (tempItemsRows == null) tempItemsRows = new headertype[item.group[0].header.Length];

                            //перебераем все строки в item
                            for (int j = 0; j < item.group[0].header.Length; j++)
                            {
                                if (tempItemsRows[j] == null)
                                {
                                    tempItemsRows[j] = new headertype();
                                    rowItems.Add(tempItemsRows[j]);
                                }

                                List<headerCelltype> cells = null;

                                if (tempItemsRows[j].cell == null)
                                {
                                    cells = new List<headerCelltype>();
                                }
                                else cells = new List<headerCelltype>(tempItemsRows[j].cell);

                                foreach (headerCelltype itemCell in item.group[0].header[j].cell)
                                {
                                    // Cloning keeps each repetition a separate object. A later
                                    // projection multiplies spans cell by cell in place, so a
                                    // shared instance would be multiplied once per occurrence.
                                    // Under an emptyNode header cell, a blank placeholder of the
                                    // same span keeps the columns aligned.
                                    if (!cell.emptyNode)
                                    {
                                        cells.Add(CloneCell(itemCell));
                                    }
                                    else cells.Add(new headerCelltype() { emptyNode = true, span = itemCell.span } );
                                }

                                tempItemsRows[j].cell = cells;
                            }
                        }
                    }
                }

                // rowItems holds the original rows followed by the new item rows, and becomes the
                // row array of header's first group.
                header.group[0].header = rowItems.ToArray();

                return header;
            }

            /// <summary>
            /// Makes a shallow copy through reflection, because MemberwiseClone is protected on
            /// object. Reference-typed fields of the cell stay shared with the source.
            /// </summary>
            private static headerCelltype CloneCell(headerCelltype source)
            {
                return (headerCelltype)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(source, null);
            }

            /// <summary>
            /// When axisFilter is given, it restricts which axes are rendered. Breakdowns left
            /// after JoinBDsWithAspectNodes are taken in ascending Order: the first header starts
            /// the accumulation, and each later one is projected into it. An axis with no
            /// breakdowns adds no entry to Items.
            /// </summary>
            public XML.xbrl_org_2014_table_model.tabletype GetTM(Predicate<Axis> axisFilter = null)
            {
                XML.xbrl_org_2014_table_model.tabletype a = new XML.xbrl_org_2014_table_model.tabletype();
                List<object> items = new List<object>();
                var q = Bd.Keys as IEnumerable<Axis>;

                if (axisFilter != null) q = q.Where(p => axisFilter(p));

                foreach (Axis axis in q)
                {
                    headerstype rowHeader = null;

                    foreach (Breakdown bd in Bd[axis].OrderBy(p => p.Order))
                    {
                        headerstype itemHeader = bd.GetTM();

                        if (rowHeader != null)
                        {
                            rowHeader = ProjectingHeader(itemHeader, rowHeader);
                        }
                        else rowHeader = itemHeader;
                    }

                    //если не пусто ячейки
                    if (rowHeader != null) items.Add(rowHeader);
                }

                a.Items = items.ToArray();
                return a;
            }



            /// <summary>
            /// Returns the leaf descendants of start, depth-first in child order; a start without
            /// children is its own single leaf. Example: for A with children B (which has children
            /// C and D) and E, the result is C, D, E.
            /// </summary>
            private List<IParentChild> GetLeaves(IParentChild start)
            {
                var result = new List<IParentChild>();

                if (start.Children.Any())
                {
                    foreach (var child in start.Children)
                    {
                        if (child.Children.Any())
                        {
                            var l = GetLeaves(child);
                            result.AddRange(l);
                        }
                        else result.Add(child);
                    }
                }
                else result.Add(start);

                return result;
            }

            /// <summary>
            /// Only axes with more than one breakdown are processed. The lowest-Order breakdown
            /// stays as the target n. Each later breakdown that has an aspect-node child with
            /// IdParentNode set is merged into n and queued for removal; breakdowns without such a
            /// node stay in Bd untouched.
            /// </summary>
            private void JoinBDsWithAspectNodes()
            {
                foreach (Axis axis in Bd.Keys)
                {
                    if (Bd[axis].Count > 1)//если несколько осей были соелинены, их сделали BD[0]
                    {
                        List<Breakdown> lists = new List<Breakdown>();

                        Breakdown n = null;

                        foreach (Breakdown node in Bd[axis].OrderBy(p => p.Order))
                        {
                            if (n != null)
                            {
                                AspectNode aspect = node.Children.FirstOrDefault(p => p is AspectNode && (p as AspectNode)?.IdParentNode != null) as AspectNode;

                                if (aspect != null)
                                {
                                    // parentLeaves is a deferred query. Each FirstOrDefault and
                                    // the loop below recompute the Node leaves of n as the tree
                                    // stands at that moment, reflecting nodes attached in between.
                                    var parentLeaves = GetLeaves(n).Where(l => l is Node).Select(l => l as Node);
                                    foreach (AspectNode child in node.Children.Where(c => c is AspectNode).Select(c => c as AspectNode))
                                    {
                                        // An aspect node is attached to the leaf whose IdNode
                                        // equals its IdParentNode; if no such leaf exists, it is
                                        // not attached.
                                        var suitable = parentLeaves.FirstOrDefault(p => p.IdNode == child.IdParentNode);
                                        suitable?.AddChild(child);
                                    }

                                    foreach (Node nd in parentLeaves)
                                    {
                                        nd.ChildNodeOpenAspectName = node.ChildNodeOpenAspectName;
                                        nd.ChildOpenAspectNode = node.ChildOpenAspectNode;
                                    }

                                    // When both breakdowns have an open-aspect node, the later
                                    // one's node is added under every leaf of the first one's,
                                    // chaining the open aspects.
                                    if (n.ChildOpenAspectNode != null && node.ChildOpenAspectNode != null)
                                    {
                                        foreach (var item in GetLeaves(n.ChildOpenAspectNode))
                                        {
                                            item.AddChild(node.ChildOpenAspectNode);
                                        }
                                    }

                                    lists.Add(node);
                                    n.HeightBalanceing();
                                }
                            }
                            else n = node;
                        }

                        // Merged breakdowns are removed only after the ordered walk over the axis
                        // has finished.
                        if (lists.Any())
                        {
                            foreach (Breakdown list in lists)
                            {
                                Bd[axis].Remove(list);
                            }
                        }
                    }
                }
            }
        }
