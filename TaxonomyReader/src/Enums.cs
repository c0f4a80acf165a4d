using System;
using System.ComponentModel;

namespace TaxonomyReader
{
    /// <summary>
    /// Вызывается загрузчиком, чтобы обновить текст (и прогресс) в главном окне.
    /// </summary>
    public delegate void UpdateActionTextDelegate(string s1, string s2, bool lCancel, double? d1);

    /// <summary>
    /// Базовый тип элемента. Имена в нижнем регистре (monetaryItemType ...) - это имена типов xbrli,
    /// которые разбираются через Enum.Parse; остальные написания - синонимы того же значения.
    /// </summary>
    public enum XsdType
    {
        None, none = None, UNDEFINED = None,
        NotFound,
        Другие,
        String, STRING = String, _string = String, xsdString = String, XsdString = String, stringItemType = String,
        Monetary, monetaryItemType = Monetary, MonetaryItemType = Monetary, MONETARYItemType = Monetary, _monetary = Monetary, xsdMonetary = Monetary, XsdMonetary = Monetary,
        Decimal, DECIMAL = Decimal, decimalItemType = Decimal, DecimalItemType = Decimal, DECIMALItemType = Decimal, _decimal = Decimal, xsdDecimal = Decimal, XsdDecimal = Decimal,
        NonZeroDecimalItemType, nonZeroDecimalItemType = NonZeroDecimalItemType,
        Integer, INTEGER = Integer, integerItemType = Integer, IntegerItemType = Integer, INTEGERItemType = Integer, _integer = Integer, xsdInteger = Integer, XsdInteger = Integer,
        Long, longItemType = Long, LONGItemType = Long,
        NonNegativeInteger, nonNegativeIntegerItemType = NonNegativeInteger, _nonnegativeIntegerType = NonNegativeInteger,
        PositiveInteger, positiveIntegerItemType = PositiveInteger,
        Number,
        Shares, sharesItemType = Shares, SharesItemType = Shares, _shares = Shares,
        Percent, percentItemType = Percent, _percent = Percent,
        Pure, pureItemType = Pure,
        Double, doubleItemType = Double, _double = Double, xsdDouble = Double, XsdDouble = Double,
        Float, floatItemType = Float, xsdFloat = Float, XsdFloat = Float,
        Boolean, booleanItemType = Boolean, _boolean = Boolean,
        dtr_true_false,
        dtr_yes_no,
        Date, dateItemType = Date, DateItemType = Date, _date = Date, xsdDate = Date,
        DateTime, dateTimeItemType = DateTime, DateTimeItem = DateTime, _datetime = DateTime, xsdDateTime = DateTime,
        Time,
        Language,
        QName, QNAME = QName, QNameItemType = QName, xsdQName = QName,
        QNameEnumeration,
        InstanceQName,
        Enumeration, _enumeration = Enumeration, dtr_enumerationItem = Enumeration,
        EnumerationItemType, xsdENUMERATION = EnumerationItemType,
        EnumerationItemType2, xsdENUMERATION2 = EnumerationItemType2,
        EnumerationSetItemType2, _enumeration2EnumerationSetItemType = EnumerationSetItemType2, dtr_enumerationSet = EnumerationSetItemType2,
        EnumListValue,
        ItemType,
        _textBlockItemType,
        xsdAny,
        xl,
        стоимостьvalueItemType
    }

    /// <summary>
    /// xbrli:periodType; имена - значения атрибута.
    /// </summary>
    public enum XsdPeriodType
    {
        instant, Instant = instant, INSTANT = instant,
        duration, DURATION = duration
    }

    /// <summary>
    /// xbrli:balance; none - атрибута нет.
    /// </summary>
    public enum XsdBalance
    {
        none,
        debit,
        credit
    }

    /// <summary>
    /// Группа подстановки элемента (xbrli:item, xbrli:tuple, xbrldt:hypercubeItem, xbrldt:dimensionItem).
    /// </summary>
    public enum XsdSubstitutionGroup
    {
        None,
        Item,
        Tuple,
        HypercubeItem,
        DimensionItem
    }

    /// <summary>
    /// Роль дуги; Description - её URI (см. EnumExtensions.GetEnumValue).
    /// </summary>
    public enum ArcRole
    {
        [Description("http://www.w3.org/1999/xlink/properties/linkbase")]
        Linkbase,
        [Description("http://xbrl.org/int/dim/arcrole/all")]
        all,
        [Description("http://xbrl.org/int/dim/arcrole/all")]
        ALL = all,
        [Description("http://xbrl.org/int/dim/arcrole/notAll")]
        NotAll,
        [Description("http://xbrl.org/int/dim/arcrole/hypercube-dimension")]
        Hypercube_Dimension,
        [Description("http://xbrl.org/int/dim/arcrole/dimension-domain")]
        Dimension_Domain,
        [Description("http://xbrl.org/int/dim/arcrole/domain-member")]
        Domain_Member,
        [Description("http://xbrl.org/int/dim/arcrole/domain-member")]
        DomainMember = Domain_Member
    }

    /// <summary>
    /// Атрибут use дуги.
    /// </summary>
    public enum ArcUse
    {
        use,
        optional,
        prohibited
    }

    /// <summary>
    /// Значения xlink:type.
    /// </summary>
    public enum XLinkType
    {
        simple,
        extended,
        locator,
        arc,
        resource,
        title
    }

    /// <summary>
    /// Вид базы связей; Description - роль linkbaseRef, имя - имя расширенной ссылки (link:usedOn).
    /// </summary>
    public enum LinkBaseType
    {
        [Description("http://www.xbrl.org/2003/role/calculationLinkbaseRef")]
        calculationLink,
        [Description("http://www.xbrl.org/2003/role/definitionLinkbaseRef")]
        definitionLink,
        [Description("http://www.xbrl.org/2003/role/labelLinkbaseRef")]
        labelLink,
        [Description("http://www.xbrl.org/2003/role/presentationLinkbaseRef")]
        presentationLink,
        [Description("http://www.xbrl.org/2003/role/referenceLinkbaseRef")]
        referenceLink
    }

    /// <summary>
    /// xbrldt:contextElement гиперкуба.
    /// </summary>
    public enum ContextElement
    {
        segment, Segment = segment,
        scenario, Scenario = scenario,
        item
    }

    /// <summary>
    /// Роль метки; Description - её URI.
    /// </summary>
    public enum LabelRole
    {
        [Description("http://www.xbrl.org/2003/role/label")]
        label
    }

    /// <summary>
    /// Состояние файла для TaxonomyLoader.ProgressChanged.
    /// </summary>
    public enum FileStatus
    {
        Reading,
        Downloading,
        Downloadcompleted
    }
}
