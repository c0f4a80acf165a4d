/*
 * Turns one top-level element of a taxonomy schema into a concept. It copies the name, id,
 * abstract and nillable flags, type and typedDomainRef. It maps the substitution group, period
 * type and balance type onto local enums, falling back to unknown when no value matches. When the
 * element has no type attribute, the type is taken from the restriction base of an inline complex
 * or simple type. The resulting type is then classified into EnumXsdType, which decides IsNumeric.
 * Equality and hashing depend only on the qualified name built from the element name and the
 * target namespace.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using log4net;

namespace XbrlConverter.Assertion.Taxonomy
{
    public class Concept
    {
        public enum EnumBalanceType { unknown, credit, debit }
        public enum EnumPeriodType { unknown, instant, duration }
        /// <summary>
        /// Member names match XBRL item type local names exactly, so GetEnumXsdType can parse a
        /// type name directly; other names are mapped onto these by hand.
        /// </summary>
        public enum EnumXsdType
        {
            unknownType,
            pureItemType,
            monetaryItemType,
            sharesItemType,
            nonZeroDecimalItemType,
            decimalItemType,
            stringItemType,
            QNameItemType,
            integerItemType,
            dateItemType,
            dateTimeItemType
        }
        public enum EnumSubstitutionGroup { unknown, item, tuple, dimensionItem, hypercubeItem }

        public string Name { get; private set; }
        public string Id { get; private set; }
        public EnumSubstitutionGroup SubstitutionGroup { get; private set; }

        private string periodTypeString;
        /// <summary>
        /// Kept in step with PeriodType by that property's setter, so it always holds the enum
        /// name, for example "duration".
        /// </summary>
        public string PeriodTypeString
        {
            get { return periodTypeString; }
        }

        EnumPeriodType _periodType = EnumPeriodType.unknown;
        public EnumPeriodType PeriodType
        {
            get { return _periodType; }
            private set
            {
                _periodType = value;
                periodTypeString = _periodType.ToString();
            }
        }

        /// <summary>
        /// Stored independently of BalanceType and never set by the constructor; only callers
        /// assign it.
        /// </summary>
        private string balanceString;
        public string BalanceString
        {
            get { return balanceString; }
            set { balanceString = value; }
        }

        public EnumBalanceType BalanceType { get; private set; }
        public System.Xml.XmlQualifiedName Type { get; private set; }
        public EnumXsdType XsdType { get; private set; }
        public bool IsNumeric { get; private set; }
        public XmlQualifiedName Qname { get; private set; }
        public string TypedDomainRef { get { return _typedDomainRefFromXsd; } }
        public bool Abstract { get; private set; }
        public bool Nillable { get; private set; }
        public string FileName { get; private set; }

        private string _targetNamespace = string.Empty;
        private string _typedDomainRefFromXsd = string.Empty;
        private static readonly ILog log
            = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public Concept(string targetNamespace, topLevelElement e, string filename)
        {
            _targetNamespace = targetNamespace;
            FileName = filename;
            // This name is the identity of the concept for Equals and GetHashCode; the element's
            // id plays no part.
            Qname = new XmlQualifiedName(e.name, targetNamespace);
            Id = e.id;
            Name = e.name;
            Abstract = e.@abstract;
            Type = e.type;
            Nillable = e.nillable;
            _typedDomainRefFromXsd = e.typedDomainRef;
            Nillable = e.nillable;

            SubstitutionGroup = EnumSubstitutionGroup.unknown;

            EnumSubstitutionGroup enumSubstitutionGroup = EnumSubstitutionGroup.unknown;
            // Only the local part of the substitution group is parsed, case-sensitively, so
            // "xbrli:item" gives item and "dimensionItem" gives dimensionItem. A missing group
            // passes null, TryParse returns false, and the value stays unknown.
            if (Enum.TryParse(e.substitutionGroup?.Name, out enumSubstitutionGroup)) 
            { 
                SubstitutionGroup = enumSubstitutionGroup;
            }

            PeriodType = EnumPeriodType.unknown;
            if (e.periodType == XbrlPeriodTypeEnum.duration)
                PeriodType = EnumPeriodType.duration;
            else if (e.periodType == XbrlPeriodTypeEnum.instant)
                PeriodType = EnumPeriodType.instant;

            BalanceType = EnumBalanceType.unknown;
            if (e.balanceType == XbrlBalanceTypeEnum.credit)
                BalanceType = EnumBalanceType.credit;
            else if (e.balanceType == XbrlBalanceTypeEnum.debit)
                BalanceType = EnumBalanceType.debit;

            // Handles an inline complex type with simple content. Only the first choice item is
            // examined, and its restriction base is used only if the type attribute left Type
            // null.
            if (e.Item != null)
            {
                if (e.Item is localComplexType lct)
                {
                    if (lct.Items != null
                        && lct.ItemsElementName != null
                        && lct.Items.Length > 0
                        && lct.ItemsElementName.Length > 0
                        && lct.ItemsElementName[0] == ItemsChoiceType2.simpleContent)
                    {
                        if (lct.Items[0] is simpleContent scItem)
                        {
                            if (scItem.Item is restrictionType rtItem)
                            {
                                if (this.Type == null)
                                {
                                    this.Type = rtItem.@base;
                                }
                            }
                        }
                    }
                }
            }


            // Handles an inline simple type. Its restriction base is used only if Type is still
            // null, so an explicit type attribute always takes precedence.
            if (e.Item != null)
            {
                if (e.Item is localSimpleType lst)
                {
                    if (lst.Item != null)
                    {
                        if (lst.Item is restriction item)
                        {
                            if (this.Type == null)
                                this.Type = item.@base;
                        }
                    }
                }
            }

            // A Type that is still null here gives unknownType, and therefore IsNumeric is false.
            XsdType = GetEnumXsdType(Type);
            IsNumeric = IsTypeNumeric(XsdType);
        }

        /// <summary>
        /// Two concepts are equal when their qualified names match in both local name and
        /// namespace.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Concept))
                return false;
            return (obj as Concept).Qname.Equals(this.Qname);
        }

        /// <summary>
        /// integerItemType counts as numeric, but dateItemType, dateTimeItemType, QNameItemType,
        /// stringItemType and unknownType do not.
        /// </summary>
        public bool IsTypeNumeric(EnumXsdType t)
        {
            if (t == EnumXsdType.decimalItemType
                || t == EnumXsdType.monetaryItemType
                || t == EnumXsdType.nonZeroDecimalItemType
                || t == EnumXsdType.pureItemType
                || t == EnumXsdType.sharesItemType
                || t == EnumXsdType.integerItemType)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Checks are done in order and only the local name is used. An exact enum member name is
        /// returned as is, for example "monetaryItemType". Next, "enumerationItemType" maps to
        /// QNameItemType. Text-like types map to stringItemType, and percentItemType maps to
        /// pureItemType. Unit types such as "areaItemType" map to decimalItemType. Anything else,
        /// including a null type, gives unknownType.
        /// </summary>
        public EnumXsdType GetEnumXsdType(XmlQualifiedName xbrlitype)
        {
            EnumXsdType xsdType = EnumXsdType.unknownType;

            if (xbrlitype != null)
            {
                if (xbrlitype != null 
                    && Enum.TryParse(xbrlitype.Name, out xsdType)) return xsdType;

                if (xbrlitype?.Name == "enumerationItemType") return EnumXsdType.QNameItemType;
                switch (xbrlitype.Name)
                {
                    case "domainItemType":
                    case "escapedItemType":
                    case "xmlItemType":
                    case "xmlNodesItemType":
                    case "textBlockItemType":
                        return EnumXsdType.stringItemType;
                    default: break;
                }
                switch (xbrlitype.Name)
                {
                    case "percentItemType": return EnumXsdType.pureItemType;
                    case "perShareItemType":
                    case "areaItemType":
                    case "massItemType":
                    case "volumeItemType":
                    case "weightItemType":
                    case "energyItemType":
                    case "lengthItemType":
                    case "memoryItemType":
                    case "powerItemType": return EnumXsdType.decimalItemType;
                    default: break;
                }
            }
            return EnumXsdType.unknownType;
        }

        public override int GetHashCode()
        {
            return this.Qname.GetHashCode();
        }

        /// <summary>
        /// Uses only its arguments, not the instance, so any two names with equal strings get equal
        /// results. For example, a null name and a null ns give (1*51+0)*51+0 = 2601.
        /// </summary>
        public int GetNameHashCode(string ns, string name)
        {
            return (1 * 51 + (name != null ? name.GetHashCode() : 0)) * 51 + (ns != null ? ns.GetHashCode() : 0);
        }
    }
}
