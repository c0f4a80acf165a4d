/*
 * Presents one tree item as an IExportFact for an Excel row. The item's first value, cast to
 * ITableCellValue, drives the type, unit, format, enumeration and main value. The second value is
 * the additional value, and any values after it are past values. ProcessTreeForExport creates a
 * new adapter for each row it writes.
 */
using System.Collections.Generic;
using XBRLConverter.Model;
using XBRLConverter.Model.Tree;
using TaxonomyReader;
using XBRLConverter.Instance;

namespace XBRLConverter.Export
{
    public class TreeItemExportAdapter : IExportFact
    {
        private TreeItem item;
        private IEnumItemsFactory enumFactory;

        private ITableCellValue factValue;
        private IEnumItems enumItemsCollection;

        /// <summary>
        /// A null item or factory raises NullReferenceException. factValue is set only when the
        /// item has a value, and it is null if that first value is not an ITableCellValue.
        /// </summary>
        public TreeItemExportAdapter(TreeItem item, IEnumItemsFactory enumFactory)
        {
            this.item = item ?? throw new System.NullReferenceException("item");
            this.enumFactory = enumFactory ?? throw new System.NullReferenceException("enumFactory");
            if (item.Values.Length > 0)
            {
                factValue = item.Values[0] as ITableCellValue;
            }
        }

        /// <summary>
        /// Only number types get a format label; every other type returns an empty string, and
        /// FormatValue behaves the same way.
        /// </summary>
        public string FormatType
        {
            get
            {
                if (ElType == ExportFactElTypeEnum.numberItem)
                    return "Разрядность";
                else
                    return "";
            }
        }

        public string FormatValue
        {
            get
            {
                if (ElType == ExportFactElTypeEnum.numberItem)
                    return factValue.FormatValue.ToString();
                else
                    return "";
            }
        }

        /// <summary>
        /// Empty when there is no unit reference or it has no id; otherwise the id is returned
        /// upper-cased, so an id of pure gives PURE.
        /// </summary>
        public string Unit
        {
            get
            {
                if (factValue.UnitRef == null || factValue.UnitRef.Id == null)
                    return "";
                else
                    return factValue.UnitRef.Id.ToUpper();
            }
        }

        /// <summary>
        /// The six numeric XSD types collapse to numberItem. String, and any type not listed here,
        /// including QName and InstanceQName, map to stringItem.
        /// </summary>
        public ExportFactElTypeEnum ElType
        {
            get
            {
                switch (factValue.ElType)
                {
                    case TaxonomyReader.XsdType.Date:
                        return ExportFactElTypeEnum.dateItem;
                    case TaxonomyReader.XsdType.DateTime:
                        return ExportFactElTypeEnum.dateTimeItem;
                    case TaxonomyReader.XsdType.Decimal:
                    case TaxonomyReader.XsdType.Double:
                    case TaxonomyReader.XsdType.Float:
                    case TaxonomyReader.XsdType.Integer:
                    case TaxonomyReader.XsdType.NonNegativeInteger:
                    case TaxonomyReader.XsdType.PositiveInteger:
                        return ExportFactElTypeEnum.numberItem;
                    case TaxonomyReader.XsdType.QNameEnumeration:
                        return ExportFactElTypeEnum.qnameItem;
                    case TaxonomyReader.XsdType.String:
                        return ExportFactElTypeEnum.stringItem;
                    default:
                        return ExportFactElTypeEnum.stringItem;
                }
            }
        }

        /// <summary>
        /// The same static empty dictionary is returned by every adapter that has no enumeration,
        /// so all callers share that one instance.
        /// </summary>
        private static Dictionary<string, string> emptyItemsList = new Dictionary<string, string>();
        public Dictionary<string, string> EnumItems
        {
            get
            {
                // Enumeration items are looked up only for the three QName-based types that have a
                // concept reference. They are fetched from the factory on first read and reused by
                // this adapter after that.
                if (factValue.ConceptRef != null && (factValue.ElType == TaxonomyReader.XsdType.QNameEnumeration || factValue.ElType == TaxonomyReader.XsdType.InstanceQName || factValue.ElType == TaxonomyReader.XsdType.QName))
                {
                    // Инициализация enumItemsCollection
                    if (enumItemsCollection == null)
                        enumItemsCollection = enumFactory.GetEnumItems(factValue.ConceptRef);

                    return enumItemsCollection.EnumItems;
                }
                else
                {
                    return emptyItemsList;
                }
            }
        }

        /// <summary>
        /// The raw Value decides whether the result is empty, but the text returned comes from
        /// UiValue, and it is null when UiValue is null.
        /// </summary>
        public string Value
        {
            get
            {
                if (factValue.Value != null)
                    return factValue.UiValue?.ToString();
                else
                    return "";
            }
        }

        /// <summary>
        /// The item's second value as UI text, or an empty string when there is no second value or
        /// it is null.
        /// </summary>
        public string AdditionalValue
        {
            get
            {
                if (item.Values.Length > 1)
                {
                    var val = item.Values[1];
                    if (val != null)
                        return val.UiValue;
                }

                return "";
            }
        }

        /// <summary>
        /// Values from index 2 on: an item with four values yields the UiValue of values 2 and 3,
        /// and an item with two or fewer values gives an empty list.
        /// </summary>
        public IList<string> PastValues
        {
            get
            {
                var result = new List<string>();

                if (item.Values.Length > 2)
                {
                    for (var i = 2; i < item.Values.Length; i++)
                    {
                        result.Add(item.Values[i].UiValue);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Every value's UiValue in order, including the first two that Value and AdditionalValue
        /// also expose separately.
        /// </summary>
        public IList<string> Values
        {
            get
            {
                var result = new List<string>();

                for (var i = 0; i < item.Values.Length; i++)
                {
                    result.Add(item.Values[i].UiValue);
                }

                return result;
            }
        }
    }
}
