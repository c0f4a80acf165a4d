/*
 * Holds decimals and unit settings for numeric facts and maps XBRL item types to coarse numeric
 * categories. Subclasses override ChangeDecimalsAndUnit, resolve the unit once with GetUnit, and
 * call ChangeFactDecimalsAndUnit per fact. That method looks up the fact's concept type and writes
 * the matching decimals value.
 */
using TaxonomyReader;
using XbrlConverter.Instance;
using XbrlConverter.Services;
using System.Xml;
using System.Linq;

namespace XbrlConverter.Model
{
    public class DecimalsUnitsParameters
    {
        public const string DEFAULT_PARAMETERS = "Default";

        /// <summary>
        /// Starts as the same text as DEFAULT_PARAMETERS.
        /// </summary>
        protected string role = "Default";

        [System.Xml.Serialization.XmlElement]
        public string Role
        {
            get { return role; }
            set { role = value; }
        }
        /// <summary>
        /// Each decimals value is written into facts as its integer text, e.g. -3 becomes "-3".
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public int DecimalsMonetary { get; set; }
        [System.Xml.Serialization.XmlElement]
        public int DecimalsShares { get; set; }
        [System.Xml.Serialization.XmlElement]
        public int DecimalsInteger { get; set; }
        [System.Xml.Serialization.XmlElement]
        public int DecimalsPure { get; set; }
        [System.Xml.Serialization.XmlElement]
        public Unit Unit { get; set; }

        /// <summary>
        /// Parameterless constructor that XmlSerializer requires to rebuild the object.
        /// </summary>
        public DecimalsUnitsParameters()
        {
        }

        /// <summary>
        /// Copies every property from that; a null that throws.
        /// </summary>
        public DecimalsUnitsParameters(DecimalsUnitsParameters that)
        {
            this.Role = that.Role;
            this.DecimalsMonetary = that.DecimalsMonetary;
            this.DecimalsShares = that.DecimalsShares;
            this.DecimalsInteger = that.DecimalsInteger;
            this.DecimalsPure = that.DecimalsPure;
            this.Unit = that.Unit;
        }
    }

    public abstract class DecimalsUnitsManager : IDecimalsUnitsManager
    {
        public enum DataType
        {
            Monetary,
            Integer,
            Shares,
            Pure,
            NonNumeric
        }

        /// <summary>
        /// The base does nothing; subclasses decide which facts change.
        /// </summary>
        public virtual void ChangeDecimalsAndUnit(DecimalsUnitsParameters parameters)
        {
        }

        protected Unit GetUnit(IDataService data, DecimalsUnitsParameters parameters)
        {
            // Prefers a unit already in the instance that Equals the requested one, so facts share
            // the instance's object. Otherwise the parameter's unit is returned as it is, possibly
            // null.
            Unit unit = data.Package.XBRLInstance.Units.FirstOrDefault(p => p.Equals(parameters.Unit));
            if (unit == null)
            {
                unit = parameters.Unit;
            }
            return unit;
        }

        protected void ChangeFactDecimalsAndUnit(IDataService data, Fact f, DecimalsUnitsParameters parameters, Unit u)
        {
            // The concept is found by the metric's qualified name without prefix, and its type
            // picks the decimals field.
            XmlQualifiedName xQn = Utility.GetQnameWoPrefixFromMetric(f.Metric);
            DataType fromType = GetDataType(data.TaxonomyInfo.Taxonomy.GetConceptByQname(xQn).Type);
            switch (fromType)
            {
                case DataType.Monetary:
                    f.Decimals = parameters.DecimalsMonetary.ToString();
                    // Only monetary facts take the new unit; shares, pure and integer facts change
                    // decimals only, and non-numeric facts are left alone.
                    f.Unit = u;
                    break;
                case DataType.Shares:
                    f.Decimals = parameters.DecimalsShares.ToString();
                    break;
                case DataType.Pure:
                    f.Decimals = parameters.DecimalsPure.ToString();
                    break;
                case DataType.Integer:
                    f.Decimals = parameters.DecimalsInteger.ToString();
                    break;
                default:
                    break;
            }
        }

        public static DataType GetDataType(XmlQualifiedName xbrlType)
        {
            // Matches the local name only, ignoring the type's namespace; e.g. percentItemType
            // gives Pure and stringItemType gives NonNumeric.
            switch (xbrlType.Name)
            {
                case "monetaryItemType":
                    return DataType.Monetary;
                case "sharesItemType":
                    return DataType.Shares;
                case "integerItemType":
                    return DataType.Integer;
                case "perShareItemType":
                case "volumeItemType":
                case "weightItemType":
                case "energyItemType":
                case "lengthItemType":
                case "memoryItemType":
                case "decimalItemType":
                case "percentItemType":
                case "pureItemType":
                case "areaItemType":
                case "massItemType":
                case "nonZeroDecimalItemType":
                case "powerItemType":
                    return DataType.Pure;
                default:
                    return DataType.NonNumeric;
            }
        }

        public static DataType GetDataType(XsdType xbrlType)
        {
            switch (xbrlType)
            {
                // The plain item type counts as Pure here.
                case XsdType.ItemType:
                case XsdType.DecimalItemType:
                case XsdType.NonZeroDecimalItemType:
                    return DataType.Pure;
                case XsdType.MonetaryItemType:
                    return DataType.Monetary;
                case XsdType.SharesItemType:
                    return DataType.Shares;
                case XsdType.IntegerItemType:
                    return DataType.Integer;
                default:
                    return DataType.NonNumeric;
            }
        }
    }
}
