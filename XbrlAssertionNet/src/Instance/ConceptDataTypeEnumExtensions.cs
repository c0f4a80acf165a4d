/*
 * Maps an XML schema type name to a ConceptDataTypeEnum value, as an extension on
 * XmlQualifiedName. The local name decides the result: a fixed set of derived item type names is
 * folded into base kinds (string, pure, decimal, enumeration), and every other name is matched
 * against the enum member names. A null name, an unmatched name or any exception gives
 * UnknownType.
 */
using System.Xml;

namespace XbrlAssertionNet.Instance
{
    public static class ConceptDataTypeEnumExtensions
    {
        public static ConceptDataTypeEnum GetConceptDataType(this XmlQualifiedName xbrliType)
        {
            if (xbrliType == null)
                return ConceptDataTypeEnum.UnknownType;

            string typeName = xbrliType.Name;
            string nsp = xbrliType.Namespace;
            try
            {
                // Only the local name selects the case, so the same name in any namespace maps the
                // same way.
                switch (typeName)
                {
                    case "enumerationItemType":
                        // Both the 2.0 namespace and any other namespace end in Enum2ItemType.
                        if (nsp == "http://xbrl.org/2020/extensible-enumerations-2.0")
                        {
                            return ConceptDataTypeEnum.Enum2ItemType;
                        }
                        // for https://www.xbrl.org/2015/enumerations
                        return ConceptDataTypeEnum.Enum2ItemType;
                    case "enumerationSetItemType":
                        return ConceptDataTypeEnum.Enum2EnumerationSetItemType;
                    case "domainItemType":
                    case "escapedItemType":
                    case "xmlItemType":
                    case "xmlNodesItemType":
                    case "textBlockItemType":
                        return ConceptDataTypeEnum.StringItemType;
                    case "percentItemType":
                        return ConceptDataTypeEnum.PureItemType;
                    case "volumeItemType":
                    case "weightItemType":
                    case "energyItemType":
                    case "lengthItemType":
                    case "memoryItemType":
                    case "perShareItemType":
                    case "areaItemType":
                    case "massItemType":
                    case "powerItemType":
                        return ConceptDataTypeEnum.DecimalItemType;
                    default:
                        // The match on member names ignores case, so "monetaryItemType" becomes
                        // MonetaryItemType; a name with no matching member gives UnknownType.
                        ConceptDataTypeEnum result;
                        return Enum.TryParse(typeName, true, out result) 
                            ? result 
                            : ConceptDataTypeEnum.UnknownType;
                }
            }
            catch
            {
                return ConceptDataTypeEnum.UnknownType;
            }
        }
    }
}
