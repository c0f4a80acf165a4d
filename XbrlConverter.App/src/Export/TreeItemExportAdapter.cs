/*
 * Exposes a TreeItem's cell array as an export fact. The first cell, when it is an
 * ITableCellValue, is the fact value behind type, format, unit, enum items and Value. The second
 * cell gives AdditionalValue, cells from index 2 give PastValues, and Values lists every cell.
 * Each text value goes through GetUiValue, which gives numeric cells their raw value and other
 * cells their display value. Enum items are fetched from the factory once and then cached.
 */
using System;
using System.Collections.Generic;
using TaxonomyReader;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;

namespace XbrlConverter.Export
{
    /// <summary>
    /// преобразует TreeItem в IExportFact
    /// </summary>
    public class TreeItemExportAdapter : IExportFact
    {
        private TreeItem item;
        private IEnumItemsFactory enumFactory;
        private ITableCellValue? factValue;
        private IEnumItems? enumItemsCollection;

        public TreeItemExportAdapter(TreeItem item, IEnumItemsFactory enumFactory)
        {
            // A null argument throws NullReferenceException naming the parameter.
            this.item = item ?? throw new NullReferenceException("item");
            this.enumFactory = enumFactory ?? throw new NullReferenceException("enumFactory");
            // factValue stays null when there are no cells or the first cell is not an
            // ITableCellValue; members reading it with ! then throw NullReferenceException.
            if (item.Values.Length > 0)
            {
                factValue = item.Values[0] as ITableCellValue;
            }
        }

        public string FormatType
        {
            get
            {
                // Only number facts get a format type: a fixed Russian label, with an empty string
                // for every other kind.
                if (ElType == ExportFactElTypeEnum.numberItem)
                {
                    return "Разрядность";
                }
                return "";
            }
        }
        public string FormatValue
        {
            get
            {
                if (ElType == ExportFactElTypeEnum.numberItem)
                {
                    // Returns the first cell's FormatValue as text; this branch is only reached
                    // for number facts.
                    return factValue!.FormatValue.ToString()!;
                }
                return "";
            }
        }
        public string Unit
        {
            get
            {
                // Returns the unit id in upper case, e.g. "rub" gives "RUB"; when there is no unit
                // or no id the result is empty.
                if (factValue!.UnitRef != null && factValue.UnitRef.Id!=null)
                {
                    return factValue.UnitRef.Id.ToUpper();
                }
                return "";
            }
        }
        public ExportFactElTypeEnum ElType
        {
            get
            {
                // xsdAny counts as a number. Any type not listed, including both enumeration
                // types, falls to stringItem.
                switch (factValue!.ElType)
                {
                    case XsdType.xsdDate:
                        return ExportFactElTypeEnum.dateItem;
                    case XsdType.xsdDateTime:
                        return ExportFactElTypeEnum.dateTimeItem;
                    case XsdType.xsdMonetary:
                    case XsdType.xsdDecimal:
                    case XsdType.xsdDouble:
                    case XsdType.xsdFloat:
                    case XsdType.xsdInteger:
                    case XsdType.xsdAny:
                        return ExportFactElTypeEnum.numberItem;
                    case XsdType.xsdQName:
                        return ExportFactElTypeEnum.qnameItem;
                    case XsdType.xsdString:
                    default:
                        return ExportFactElTypeEnum.stringItem;
                }
            }
        }

        /// <summary>
        /// One empty dictionary is shared by every adapter for non-enum facts, so callers must
        /// treat it as read-only.
        /// </summary>
        private static Dictionary<string, string> emptyItemsList = new Dictionary<string, string>();
        public Dictionary<string, string> EnumItems
        {
            get
            {
                // если это перечисляемый тип INTPROJ: / EXCHANGE; XsdType.xsdENUMERATION like INTPROJ:BASE_EXCHANGE=EXCHANGE:BASE; XsdType.xsdENUMERATION2
                if (factValue!.ConceptRef != null)
                {
                    // Enum items are produced only when a concept is set and the type is QName or
                    // one of the two enumeration types.
                    if (factValue.ElType == XsdType.xsdQName
                        || factValue.ElType == XsdType.xsdENUMERATION
                        || factValue.ElType == XsdType.xsdENUMERATION2)
                    {
                        // Fetched on the first read and cached; later reads return the same
                        // collection without asking the factory again.
                        if (enumItemsCollection == null)
                        {
                            enumItemsCollection = enumFactory.GetEnumItems(factValue.ConceptRef);
                        }
                        return enumItemsCollection.EnumItems;
                    }
                    
                }
                return emptyItemsList;
            }
        }
        public string Value
        {
            get
            {
                // проверяем что значение не NULL
                if (factValue!.Value != null)
                {
                    // A null raw value gives an empty string. Otherwise the text comes from
                    // GetUiValue, which returns the raw value for numeric types.
                    return GetUiValue(factValue);
                }
                return "";
            }
        }

        public string AdditionalValue
        {
            get
            {
                // The second cell holds the additional value; with fewer than two cells, or a null
                // second cell, the result is empty.
                if (item.Values.Length > 1)
                {
                    ITableCell? cell = item.Values[1];
                    if (cell != null)
                    {
                        return GetUiValue(cell);
                    }
                }
                return "";
             
            }
        }

        /// <summary>
        /// Значения для закрытой оси, начиная с третьей ячейки
        /// </summary>
        public System.Collections.Generic.IList<string> PastValues
        {
            get
            {
                List<string> list = new List<string>();
                // With four cells this yields the values of cells 2 and 3. A null cell adds a null
                // entry, because GetUiValue returns null for it.
                if (item.Values.Length > 2)
                {
                    for(var i = 2; i < item.Values.Length; i++)
                    {
                        list.Add(GetUiValue(item.Values[i]));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Все значения для записи в одну ячейку Excel
        /// </summary>
        public System.Collections.Generic.IList<string> Values
        {
            get
            {
                var list = new List<string>();
                // Includes the first two cells as well, in array order, so the count always equals
                // the number of cells.
                for(var i = 0; i < item.Values.Length; i++)
                {
                    list.Add(GetUiValue(item.Values[i]));
                }
                return list;
            }
        }

        /// <summary>
        /// Получить значение из ячситки
        /// </summary>
        /// <param name="tableCell"></param>
        /// <returns></returns>
        public string GetUiValue(ITableCell? tableCell)
        {
            // A null cell yields null, not an empty string.
            var value = tableCell?.UiValue;

            // Only TableCellValue instances are checked; other ITableCell kinds always return
            // UiValue.
            var tableCellValue = tableCell as TableCellValue;
            if (tableCellValue != null)
            {
                // только для численных значений меняем формат вывода значения на числовой
                // samples/xbrl11/sig/mod/tableOptionalCoreOnly
                // currencies.xml
                if (tableCellValue.ElType == XsdType.xsdMonetary
                    || tableCellValue.ElType == XsdType.xsdDecimal
                    || tableCellValue.ElType == XsdType.xsdFloat
                    || tableCellValue.ElType == XsdType.xsdDouble
                    || tableCellValue.ElType == XsdType.xsdAny
                    || tableCellValue.ElType == XsdType.xsdInteger)
                {
                    // For monetary, decimal, float, double, any and integer types the raw Value
                    // replaces the display text, so the export gets a number rather than formatted
                    // text.
                    value = tableCell?.Value;
                }
            }
            return value;
        }

    }
}
