namespace XbrlConverter.Model;

/// <summary>
/// Editor and header kinds; values of 100 and above are headers, lower values are data editors.
/// </summary>
public enum TableCellItemTypeEnum
{
    /// <summary>
    /// выпадающий список
    /// </summary>
    ComboBox = 1,

    /// <summary>
    /// выпадающий список c множественным выбором
    /// </summary>
    ComboBoxMultySelect = 11,

    /// <summary>
    /// выбор даты и времени
    /// </summary>
    DataTimePicker = 2,

    /// <summary>
    ///  выбор даты
    /// </summary>
    DataPicker = 21,

    /// <summary>
    /// поле ввода
    /// </summary>
    TextBox = 3,

    /// <summary>
    /// поле вводима числа (любого)
    /// </summary>
    TextBoxNumericDecimal = 4,

    /// <summary>
    ///  числовое поле ввода
    /// </summary>
    TextBoxNumeric = 5,

    /// <summary>
    ///   дата и время
    /// </summary>
    DateTimeItemType = 6,

    /// <summary>
    /// заголовок номера строки 
    /// </summary>
    HeaderLeftCorner = 100,

    /// <summary>
    /// Заголовок Х - тут и значения измерений выводятся в табличной форме
    /// </summary>
    HeaderX = 101,

    /// <summary>
    /// Заголовок Y  - тут и значения измерений выводятся в табличной форме
    /// </summary>
    HeaderY = 102,

    /// <summary>
    /// Заголовок Ось Z  - Временная ось по которой выполняется переключение таблицы
    /// </summary>
    HeaderZ = 103,

    /// <summary>
    /// Заголовок заполнения кода строки по оси Х - тут и значения измерений выводятся в табличной форме
    /// </summary>
    HeaderRcCodeX = 104,

    /// <summary>
    /// Заголовок заполнения кода строки по оси Y - тут и значения измерений выводятся в табличной форме
    /// </summary>
    HeaderRcCodeY = 105,

}
