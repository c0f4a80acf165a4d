namespace XbrlAssertionNet.Instance
{
    /// <summary>
    /// Data types of concepts; UnknownType stays first, so it is the default value of zero.
    /// </summary>
    public enum ConceptDataTypeEnum
    {
        /// <summary>
        /// Пустой тип данных
        /// </summary>
        UnknownType,

        /// <summary>
        /// Числовой 
        /// </summary>
        PureItemType,
 
        /// <summary>
        /// Денежный
        /// </summary>
        MonetaryItemType,

        /// <summary>
        /// Долевой
        /// </summary>
        SharesItemType,

        /// <summary>
        /// Ненулевое число
        /// </summary>
        NonZeroDecimalItemType,

        /// <summary>
        /// Число
        /// </summary>
        DecimalItemType,

        /// <summary>
        /// The string, QName and enumeration types carry no numeric value.
        /// </summary>
        StringItemType,

        QNameItemType,

        EnumerationItemType,

        Enum2EnumerationItemType,

        Enum2EnumerationSetItemType,

        /// <summary>
        /// Целое число
        /// </summary>
        IntegerItemType,
        /// <summary>
        /// Дата
        /// </summary>
        DateItemType,
        /// <summary>
        /// Дата и время
        /// </summary>
        DateTimeItemType,

        // enumerationItemType of 2015 and of extensible enumerations 2.0, and the numeric types
        // IsXbrlTypeNumeric names.
        Enum2ItemType,

        EnumeratedMultipleValues,

        FloatItemType,

        PerShareItemType
    }
}
