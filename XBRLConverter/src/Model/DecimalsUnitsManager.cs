/*
 * Defines the decimals and unit settings and the shared steps that apply them.
 * DecimalsUnitsParameters carries one role's precision per numeric kind plus a unit, serialised as
 * XML elements. DecimalsUnitsManager classifies an XBRL type into a DataType and rewrites a fact's
 * Decimals according to that class. Only monetary facts also get the unit, and non-numeric facts
 * are left untouched. Subclasses decide which facts or cells to visit.
 */
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using TaxonomyReader;
using XBRLConverter.Instance;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;

namespace XBRLConverter.Model
{
    public class DecimalsUnitsParameters
    {
        /// <summary>
        /// Role value used when no table role is given; new instances start with it.
        /// </summary>
        public const string DEFAULT_PARAMETERS = "Default";

        protected string role = DEFAULT_PARAMETERS;

        public DecimalsUnitsParameters()
        {
        }

        public DecimalsUnitsParameters(DecimalsUnitsParameters that)
        {
            this.Role = that.Role;
            this.DecimalsMonetary = that.DecimalsMonetary;
            this.DecimalsShares = that.DecimalsShares;
            this.DecimalsInteger = that.DecimalsInteger;
            this.DecimalsPure = that.DecimalsPure;
            this.Unit = that.Unit;
        }

        [XmlElement]
        public string Role { get => role; set => role = value; }
        [XmlElement]
        public int DecimalsMonetary { get; set; }
        [XmlElement]
        public int DecimalsShares { get; set; }
        [XmlElement]
        public int DecimalsInteger { get; set; }
        [XmlElement]
        public int DecimalsPure { get; set; }
        [XmlElement]
        public Unit Unit { get; set; }
    }

    public abstract class DecimalsUnitsManager : IDecimalsUnitsManager
    {
        public enum DataType : int
        {
            Monetary = 0,
            Integer = 1,
            Shares = 2,
            Pure = 3,
            NonNumeric = 4
        }

        public abstract void ChangeDecimalsAndUnit(DecimalsUnitsParameters parameters);

        /// <summary>
        /// Prefers a unit already in the instance that equals the requested one, so facts point to
        /// the instance's own unit object; if none matches, the requested unit itself is used.
        /// </summary>
        protected Unit GetUnit(IDataService data, DecimalsUnitsParameters parameters)
        {
            Unit resUnit = data.Package.XBRLInstance.Units.FirstOrDefault(p => p.Equals(parameters.Unit));
            if (resUnit == null)
            {
                resUnit = parameters.Unit;
            }
            return resUnit;
        }

        /// <summary>
        /// Resolves the fact's concept from its metric name without prefix, then writes the
        /// precision for its class as a string, so DecimalsMonetary 2 becomes "2".
        /// </summary>
        protected void ChangeFactDecimalsAndUnit(IDataService data, Fact f, DecimalsUnitsParameters parameters, Unit u)
        {
            var name = Utility.GetQnameWoPrefixFromMetric(f.Metric);
            IConcept concept = data.TaxonomyInfo.Taxonomy.GetConceptByQname(name);
            DataType dt = GetDataType(concept.Type);
            switch (dt)
            {
                case DataType.Monetary:
                    f.Decimals = parameters.DecimalsMonetary.ToString();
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
            }
        }

        /// <summary>
        /// Classifies by local name only and ignores the namespace. Measure types such as percent,
        /// area, mass or energy all count as Pure, and any unlisted name, string types included, is
        /// NonNumeric.
        /// </summary>
        public static DataType GetDataType(XmlQualifiedName xbrlType)
        {
            switch (xbrlType.Name)
            {
                case "monetaryItemType":
                    return DataType.Monetary;
                case "sharesItemType":
                    return DataType.Shares;
                case "integerItemType":
                    return DataType.Integer;
                case "pureItemType":
                case "nonZeroDecimalItemType":
                case "decimalItemType":
                case "percentItemType":
                case "perShareItemType":
                case "areaItemType":
                case "volumeItemType":
                case "massItemType":
                case "weightItemType":
                case "energyItemType":
                case "powerItemType":
                case "lengthItemType":
                case "memoryItemType":
                    return DataType.Pure;
                default:
                    return DataType.NonNumeric;
            }
        }

        /// <summary>
        /// This overload covers fewer types than the name-based one: only the decimal, percent and
        /// nonZeroDecimal kinds map to Pure, and everything else falls to NonNumeric.
        /// </summary>
        public static DataType GetDataType(XsdType xbrlType)
        {

            switch (xbrlType)
            {
                case XsdType.decimalItemType:
                case XsdType.percentItemType:
                case XsdType.nonZeroDecimalItemType:
                    return DataType.Pure;
                case XsdType.monetaryItemType:
                    return DataType.Monetary;
                case XsdType.sharesItemType:
                    return DataType.Shares;
                case XsdType.integerItemType:
                    return DataType.Integer;
                default:
                    return DataType.NonNumeric;
            }
        }
    }
}
