/*
 * Models XSD facets as checks on a concept's string value. Each ConceptRestriction subclass parses
 * its facet value once in the constructor and overrides Check, Info and ErrorInfo.
 * ConceptRestrictions holds the list of checks. It can be built from a restrictionType, where
 * items are paired by index with ItemsElementName, or from a restriction, which keeps one array
 * per facet kind. Its Check runs every entry and joins the messages of all failures. The date
 * check is added separately through CreateConceptRestrictionDataType, and only for xs:date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema;

namespace XbrlTaxonomyNet
{
    /// <summary>
    /// Ограничения
    /// </summary>
    public class ConceptRestriction
    {
        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public virtual string Info => null;

        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public virtual string ErrorInfo => null;

        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public virtual bool Check(string value)
        {
            // The base class rejects every value and has null texts, so a bare ConceptRestriction
            // in a list always fails.
            return false;
        }
    }

    public class ConceptRestrictionPattern : ConceptRestriction
    {
        public string Pattern { get; set; }

        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => "Шаблон значений: " + Pattern;

        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => "Значение не соответствует шаблону: " + Pattern;

        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // Pattern is already anchored by the constructor; NetPattern rewrites it for the .NET
            // engine on every call rather than once.
            return System.Text.RegularExpressions.Regex.IsMatch(value, NetPattern(Pattern)) ? true : false;
        }

        /// <summary>
        /// XSD regular expressions have the name-character escapes \i and \c, which .NET lacks;
        /// this swaps each for an explicit class, and the upper-case forms become negated classes,
        /// e.g. "\i\c*" becomes "[_:\p{L}][\-._:\p{L}\p{Nd}\p{Mn}\p{Mc}]*".
        /// </summary>
        private static string NetPattern(string pattern)
        {
            // Inside a character class, e.g. [\i-[:]], \i and \c expand without their own brackets.
            bool inClass = false;
            // The alternation tries an escaped pair first, so an escaped bracket such as "\[" is
            // consumed as a pair and never toggles the in-class flag.
            return System.Text.RegularExpressions.Regex.Replace(pattern, @"\\.|\[|\]", m =>
            {
                // The flag tracks only the last bracket seen, not nesting depth; in "[\i-[:]]" the
                // inner "]" clears it before the outer one does.
                if (m.Value == "[" || m.Value == "]") inClass = m.Value == "[";
                string set = m.Value == @"\i" || m.Value == @"\I" ? @"_:\p{L}" :
                    m.Value == @"\c" || m.Value == @"\C" ? @"\-._:\p{L}\p{Nd}\p{Mn}\p{Mc}" : null;
                if (set == null) return m.Value;
                if (inClass) return char.IsLower(m.Value[1]) ? set : m.Value;
                // Outside a class the members get their own brackets, e.g. "\I" becomes
                // "[^_:\p{L}]".
                return (char.IsLower(m.Value[1]) ? "[" : "[^") + set + "]";
            });
        }

        public ConceptRestrictionPattern(facet restriction)
        {
            //В шаблонах встречаются такие ошибки: например \i(\c|\i|\d|(_)|(-))(\c|\i|\d|(_)|(-))*
            //как исключение из шаблона добавлнены скобки вокруг шаблона
            Pattern = "^(" + restriction.value.TrimStart('^').TrimEnd('$') + ")$";
        }
    }

    public class ConceptRestrictionMinLength : ConceptRestriction
    {
        public int? MinLength { get; set; }

        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => $"Минимальная длина: {MinLength}";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => $"Значение меньше допусимой длины: {MinLength}";

        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // Length counts UTF-16 characters, so "abc" has length 3 whatever its content.
            if (value.Length < MinLength) return false;
            return true;
        }

        public ConceptRestrictionMinLength(facet restriction)
        {
            // The facet text is parsed with the current culture and int.Parse, so a non-integer
            // facet throws here and aborts building the whole list.
            MinLength = int.Parse(restriction.value);
        }
    }

    public class ConceptRestrictionMaxLength : ConceptRestriction
    {
        public int? MaxLength { get; set; }

        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => $"Максимальная длина: {MaxLength}";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => $"Значение больше допусимой длины: {MaxLength}";

        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // A value exactly MaxLength long passes; only a longer one fails.
            if (value.Length > MaxLength) return false;
            return true;
        }

        public ConceptRestrictionMaxLength(facet restriction)
        {
            MaxLength = int.Parse(restriction.value);
        }
    }

    public class ConceptRestrictionLength : ConceptRestriction
    {
        public int? Length { get; set; }

        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => $"Требуемая длина: {Length}";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => $"Значение не сoответсвует требуемой длине: {Length}";

        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // Requires an exact match, e.g. Length 3 accepts "abc" and rejects "ab" and "abcd".
            if (value.Length != Length) return false;
            return true;
        }

        public ConceptRestrictionLength(facet restriction)
        {
            Length = int.Parse(restriction.value);
        }
    }

    public class ConceptRestrictionDataType : ConceptRestriction
    {
        public System.Xml.XmlQualifiedName DataType { get; set; }

        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => "Тип данных: " + DataType.Name;
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => "Значение не подходит для типа данных: " + DataType.Name;

        protected ConceptRestrictionDataType(System.Xml.XmlQualifiedName dataType)
        {
            DataType = dataType;
        }

        /// <summary>
        /// Returns a check only for the local name "date" in the XML Schema namespace; any other or
        /// null type yields null, which Concept treats as no type check.
        /// </summary>
        public static ConceptRestrictionDataType CreateConceptRestrictionDataType(System.Xml.XmlQualifiedName dataType)
        {
            if (dataType != null && dataType.Name.Equals("date") && dataType.Namespace.Equals("http://www.w3.org/2001/XMLSchema"))
            {
                return new ConceptRestrictionDate(dataType);
            }
            return null;
        }

        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // The general data-type check accepts everything; only the date subclass narrows it.
            return true;
        }
    }

    public class ConceptRestrictionDate : ConceptRestrictionDataType
    {

        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => "Тип данных: " + DataType.Name + ", формат YYYY-MM-DD";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => "Значение не подходит для типа данных: " + DataType.Name + ". Требуется строка в формате YYYY-MM-DD";

        public ConceptRestrictionDate(System.Xml.XmlQualifiedName dataType) : base(dataType) { }

        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // Requires exactly four-digit year, two-digit month and two-digit day with hyphens; a
            // single-digit month or a day past the month's end fails, and a time part is not
            // allowed.
            return DateTime.TryParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dateValue);
        }
    }

    public class ConceptRestrictionTotalDigits : ConceptRestriction
    {
        public int? TotalDigits { get; set; }

        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => $"Допустимое число цифр: {TotalDigits}";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => $"Значение превышает допустимое число цифр: {TotalDigits}";

        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // Counts characters after removing separators and spaces, e.g. "1 234,56" becomes
            // "123456", length 6; a sign is not counted, any other character counts, and a null value passes.
            int? digitsCompare = value?.Replace(",", ".")?.Replace(" ", "")?.Replace("\u00A0", "")?.Replace(".", "")?.Replace("-", "")?.Replace("+", "")?.Length;
            if (digitsCompare > TotalDigits) return false;
            return true;
        }

        public ConceptRestrictionTotalDigits(facet restriction)
        {
            TotalDigits = int.Parse(restriction.value);
        }
    }

    public class ConceptRestrictionFractionDigits : ConceptRestriction
    {
        public int? FractionDigits { get; set; }
        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => $"Допустимое число цифр после запятой: {FractionDigits}";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => $"Значение превышает допустимое число цифр  после запятой: {FractionDigits}";
        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // Commas become dots and spaces are removed, so "1 234,56" becomes "1234.56";
            // everything after the first dot is counted.
            string valueWithoutSeparatorDigits = value.Replace(",", ".")?.Replace(" ", "")?.Replace("\u00A0", "");
            if (valueWithoutSeparatorDigits?.Contains(".") == true)
            {
                // Counts every character after the first dot, e.g. "1234.56" gives 2, while
                // "1.2.3" gives 3 because the second dot is counted too.
                int digitsCompare = valueWithoutSeparatorDigits.Substring(valueWithoutSeparatorDigits.IndexOf(".") + 1).Length;
                // A value with no dot passes regardless of FractionDigits, since it has no
                // fractional part.
                if (digitsCompare > FractionDigits) return false;
            }
            return true;
        }

        public ConceptRestrictionFractionDigits(facet restriction)
        {
            FractionDigits = int.Parse(restriction.value);
        }
    }

    public class ConceptRestrictionMinMaxInclusiveExclusive : ConceptRestriction
    {
        /// <summary>
        /// The four bound classes share this parsed limit and differ only in the comparison made in
        /// Check and in their texts.
        /// </summary>
        public decimal Value { get; set; }

        public ConceptRestrictionMinMaxInclusiveExclusive(facet restriction)
        {
            // The facet is parsed with invariant culture, so "0.5" is accepted and "0,5" throws,
            // which aborts building the whole restriction list.
            Value = decimal.Parse(restriction.value, System.Globalization.NumberFormatInfo.InvariantInfo);
        }
    }

    public class ConceptRestrictionMinInclusive : ConceptRestrictionMinMaxInclusiveExclusive
    {
        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => $"Допустимое значение должно быть больше или равно: {Value}";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => $"Допустимое значение должно быть больше или равно: {Value}";
        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // The value is normalised like the digit checks, so "1 000,5" becomes "1000.5"; text
            // that still cannot be parsed fails, and the value equal to the bound passes because
            // the test is >=.
            if (decimal.TryParse(value.Replace(",", ".")?.Replace(" ", "")?.Replace("\u00A0", ""), System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out decimal valueCompare) && valueCompare >= Value) return true;
            else return false;
        }

        public ConceptRestrictionMinInclusive(facet restriction) : base(restriction) { }
    }

    public class ConceptRestrictionMinExclusive : ConceptRestrictionMinMaxInclusiveExclusive
    {
        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => $"Допустимое значение должно быть больше: {Value}";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => $"Допустимое значение должно быть больше: {Value}";
        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // Strict: a value equal to the bound fails, e.g. bound 0 rejects "0" and accepts
            // "0,01".
            if (decimal.TryParse(value.Replace(",", ".")?.Replace(" ", "")?.Replace("\u00A0", ""), System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out decimal valueCompare) && valueCompare > Value) return true;
            else return false;
        }

        public ConceptRestrictionMinExclusive(facet restriction) : base(restriction) { }
    }

    public class ConceptRestrictionMaxInclusive : ConceptRestrictionMinMaxInclusiveExclusive
    {
        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => $"Допустимое значение должно быть меньше или равно: {Value}";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => $"Допустимое значение должно быть меньше или равно: {Value}";
        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // Unparseable input fails; a value equal to the bound passes.
            if (decimal.TryParse(value.Replace(",", ".")?.Replace(" ", "")?.Replace("\u00A0", ""), System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out decimal valueCompare) && valueCompare <= Value) return true;
            else return false;
        }

        public ConceptRestrictionMaxInclusive(facet restriction) : base(restriction) { }
    }

    public class ConceptRestrictionMaxExclusive : ConceptRestrictionMinMaxInclusiveExclusive
    {
        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public override string Info => $"Допустимое значение должно быть меньше: {Value}";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public override string ErrorInfo => $"Допустимое значение должно быть меньше: {Value}";
        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public override bool Check(string value)
        {
            // Strict upper bound: with bound 100, "100" fails and "99,99" passes.
            if (decimal.TryParse(value.Replace(",", ".")?.Replace(" ", "")?.Replace("\u00A0", ""), System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out decimal valueCompare) && valueCompare < Value) return true;
            else return false;
        }

        public ConceptRestrictionMaxExclusive(facet restriction) : base(restriction) { }
    }

    public class ConceptRestrictions
    {
        private List<ConceptRestriction> _restrictionList;

        /// <summary>
        /// Created on first access, so callers and the constructors can add to it without a null
        /// check.
        /// </summary>
        public List<ConceptRestriction> RestrictionList
        {
            get
            {
                if (_restrictionList == null)
                {
                    _restrictionList = new List<ConceptRestriction>();
                }
                return _restrictionList;
            }
        }

        /// <summary>
        /// Справка об ограничении
        /// </summary>
        public string Info
        {
            get
            {
                // Each entry is prefixed with ", " and the first two characters are cut at the
                // end, so texts "A" and "B" give "A, B" and an empty list gives "".
                string s = "";
                foreach (ConceptRestriction cr in RestrictionList)
                {
                    s += ", " + cr.Info;
                }
                return s == "" ? s : s.Substring(2);
            }
        }

        /// <summary>
        /// Holds messages from the most recent Check call only; Check clears it on entry, so it
        /// must be read before the next Check.
        /// </summary>
        private string _errorInfo = "";
        /// <summary>
        /// Сообщение об ошибкке
        /// </summary>
        public string ErrorInfo => _errorInfo;

        /// <summary>
        /// Проверка
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Да, если значение соотвествует признакам ограничения</returns>
        public bool Check(string value)
        {
            _errorInfo = "";
            bool check = true;
            foreach (ConceptRestriction cr in RestrictionList)
            {
                // No short-circuit: every entry runs even after a failure, so the message lists
                // all failures in list order.
                if (!cr.Check(value))
                {
                    check = false;
                    _errorInfo += ", " + cr.ErrorInfo;
                }
            }
            // Drops the leading ", " the same way Info does; when all checks pass ErrorInfo stays
            // "".
            _errorInfo = _errorInfo == "" ? _errorInfo : _errorInfo.Substring(2);
            return check;
        }

        /// <summary>
        /// Used by Concept when the only check is the date one and no facets were found.
        /// </summary>
        public ConceptRestrictions() { }

        /// <summary>
        /// Facets are read in document order; Items[i] is interpreted according to
        /// ItemsElementName[i], so both arrays are used with the same index.
        /// </summary>
        public ConceptRestrictions(restrictionType restriction)
        {
            if (restriction == null) throw new ArgumentNullException();
            for (int i = 0; i < restriction.Items.Length; i++)
            {
                // Element kinds not listed below fall through the switch and add no check.
                switch (restriction.ItemsElementName[i])
                {
                    case ItemsChoiceType1.pattern:
                        ConceptRestrictionPattern crp = new ConceptRestrictionPattern((facet)restriction.Items[i]);
                        RestrictionList.Add(crp);
                        break;
                    case ItemsChoiceType1.minLength:
                        ConceptRestrictionMinLength crml = new ConceptRestrictionMinLength((facet)restriction.Items[i]);
                        RestrictionList.Add(crml);
                        break;
                    case ItemsChoiceType1.maxLength:
                        ConceptRestrictionMaxLength crma = new ConceptRestrictionMaxLength((facet)restriction.Items[i]);
                        RestrictionList.Add(crma);
                        break;
                    case ItemsChoiceType1.length:
                        ConceptRestrictionLength crle = new ConceptRestrictionLength((facet)restriction.Items[i]);
                        RestrictionList.Add(crle);
                        break;
                    case ItemsChoiceType1.minExclusive:
                        ConceptRestrictionMinExclusive crme = new ConceptRestrictionMinExclusive((facet)restriction.Items[i]);
                        RestrictionList.Add(crme);
                        break;
                    case ItemsChoiceType1.minInclusive:
                        ConceptRestrictionMinInclusive crmi = new ConceptRestrictionMinInclusive((facet)restriction.Items[i]);
                        RestrictionList.Add(crmi);
                        break;
                    case ItemsChoiceType1.maxExclusive:
                        ConceptRestrictionMaxExclusive crmae = new ConceptRestrictionMaxExclusive((facet)restriction.Items[i]);
                        RestrictionList.Add(crmae);
                        break;
                    case ItemsChoiceType1.maxInclusive:
                        ConceptRestrictionMaxInclusive crmai = new ConceptRestrictionMaxInclusive((facet)restriction.Items[i]);
                        RestrictionList.Add(crmai);
                        break;
                    case ItemsChoiceType1.totalDigits:
                        ConceptRestrictionTotalDigits crtd = new ConceptRestrictionTotalDigits((facet)restriction.Items[i]);
                        RestrictionList.Add(crtd);
                        break;
                    case ItemsChoiceType1.fractionDigits:
                        ConceptRestrictionFractionDigits crfd = new ConceptRestrictionFractionDigits((facet)restriction.Items[i]);
                        RestrictionList.Add(crfd);
                        break;
                }
            }
        }

        public ConceptRestrictions(restriction restriction)
        {
            if (restriction == null) throw new ArgumentNullException();
            // Unlike the other constructor, checks are added grouped by facet kind in a fixed
            // order (pattern, lengths, bounds, digits), not in document order, so ErrorInfo lists
            // them in that order.
            if (restriction.pattern != null && restriction.pattern.Any())
            {
                foreach (pattern p in restriction.pattern)
                {
                    ConceptRestrictionPattern crp = new ConceptRestrictionPattern(p);
                    RestrictionList.Add(crp);
                }
            }
            if (restriction.minLength != null && restriction.minLength.Any())
            {
                foreach (numFacet p in restriction.minLength)
                {
                    ConceptRestrictionMinLength crml = new ConceptRestrictionMinLength(p);
                    RestrictionList.Add(crml);
                }
            }
            if (restriction.maxLength != null && restriction.maxLength.Any())
            {
                foreach (numFacet p in restriction.maxLength)
                {
                    ConceptRestrictionMaxLength crma = new ConceptRestrictionMaxLength(p);
                    RestrictionList.Add(crma);

                }
            }
            if (restriction.length != null && restriction.length.Any())
            {
                foreach (numFacet p in restriction.length)
                {
                    ConceptRestrictionLength crle = new ConceptRestrictionLength(p);
                    RestrictionList.Add(crle);

                }
            }
            if (restriction.minExclusive != null && restriction.minExclusive.Any())
            {
                foreach (facet p in restriction.minExclusive)
                {
                    ConceptRestrictionMinExclusive crme = new ConceptRestrictionMinExclusive(p);
                    RestrictionList.Add(crme);
                }
            }
            if (restriction.minInclusive != null && restriction.minInclusive.Any())
            {
                foreach (facet p in restriction.minInclusive)
                {
                    ConceptRestrictionMinInclusive crmi = new ConceptRestrictionMinInclusive(p);
                    RestrictionList.Add(crmi);
                }
            }
            if (restriction.maxExclusive != null && restriction.maxExclusive.Any())
            {
                foreach (facet p in restriction.maxExclusive)
                {
                    ConceptRestrictionMaxExclusive crmae = new ConceptRestrictionMaxExclusive(p);
                    RestrictionList.Add(crmae);
                }
            }
            if (restriction.maxInclusive != null && restriction.maxInclusive.Any())
            {
                foreach (facet p in restriction.maxInclusive)
                {
                    ConceptRestrictionMaxInclusive crmai = new ConceptRestrictionMaxInclusive(p);
                    RestrictionList.Add(crmai);
                }
            }
            if (restriction.totalDigits != null && restriction.totalDigits.Any())
            {
                foreach (totalDigits p in restriction.totalDigits)
                {
                    ConceptRestrictionTotalDigits crtd = new ConceptRestrictionTotalDigits(p);
                    RestrictionList.Add(crtd);
                }
            }
            if (restriction.fractionDigits != null && restriction.fractionDigits.Any())
            {
                foreach (numFacet p in restriction.fractionDigits)
                {
                    ConceptRestrictionFractionDigits crfd = new ConceptRestrictionFractionDigits(p);
                    RestrictionList.Add(crfd);
                }
            }
            // This check runs after all other facets were read; an enumeration or whiteSpace facet
            // makes the constructor throw, and the exception propagates out of the Concept
            // constructor that called it.
            if (restriction.enumeration != null || restriction.whiteSpace != null)
            {
                throw new NotSupportedException("Restriction type is not supported");
            }
        }

    }
}
