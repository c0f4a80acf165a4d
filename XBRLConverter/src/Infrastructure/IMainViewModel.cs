using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using System.Collections.ObjectModel;

namespace XBRLConverter.Infrastructure
{
    /// <summary>
    /// Интерфейс главной модели представления.
    /// Декларирует публичные свойства и методы
    /// </summary>
    public interface IMainViewModel
    {
        /// <summary>
        /// Пакет из нескольких отчетов
        /// </summary>
        PackageModel Package { get; }
        
        /// <summary>
        /// Проверка наличия Z-осей
        /// </summary>
        bool AxisZExists { get; }

        /// <summary>
        /// Тип редактирования ячеек подставления
        /// </summary>
        UserEditModeEnum UserEditMode { get; }

        /// <summary>
        /// Выделенные значения табличной части
        /// </summary>
        ObservableCollection<ITableCell> SelectedTableValues { get; }

        /// <summary>
        /// Выделенные значения для трэева
        /// </summary>
        ObservableCollection<ITableCell> SelectedTreeValues { get; }

        /// <summary>
        /// Выделенная таблица
        /// </summary>
        TableModel SelectedTable { get; }

        /// <summary>
        /// Выделенная гиперкуб в трэеве
        /// </summary>
        TreeItemHypercube CurrentTreeHypercube { get; }

        /// <summary>
        /// Z-оси
        /// </summary>
        AxisZHeaders ZHeaders { get; }
    }
}
