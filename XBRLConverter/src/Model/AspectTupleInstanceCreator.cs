/*
 * Builds, for every table role the taxonomy information provider lists, one
 * AspectTupleInstanceParser per axis that has open aspect nodes. It then copies the parsers'
 * member chains into the package's TableTuples for that role as parent-to-child TupleMember pairs.
 * The constructor fills Parsers through LoadFromInstance, and the AddToTups and GetTupsMems calls
 * depend on that map. _dictTuplesCreated records which role, axis, Z combination and parent node
 * have already been copied, so each is written once. GetTupsMems reads a parser matrix column by
 * column to list the members that follow a given leading prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using XBRLConverter.Instance;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Table;
using XBRLConverter.XML.xbrl_org_2014_table_model;


namespace XBRLConverter.Model
{
    //Тут логика создания кортежей.

    /// <summary>
    /// Исходное состояние - документ уже создан, шаблон размечен.
    /// В этом классе создаются кортежи, Aspect-элементы, а также создаются финальные матрицы, которыми можно пользоваться дальше, при добавлении данных в документ.
    /// 
    /// Механизм такой:
    /// 1. По инста (что они хотят получить на выходе, давай список Aspect, доходи до таких узлов, верни OneCellValues (списки объектов "матрицы клеток")
    /// 
    /// 
    /// </summary>
    public class AspectTupleInstanceCreator
    {
        /// <summary>
        /// Source instance handed to every parser that LoadFromInstance creates.
        /// </summary>
        private Instance.Instance _instance;

        /// <summary>
        /// Maps a role to its per-table parser set. A role is stored only when at least one axis
        /// has a parser, so a missing key means no open aspect nodes on any axis.
        /// </summary>
        private Dictionary<string, AspectTupleParsertMember> Parsers;

        /// <summary>
        /// Gives the taxonomy for _tip and the package whose tuple tables are filled. It is also
        /// passed to every parser.
        /// </summary>
        protected IDataService _data = ServiceLocator.Current.GetInstance<IDataService>();

        protected ILogService _log = ServiceLocator.Current.GetInstance<ILogService>();

        /// <summary>
        /// Source of the table list and of the taxonomy for each SModel; its Taxonomy is set in the
        /// constructor before LoadFromInstance runs.
        /// </summary>
        InformationProvider _tip = null;


        // В этом словаре сохраняются идентификаторы родительских Node, которые мы уже обработали для создания кортежей (чтобы для каждого идентификатора не ходить опять)
        // для такой сложной структуры нужен именно словарь словарей, иначе надо писать еще один класс code, по которому возможен быстрый поиск словаря, т.к.
        // структура на сегодняшний момент пока не будет больше, а code писать не хочется - нужна будет root не usage, а реализация GetHashCode + Equals
        /// <summary>
        /// Key -role Value - Словарь, Key - axisType Value- Словарь, Key - AxisZCombination, Value - список Id Node, для которых мы уже создали список кортежей
        /// </summary>
        private Dictionary<string, Dictionary<XBRLConverter.Taxonomy.Table.Axis, Dictionary<AxisZHeaderCombination, List<string>>>> _dictTuplesCreated = new Dictionary<string, Dictionary<XBRLConverter.Taxonomy.Table.Axis, Dictionary<AxisZHeaderCombination, List<string>>>>();



        /// <summary>
        /// Строим дерево (древовидный список), соедержащий в себе parserX + parserY + parserZ, разделенный по таблицам
        /// </summary>
        /// <param name="instance"></param>
        public AspectTupleInstanceCreator(Instance.Instance instance)
        {
            Parsers = new Dictionary<string, AspectTupleParsertMember>();
            _tip = new XBRLConvetrerAuxInformationProvider();
            _tip.Taxonomy = _data.TaxonomyInfo.Taxonomy;

            _instance = instance;

            // Runs last because it needs _instance, _tip and the taxonomy set above.
            LoadFromInstance();
        }


        /// <summary>
        /// Returns every AspectNode below startAn, not startAn itself. Direct children come first,
        /// then each child's descendants are appended with Union, which drops items already
        /// present. Children that are not AspectNode are skipped together with their subtrees.
        /// Example: A with children B and C, where B has child D, gives [B, C, D].
        /// </summary>
        private List<AspectNode> GetOpenAspectNodeChildrenInt(AspectNode startAn)
        {
            List<AspectNode> res = startAn.Children.Where(p => p is AspectNode).Select(p => p as AspectNode).ToList();

            if (res.Any())
            {
                foreach (AspectNode an in res)
                {
                    List<AspectNode> loan = GetOpenAspectNodeChildrenInt(an);
                    // res is reassigned to a new list, so the foreach keeps enumerating the
                    // original child list without a modification error.
                    res = res.Union(loan).ToList();
                }
            }
            return res;
        }




        /// <summary>
        /// Keeps the first node for each AspectName and drops later nodes with the same name
        /// together with their subtrees. It then lists each kept node followed by its descendants.
        /// This order becomes the aspect order of the parser built from the list. Example: open
        /// nodes [P(period), Q(period), R(dimX)] give P, P's descendants, R, R's descendants.
        /// </summary>
        private List<AspectNode> GetOpenAspectNodeChildren(List<AspectNode> lan)
        {
            List<AspectNode> lan2 = new List<AspectNode>();


            Dictionary<string, AspectNode> dictAspects = new Dictionary<string, AspectNode>();

            foreach (AspectNode an in lan)
            {
                if (!dictAspects.Keys.Contains(an.AspectName))
                    dictAspects.Add(an.AspectName, an);
            }

            foreach(var v in dictAspects.Values)
            {
                lan2.Add(v);

                var loan = GetOpenAspectNodeChildrenInt(v);
                lan2 = lan2.Union(loan).ToList();
            }

            return lan2;
        }






        /// <summary>
        /// Загружаем из модели инстанса значения кортежей (поиск построчно)
        /// </summary>
        public void LoadFromInstance()
        {
            // Clearing first lets the method be called again to rebuild all parsers from the
            // current instance.
            Parsers.Clear();
            foreach (var table in _tip.ListTables)
            {
                // The first item of each table entry is the role used as the key everywhere else
                // in this class.
                string role = table.Item1;


                var p = LoadFromInstance(role);
                // A role without open aspect nodes on any axis is left out. Dictionary.Add throws
                // if the same role appears twice in ListTables.
                if ((p.ParserX != null) || (p.ParserY != null) || (p.ParserZ != null))
                    Parsers.Add(role, p);

            }
        }

        /// <summary>
        /// Builds the structural model of one table. For each of the Z, Y and X axes that has open
        /// aspect nodes, it sets an expanded aspect list and a parser over _instance. Axes without
        /// open nodes are left unset.
        /// </summary>
        public AspectTupleParsertMember LoadFromInstance(string role)
        {
            var apm = new AspectTupleParsertMember();

            apm.SM = new Taxonomy.Table.SModel(_tip, role, null);

            
            var listAspectNodeZs = apm.SM.GetListOpenAspectNodes(XBRLConverter.Taxonomy.Table.Axis.Z);
            if (listAspectNodeZs.Any())
            {
                apm.ListAspectNodeZ = GetOpenAspectNodeChildren(listAspectNodeZs);
                apm.ParserZ = new AspectTupleInstanceParser(_instance, apm.ListAspectNodeZ, _data);
            }

            var listAspectNodeYs = apm.SM.GetListOpenAspectNodes(XBRLConverter.Taxonomy.Table.Axis.Y);
            if (listAspectNodeYs.Any())
            {
                apm.ListAspectNodeY = GetOpenAspectNodeChildren(listAspectNodeYs);
                apm.ParserY = new AspectTupleInstanceParser(_instance, apm.ListAspectNodeY, _data);
            }

            var listAspectNodeXs = apm.SM.GetListOpenAspectNodes(XBRLConverter.Taxonomy.Table.Axis.X);
            if (listAspectNodeXs.Any())
            {
                apm.ListAspectNodeX = GetOpenAspectNodeChildren(listAspectNodeXs);
                apm.ParserX = new AspectTupleInstanceParser(_instance, apm.ListAspectNodeX, _data);
            }

            return apm;
        }


        /// <summary>
        /// Walks role, then axis, then Z combination, then parent node id, and returns false as
        /// soon as any level is missing. A null axisZ is looked up as an empty
        /// AxisZHeaderCombination, the same substitute SetTupleCreated stores, so null and empty
        /// combinations share one entry through AxisZHeaderCombinationEqualityComparer.
        /// </summary>
        public bool CheckTupleCreated(string role, XBRLConverter.Taxonomy.Table.Axis axisType, string parentNodeId, AxisZHeaderCombination axisZ)
        {
            Dictionary<XBRLConverter.Taxonomy.Table.Axis, Dictionary<AxisZHeaderCombination, List<string>>> dictAxises;
            if (_dictTuplesCreated.TryGetValue(role, out dictAxises))
            {
                Dictionary<AxisZHeaderCombination, List<string>> listAxisZs;
                if (dictAxises.TryGetValue(axisType, out listAxisZs))
                {
                    AxisZHeaderCombination axisZ2 = axisZ ?? new AxisZHeaderCombination();

                    List<string> listparentIds;
                    if (listAxisZs.TryGetValue(axisZ2, out listparentIds))
                    {
                        if (listparentIds.Contains(parentNodeId))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates any missing level of _dictTuplesCreated and records parentNodeId once; a
        /// repeated call with the same key adds nothing.
        /// </summary>
        public void SetTupleCreated(string role, XBRLConverter.Taxonomy.Table.Axis axisType, string parentNodeId, AxisZHeaderCombination axisZ)
        {
            Dictionary<XBRLConverter.Taxonomy.Table.Axis, Dictionary<AxisZHeaderCombination, List<string>>> dictAxises = null;
            if (!_dictTuplesCreated.TryGetValue(role, out dictAxises))
            {
                dictAxises = new Dictionary<XBRLConverter.Taxonomy.Table.Axis, Dictionary<AxisZHeaderCombination, List<string>>>();
                _dictTuplesCreated.Add(role, dictAxises);
            }

            Dictionary<AxisZHeaderCombination, List<string>> listAxisZs = null;
            if (!dictAxises.TryGetValue(axisType, out listAxisZs))
            {
                // The comparer makes Z combinations match by value inside this dictionary. The
                // outer dictionaries use default key equality for role strings and Axis values.
                listAxisZs = new Dictionary<AxisZHeaderCombination, List<string>>(new AxisZHeaderCombinationEqualityComparer());
                dictAxises.Add(axisType, listAxisZs);
            }

            AxisZHeaderCombination axisZ2 = axisZ ?? new AxisZHeaderCombination();

            List<string> listparentIds = null;
            if (!listAxisZs.TryGetValue(axisZ2, out listparentIds))
            {
                listparentIds = new List<string>();
                listAxisZs.Add(axisZ2, listparentIds);
            }

            if (!listparentIds.Contains(parentNodeId))
                listparentIds.Add(parentNodeId);
        }


        /// <summary>
        /// Добавляем в словарь TableTuple - первый член - кортеж, второй член TableTuple - тоже, где ищется тот же элемент, если не найден, или parent TableTuple - второй проход
        /// </summary>

        public void AddToTups(string role, XBRLConverter.Taxonomy.Table.Axis axisType, AxisZHeaderCombination axisZ, string parentNodeId)
        {
            // Once a role, axis, Z combination and parent node are marked as created, later calls
            // return here without doing anything.
            if (!CheckTupleCreated(role, axisType, parentNodeId, axisZ))
            {
                if (Parsers.ContainsKey(role))
                {
                    AspectTupleInstanceParser prs = null;
                    AspectTupleParsertMember ap = Parsers[role];
                    switch (axisType)
                    {
                        case XBRLConverter.Taxonomy.Table.Axis.X:
                            prs = ap.ParserX;
                            break;
                        case XBRLConverter.Taxonomy.Table.Axis.Y:
                            prs = ap.ParserY;
                            break;
                        case XBRLConverter.Taxonomy.Table.Axis.Z:
                            prs = ap.ParserZ;
                            break;
                    }

                    // When the table has no parser for this axis nothing is marked, so the same
                    // call repeats this check next time.
                    if (prs != null)
                    {
                        AddToTups(role, axisType, axisZ, prs, parentNodeId);
                        SetTupleCreated(role, axisType, parentNodeId, axisZ);
                    }
                }
                else
                {
                    // Marked as created anyway, so the error is logged only once per role, axis, Z
                    // combination and parent node.
                    _log.Write("Не найден AspectTupleParser для role = " + role, LogLevelEnum.Error);
                    SetTupleCreated(role, axisType, parentNodeId, axisZ);
                }
            }

        }

        // таблица кортежей + aspects - словарь групп tuples

        /// <summary>
        /// Выдаем все тюплы, которые с текущими лидирующими тюплами начинаются и которые содержат данные для aspectName
        /// </summary>
        /// <param name="aspectName"></param>

        public List<TupleMember> GetTupsMems(string role, string aspectName, XBRLConverter.Taxonomy.Table.Axis axisType, AxisZHeaderCombination axisZ, 
           string parentIdOpenAspectNode, List<TupleMember> leadTMs)
        {            
            // Returns the distinct members in aspectName's column, taken from every matrix row
            // whose earlier columns equal leadTMs position by position. leadTMs must hold at least
            // as many entries as that column index. Example with columns [A, B] and rows (a1,b1),
            // (a1,b2), (a2,b1): for B with leadTMs [a1] the result is [b1, b2]; for A no prefix is
            // checked and the result is [a1, a2]. An unknown role, a missing axis parser or an
            // unknown aspect gives an empty list.
            var listTups = new List<TupleMember>();
            AspectTupleParsertMember ap = null;
            if (!Parsers.TryGetValue(role, out ap))
                return listTups;


            AspectTupleInstanceParser prs = null;

            switch(axisType)
            {
                case XBRLConverter.Taxonomy.Table.Axis.X:
                    if (ap.ParserX == null)
                        return listTups;

                    prs = ap.ParserX;
                    break;
                case XBRLConverter.Taxonomy.Table.Axis.Y:
                    if (ap.ParserY == null)
                        return listTups;

                    prs = ap.ParserY;
                    break;
                case XBRLConverter.Taxonomy.Table.Axis.Z:
                    if (ap.ParserZ == null)
                        return listTups;

                    prs = ap.ParserZ;
                    break;
            }

            // The column index is the aspect's position in the parser's Aspects list, which is the
            // order GetOpenAspectNodeChildren produced.
            int aspectNumber = prs.Aspects.FindIndex(p => p.AspectName == aspectName);
            if (aspectNumber == -1)
                return listTups;

            for (int i = 0; i < prs.Tuples.GetLength(0); i++)
            {
                bool isLeadTup = false;

                // проверка по ведущим

                TupleMember ParentTup = TupleMember.RootTupleMember;
                if (aspectNumber == 0)
                {
                    if (string.IsNullOrEmpty(parentIdOpenAspectNode))
                        ParentTup = TupleMember.RootTupleMember;
                    else
                        ParentTup = TupleMember.GetRootTupleMember(parentIdOpenAspectNode);

                }
                else
                    ParentTup = prs.Tuples[i, aspectNumber - 1];


                // isLeadTup is set when any leading column differs from leadTMs, and such a row is
                // skipped.
                for (int k = 0; k < aspectNumber; k++)
                {
                    if (!leadTMs[k].Equals(prs.Tuples[i, k]))
                    {
                        isLeadTup = true;
                        break;
                    }
                }
                if (!isLeadTup)
                {
                    // Members are deduplicated by Equals with a linear scan, keeping first-seen
                    // row order.
                    if (!listTups.Any(p => p.Equals(prs.Tuples[i, aspectNumber])))
                        listTups.Add(prs.Tuples[i, aspectNumber]);
                }
            }

            return listTups;
        }





        
        /// <summary>
        /// Для заданного числа аспектов, словаря, добавляем k-ый аспект
        /// </summary>

        private void AddToTups(string role, XBRLConverter.Taxonomy.Table.Axis axisType, AxisZHeaderCombination axisZ,
            AspectTupleInstanceParser prs, string parentIdOpenAspectNode)
        {
            // Copies the parser's matrix into the package as parent-to-child pairs, reusing pairs
            // already stored so that equal prefixes share one chain. Columns are the outer loop
            // and rows the inner one. That way every cell of column i-1 already points at its
            // stored member when column i uses it as parent.
            var TableTuples = _data.Package.GetTuplesForTable(role);

            // проверка ниже вроде как не нужна, ось Z значимо содержится в Role, константная размерность, если бы было не так, то это было бы ошибкой
            var tt = TableTuples.FirstOrDefault(p => p.Axistype == axisType
                    && (((p.Axistype == XBRLConverter.Taxonomy.Table.Axis.Z) && (p.AxisZ == null && axisZ == null || (p.AxisZ != null && p.AxisZ.Equals(axisZ)))) || (p.Axistype != XBRLConverter.Taxonomy.Table.Axis.Z)));

            // For axis Z the entry must match axisZ (both null, or equal by Equals). For X and Y
            // the first entry of that axis is used whatever its AxisZ. When nothing matches, a new
            // entry is created and added to the package list.
            if (tt == null)
            {
                tt = new TableTuples() { AxisZ = axisZ, Axistype = axisType, Tuples = new List<TableTuple>() };
                TableTuples.Add(tt);
            }


            // Set at the first cell of column 0 when a parent open aspect node is given, and never
            // cleared. From then on every cell is cloned.
            bool hasLeftMemberTupl = false;

            TupleMember parentTupleMemeber = TupleMember.RootTupleMember;


            for (int i = 0; i < prs.NumAspects; i++)
            {
                for (int j = 0; j < prs.Tuples.GetLength(0); j++)
                {
                    // Column 0 hangs under the root member, or under the root member for
                    // parentIdOpenAspectNode. Later columns hang under the same row's previous
                    // cell.
                    if (i == 0)
                    {
                        if (string.IsNullOrEmpty(parentIdOpenAspectNode))
                            parentTupleMemeber = TupleMember.RootTupleMember;
                        else
                        {
                            parentTupleMemeber = TupleMember.GetRootTupleMember(parentIdOpenAspectNode);
                            hasLeftMemberTupl = true;
                        }

                    }
                    else
                        parentTupleMemeber = prs.Tuples[j, i - 1];

                    if (hasLeftMemberTupl)
                    {
                        // The cell is replaced by its Clone() before ForDataEntry is cleared, so
                        // the flag is set on the new object rather than on the one the matrix held
                        // before.
                        prs.Tuples[j, i] = (TupleMember)prs.Tuples[j, i].Clone();

                        prs.Tuples[j, i].ForDataEntry = false;
                    }

                    TupleMember currTupleMemeber = prs.Tuples[j, i];


                    TableTuple ttf =null;

                    // For column 0 without a parent id, stored pairs whose parent is the root
                    // member are matched by Equals. In every other case the parent is matched by
                    // Id. The child must be Equals to the current cell.
                    if (i == 0)
                        ttf = tt.Tuples.Where(p => ((string.IsNullOrEmpty(parentIdOpenAspectNode) && p.Member1.Equals(TupleMember.RootTupleMember)
                          || (!string.IsNullOrEmpty(parentIdOpenAspectNode)) && p.Member1.Id == parentTupleMemeber.Id)
                          && p.Member2.Equals(currTupleMemeber))).FirstOrDefault();
                    else
                        ttf = tt.Tuples.Where(p => p.Member1.Id == parentTupleMemeber.Id
                                                  && p.Member2.Equals(currTupleMemeber)).FirstOrDefault();

                    // A new pair is stored when none matches. When an equal pair exists, the cell
                    // takes the stored child instead, so the next column links to that stored
                    // member's Id.
                    if (ttf == null)
                    {
                        tt.Tuples.Add(new TableTuple(parentTupleMemeber, currTupleMemeber));
                    }
                    else
                        prs.Tuples[j, i] = ttf.Member2;
                }
            }
        }



        /// <summary>
        /// Добавление в словарь элементов tuples OpenAspectNode
        /// </summary>
        /// <param name="cns"></param>
        public void AddToTups(string role, XBRLConverter.Taxonomy.Table.Axis axisType, AxisZHeaderCombination axisZ, List<ITableCellHeader> cns, ITableCellHeader parentHeader)
        {
            // axisZ вычисляем всегда для любой оси, в т.ч. для X и Y т.к. у нас есть еще и Label_Header

            int c = cns.Count();
            // Builds one member per header in cns, in order, and chains them. The first member
            // goes under the root member or under parentHeader's open aspect node, and each later
            // one goes under the previous header's member. Example: headers h1 and h2 with no
            // parentHeader store (root, m1) and (m1, m2), unless equal pairs already exist. An
            // empty cns only ensures the TableTuples entry exists.
            List<TupleMember> tms = new List<TupleMember>();

            var TableTuples = _data.Package.GetTuplesForTable(role);

            // проверка ниже вроде как не нужна, ось Z значимо содержится в Role, константная размерность, если бы было не так, то это было бы ошибкой
            var tt = TableTuples.FirstOrDefault(p => p.Axistype == axisType
                && (((p.Axistype == XBRLConverter.Taxonomy.Table.Axis.Z) 
                    && (p.AxisZ == null && axisZ == null || (p.AxisZ != null && p.AxisZ.Equals(axisZ)))) 
                    || (p.Axistype != XBRLConverter.Taxonomy.Table.Axis.Z)));

            if (tt == null)
            {
                tt = new TableTuples() { AxisZ = axisZ, Axistype = axisType, Tuples = new List<TableTuple>() };
                TableTuples.Add(tt);
            }


            TupleMember parentTupleMemeber = TupleMember.RootTupleMember;

            for (int i = 0; i < c; i++)
            {
                // Each member is made from the header's first open node constraint and its open
                // aspect node id.
                tms.Add(TupleMember.GetTupleMember(_data, 
                    cns[i].OpenNodeConstraints.FirstOrDefault(), cns[i].IdOpenAspectNode));
                if (i == 0)
                {
                    // parentHeader may be null; in that case, as with an empty id, the root member
                    // is the parent.
                    if (string.IsNullOrEmpty(parentHeader?.IdOpenAspectNode))
                        parentTupleMemeber = TupleMember.RootTupleMember;
                    else
                        parentTupleMemeber = TupleMember.GetRootTupleMember(parentHeader.IdOpenAspectNode);

                }
                else
                    parentTupleMemeber = tms[i - 1];
                TupleMember currTupleMemeber = tms[i];


                TableTuple ttf = null;

                if (i == 0)
                    ttf = tt.Tuples.Where(p => ((string.IsNullOrEmpty(parentHeader?.IdOpenAspectNode) && p.Member1.Equals(TupleMember.RootTupleMember)
                    || (!string.IsNullOrEmpty(parentHeader?.IdOpenAspectNode)) && p.Member1.Id == parentTupleMemeber.Id)
                    && p.Member2.Equals(currTupleMemeber))).FirstOrDefault();
                else
                    ttf = tt.Tuples.Where(p => p.Member1.Id == parentTupleMemeber.Id
                                              && p.Member2.Equals(currTupleMemeber)).FirstOrDefault();

                // Reusing the stored member keeps later headers linked to the Id already in the
                // package. tms is local, so only the package list keeps the result.
                if (ttf == null)
                {
                    tt.Tuples.Add(new TableTuple(parentTupleMemeber, currTupleMemeber));
                }
                else
                    tms[i] = ttf.Member2;
            }
        }
    }

}
