using XbrlConverter.Model;

namespace XbrlConverter.App.Messages
{
  /// <summary>
  /// Данные из файла распарсилось без ошибок, нужно обновить данные словарей (единиц измерения и пр.),
  /// после этого перевыключить VM и заново сделать НВ на основе нового состояния файла в памяти
  /// </summary>
  public class DataFileLoadedCallRefreshDataMessage
  {
  }

  /// <summary>
  /// Данные из файла распарсилось успешно без ошибок или были какие-то ошибки на уровне файла (но можно терпеть)
  /// </summary>
  public class DataFileLoadedMessage
  {
  }

  /// <summary>
  /// В процессе парсинга из файла произошла какая-то ошибка
  /// </summary>
  public class DataFileLoadedErrorMessage
  {
  }

  /// <summary>
  /// Поменялись параметры периода (тип элемента, есть ли сущность и пр.)
  /// </summary>
  public class PeriodParametersChangedMessage
  {
  }

  /// <summary>
  /// Пришёл сигнал, что поиск отменен
  /// </summary>
  public class TableSearchCanceledMessage
  {
  }

  /// <summary>
  /// Загружен экземпляр отчета
  /// </summary>
  public class InstanceLoadedMessage
  {
  }

  /// <summary>
  /// Создан экземпляр отчета (пустого)
  /// </summary>
  public class InstanceCreatedMessage
  {
  }

  /// <summary>
  /// Сохранен экземпляр отчета
  /// </summary>
  public class InstanceSavedMessage
  {
  }

  /// <summary>
  /// Создана единица измерения
  /// </summary>
  public class PackageUnitCreatedMessage
  {
  }

  /// <summary>
  /// Удалена единица измерения
  /// </summary>
  public class PackageUnitDeletedMessage
  {
  }

  /// <summary>
  /// В словарике с текущими значениями ячеек поменялось содержимое, содержит класса ChangedValueModel
  /// </summary>
  public class СurrentValueClassChangedMessage
  {
  }

  /// <summary>
  /// В словарике указывающем на единицу измерения что-то поменялось
  /// </summary>
  public class DecimalsUnitsChangedMessage
  {
  }

  /// <summary>
  /// Было создано/отредактировано/удалено пользовательское условие фильтрации для таблиц
  /// </summary>
  public class CustomFilterChangedMessage
  {
  }

  /// <summary>
  /// Изменилось состояние checkbox DefaultFilter"
  /// </summary>
  public class DefaultFilterChangedMessage
  {
  }

  /// <summary>
  /// Создан период через кнопку в панели Dimensions
  /// </summary>
  public class TreePeriodCreatedMessage
  {
  }

  /// <summary>
  /// Изменён период в панели Dimensions, или система автоматически его изменёлаесли был удалён
  /// выбранный период в tuple таблицы.
  /// </summary>
  public class TreePeriodChangedMessage
  {
  }

  /// <summary>
  /// Удалён период через кнопку в панели Dimensions
  /// </summary>
  public class TreePeriodDeletedMessage
  {
  }
}
