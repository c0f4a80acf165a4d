/*
 * Wraps a single Table built from a table resource, together with the resource's labels, and
 * renders them as a table-set model. The constructor registers the set under parent, so parent
 * must not be null, then creates the Table and collects the labels. GetTM later converts the
 * labels and every table, passing the same axis filter down to each table.
 */
using System;
using System.Collections.Generic;
using System.Web;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;
using XbrlTaxonomyNet.Utilities;

namespace XbrlTaxonomyNet.Table;

public class TableSet : IParentChild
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

        private List<Label> _labels = new List<Label>();
        private List<Table> _tables = new List<Table>();

        public TableSet(IInformationProvider taxonomy, XML.xbrl_org_2014_table.tabletype tableItem, Resource tableResource, Link tableEnclosingLink, IParentChild parent)
            : base()
        {
            parent.AddChild(this);

            Table table = new Table(taxonomy, tableItem, tableResource, tableEnclosingLink, this);
            Tables.Add(table);

            // Gathers only labels in the "ru" language with the standard label role, each wrapped
            // as a Label; other languages and roles are ignored.
            var ruels = taxonomy.Taxonomy.GetElementLabelByHref(tableResource.href, "ru", "http://www.xbrl.org/2008/role/label");

            foreach (string s in ruels)
            {
                Labels.Add(new Label() { Value = s });
            }
        }

        public List<Label> Labels{ get { return _labels; } }
        public List<Table> Tables { get { return _tables; } }

        /// <summary>
        /// The table array is sized to Tables.Count and filled in list order, so its positions
        /// match Tables.
        /// </summary>
        public tableSettype GetTM(Predicate<Axis> axisFilter = null)
        {
            tableSettype a = new tableSettype();
            a.label = Labels.getTMLabels();
            a.table = new XML.xbrl_org_2014_table_model.tabletype[Tables.Count];

            for (int i = 0; i < Tables.Count; i++)
            {
                a.table[i] = Tables[i].GetTM(axisFilter);
            }

            return a;
        }
    }
