using System.Collections.Generic;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Dimension;

namespace XBRLConverter.Model.Tree
{
    /// <summary>
    /// Определяет, что экземпляр предоставляет информацию о таксономии
    /// </summary>
    public interface ITreeInformationProvider
    {
        /// <summary>
        /// Used by tree items to get back onto the UI thread, so tree code can marshal updates
        /// without holding a WPF dispatcher itself.
        /// </summary>
        IDispatcherService DispatcherService { get; }

        ITaxonomyXBRL Taxonomy { get; }

        /// <summary>
        /// Returns the members of one dimension as seen within the given hypercube, so the same
        /// dimension can yield different lists under different hypercubes.
        /// </summary>
        List<DimensionMember> GetDimensionMembers(TreeHypercube hc, HypercubeDimension dim);

        ITreeCellsFactory CellsFactory { get; }

        /// <summary>
        /// A fresh list comes back per call, so a caller that keeps it must ask again after periods
        /// change.
        /// </summary>
        List<TreePeriod> GetPeriods();

        /// <summary>
        /// Открытие настоек фильтра табличной части
        /// </summary>
        /// <param name="hc"></param>
        /// <returns></returns>
        bool OpenFilterSetings(TreeHypercube hc);

        /// <summary>
        /// Action delegate to Expand events from TreeItemRole to TreeItemBaseViewModel
        /// </summary>
        System.Action OnExpandChanged { get; }

    }

}
