using System;
using System.Collections.Generic;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.Model.Tree
{
    /// <summary>
    /// Supplies taxonomy, periods and dimension members to tree entry.
    /// </summary>
    public interface ITreeInformationProvider
    {
        /// <summary>
        /// используется для обновления данных - например
        /// закрытия всех элементов дерева
        /// </summary>
        IDispatcherService DispatcherService { get; }

        /// <summary>
        /// Таксономия
        /// </summary>
        ITaxonomyXBRL Taxonomy { get; }

        /// <summary>
        /// Members of a dimension within a hypercube, after any filter that applies.
        /// </summary>
        List<XbrlTaxonomyNet.Dimension.DimensionMember> GetDimensionMembers(TreeHypercube hc, HypercubeDimension dim);
        
        ITreeCellsFactory CellsFactory { get; }

        /// <summary>
        /// мы можем получить перечень дат по которым отчет построен
        /// </summary>
        List<TreePeriod> GetPeriods();
        /// <summary>
        /// Shows the filter settings for a hypercube; the result reports whether they were applied.
        /// </summary>
        bool OpenFilterSetings(TreeHypercube hc);

        /// <summary>
        /// Обновиться если надо
        /// </summary>
        public Action OnExpandChanged { get; }
    }
}
