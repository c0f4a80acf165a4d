/*
 * Implements IDataService on top of another data service. Package, TaxonomyInfo and EnumFactory
 * are read from the wrapped instance on each get, and GetFullNmspByPrefix is passed through to it,
 * so taxonomy data and namespace lookups are those of the wrapped service. DefinitionTree,
 * TreeHypercube and Context are stored in this instance instead. That lets a caller give this
 * object its own tree, hypercube and context without changing the wrapped service.
 */
using System;
using System.Threading;
using XBRLConverter.Model;
using XBRLConverter.Model.Tree;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Export
{
    public class TreeExcelDataService : IDataService
    {
        /// <summary>
        /// Source for package, taxonomy, enum factory and prefix lookups. It is read at call time,
        /// so a later change in the wrapped service shows up here.
        /// </summary>
        private IDataService data;
        private IXBRLConverterContext context;
        /// <summary>
        /// Private and written only through DefinitionTree, so it stays null until a caller sets
        /// it.
        /// </summary>
        private Model.Tree.Tree definitionTree;
        /// <summary>
        /// Written only through TreeHypercube; null until set.
        /// </summary>
        private TreeItemHypercube treeHypercube;

        /// <summary>
        /// Both arguments are stored without checks. A null data makes the forwarding members throw
        /// a NullReferenceException when they are first used, not here.
        /// </summary>
        public TreeExcelDataService(IDataService data, IXBRLConverterContext context)
        {
            this.data = data;
            this.context = context;
        }

        public bool IsBusy
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public string BusyContent
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public CancellationTokenSource AsyncOperationCancellationTokenSource
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Each read goes to the wrapped service, so this never holds a stale package of its own.
        /// </summary>
        public PackageModel Package
        {
            get
            {
                return data.Package;
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Plain storage with no change notification, so bound views are not told when it is
        /// replaced.
        /// </summary>
        public Model.Tree.Tree DefinitionTree
        {
            get
            {
                return definitionTree;
            }

            set
            {
                definitionTree = value;
            }
        }

        /// <summary>
        /// Read through from the wrapped service on every get.
        /// </summary>
        public InformationProvider TaxonomyInfo
        {
            get
            {
                return data.TaxonomyInfo;
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Read through from the wrapped service on every get.
        /// </summary>
        public IEnumItemsFactory EnumFactory
        {
            get
            {
                return data.EnumFactory;
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public ITableCellsFactory CellFactory
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Starts as the constructor's context. Setting it affects only this instance, not the
        /// wrapped service's own context.
        /// </summary>
        public IXBRLConverterContext Context
        {
            get
            {
                return context;
            }

            set
            {
                context = value;
            }
        }

        public SModel StructuralTableModel
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public TableFilter Filter
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public TableLinkbase Table
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Plain storage with no change notification, like DefinitionTree.
        /// </summary>
        public TreeItemHypercube TreeHypercube
        {
            get
            {
                return treeHypercube;
            }

            set
            {
                treeHypercube = value;
            }
        }

        public TableIndexer ValueToTableIndex
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public TableIndexerLight ConceptContextToTableIndex
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The prefix is passed unchanged to the wrapped service, and its result is returned as is.
        /// </summary>
        public string GetFullNmspByPrefix(string pfx)
        {
            return data.GetFullNmspByPrefix(pfx);
        }
    }
}
