using CommunityToolkit.Mvvm.Messaging.Messages;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;

namespace XbrlConverter.App.Messages
{
  /// <summary>
  /// Загружен XBRL-пакет
  /// </summary>
  public class PackageLoadedMessage
  {
  }

  /// <summary>
  /// Установлено состояние: XBRL-пакет отстутствует
  /// </summary>
  public class PackageSetNullMessage
  {
  }

  /// <summary>
  /// XBRL-пакет изменён (не сохранён)
  /// </summary>
  public class PackageModifiedMessage
  {
  }

  /// <summary>
  /// Изменилось значение в ячейке таблицы
  /// </summary>
  public class TableCellValueChangedMessage : ValueChangedMessage<ITableCellValue>
  {
    /// <summary>
    /// The messenger delivers by exact message type, so recipients register for this subclass. The
    /// changed cell arrives in Value.
    /// </summary>
    public TableCellValueChangedMessage(ITableCellValue value) : base(value)
    {
    }
  }

  /// <summary>
  /// Изменилось значение в древовидной структуре
  /// </summary>
  public class TreeCellValueChangedMessage
  {
  }

  /// <summary>
  /// В пакет добавлен экземпляр таксономии
  /// </summary>
  public class TableSMCreatedMessage
  {
  }

  /// <summary>
  /// Таблица была выбрана
  /// </summary>
  public class TableReportSelectedMessage : ValueChangedMessage<TableModel>
  {
    /// <summary>
    /// Carries the newly selected table in Value; the messenger routes it by this type, not by the
    /// generic base.
    /// </summary>
    public TableReportSelectedMessage(TableModel value) : base(value)
    {
    }
  }

  /// <summary>
  /// Выбрали строку
  /// </summary>
  public class TreeHypecubeSelectedMessage : ValueChangedMessage<TreeItemHypercube>
  {
    /// <summary>
    /// Carries the selected hypercube tree item in Value for recipients registered on this type.
    /// </summary>
    public TreeHypecubeSelectedMessage(TreeItemHypercube value) : base(value)
    {
    }
  }

  /// <summary>
  /// Выбран другой Z-aspect
  /// </summary>
  public class AxisZSelectedMessage
  {
  }

  /// <summary>
  /// Включен/выключен любой флаг таблицы (влияют на все таблицы)
  /// </summary>
  public class TableChangedMessage
  {
  }

  /// <summary>
  /// Таксономия валидатора загружена
  /// </summary>
  public class TaxonomyInfoLoadedMessage
  {
  }

  /// <summary>
  /// Изменилось состояние "приложение занято"
  /// </summary>
  public class BusyStatusChangedMessage
  {
  }

  /// <summary>
  /// Изменилось состояние выбранного member в Open Dimensions (или удалён из набора по кнопке)
  /// </summary>
  public class OpenDimensionMemberChangedMessage : ValueChangedMessage<OpenDimensionMemberChangedInfo>
  {
    /// <summary>
    /// Value holds the change details, covering both a selection change and a removal through the
    /// button.
    /// </summary>
    public OpenDimensionMemberChangedMessage(OpenDimensionMemberChangedInfo value) : base(value)
    {
    }
  }

  /// <summary>
  /// Изменился набор добавляемых в Table/Tree members по кнопке добавить/исключить
  /// </summary>
  public class OpenDimensionMembersChangedMessage
  {
  }

  /// <summary>
  /// Создан новый member в Open Dimensions через команду
  /// </summary>
  public class OpenDimensionMemberCreatedMessage
  {
  }

  /// <summary>
  /// Удалён выбранный member из Open Dimensions
  /// </summary>
  public class OpenDimensionMemberDeletedMessage
  {
  }

  /// <summary>
  /// Создана новая таблица tuple
  /// </summary>
  public class TableTupleCreatedMessage
  {
  }

  /// <summary>
  /// Удалена выбранная таблица tuple
  /// </summary>
  public class TableTupleDeletedMessage
  {
  }

  /// <summary>
  /// Сбросились на сервере значения фильтров
  /// </summary>
  public class TableFilterResetMessage
  {
  }

  /// <summary>
  /// Изменён набор выбранных членов фильтра
  /// </summary>
  public class TableFilterMembersChangedMessage
  {
  }

  /// <summary>
  /// Кнопка применить фильтр
  /// </summary>
  public class TableFilterAppliedMessage
  {
  }

  /// <summary>
  /// Пришёл отрицательный ответ от сервера
  /// </summary>
  public class TableFilterRejectedMessage
  {
  }

  /// <summary>
  /// Сбросились на сервере значения фильтров
  /// </summary>
  public class TreeFilterResetMessage
  {
  }

  /// <summary>
  /// Изменён набор выбранных членов фильтра
  /// </summary>
  public class TreeFilterMembersChangedMessage
  {
  }

  /// <summary>
  /// Кнопка применить фильтр
  /// </summary>
  public class TreeFilterAppliedMessage
  {
  }

  /// <summary>
  /// Пришёл отрицательный ответ от сервера
  /// </summary>
  public class TreeFilterRejectedMessage
  {
  }

  /// <summary>
  /// Скрыли/показали колонку для выбранного периода
  /// </summary>
  public class TreePeriodVisibleChangedMessage : ValueChangedMessage<ContextPeriod>
  {
    /// <summary>
    /// Value is the period whose column was shown or hidden; recipients read the new visibility
    /// from it.
    /// </summary>
    public TreePeriodVisibleChangedMessage(ContextPeriod value) : base(value)
    {
    }
  }

  /// <summary>
  /// Произошло с сервера разворот дерева
  /// </summary>
  public class TreeItemExpandChangedMessage
  {
  }

  /// <summary>
  /// В выбранной ячейке добавили/отредактировали сноску
  /// </summary>
  public class FootnoteEditedMessage
  {
  }

  /// <summary>
  /// В выбранной ячейке удалили сноску
  /// </summary>
  public class FootnoteDeletedMessage
  {
  }

  /// <summary>
  /// Переключился режим работы, когда пользователь вводит новые значения по ячейкам или нет
  /// </summary>
  public class UserEnterModeChangedMessage
  {
  }
}
