/*
 * Checks and converts values for the XSD types used in taxonomies, always with invariant culture,
 * so that text written by one method parses back the same way. TryGet holds all the logic. For
 * each type it takes an already typed value as it is; otherwise it parses a string, and if that
 * fails or the value is not a string, it falls back to Convert. TryValidate calls TryGet and drops
 * the result, while TryValidateAndSerialize turns the result back into text, using fixed patterns
 * for dates.
 */
using System;
using System.Globalization;
using TaxonomyReader;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис автоматической проверкии и представления значения типа TaxonomyReader.XsdType
    /// </summary>
    /// <remarks>
    /// Смысл этого сервиса - именно сериализовать и десериализовать значения в обе стороны, 
    /// т.е. именно с точным (одинаковым в обе стороны) соответствием.
    /// Т.е., если значение типа Double сохраняется потом как строка, то там у него должно быть Invariant Culture соответствие, 
    /// т.к. именно с ним это будет потом в дальнейшем парситься.
    /// 
    /// Смысл методов - получить значение одно/двусторонне по типу, использмеого в таксономиях - TaxonomyReader.XsdType
    /// </remarks>
    public class XsdTypeConverterService : IXsdTypeConverterService
    {
        /// <summary>
        /// Output patterns used for Date and DateTime in TryValidateAndSerialize.
        /// </summary>
        private const string dataPattern = "yyyy-MM-dd";
        private const string dataTimePattern = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// Попытка точной валидации действительной информации
        /// </summary>
        /// <param name="type">тип значения</param>
        /// <param name="inValue">вход. значение</param>
        /// <returns>была ли в высшей степени попытка точной валидации?</returns>
        public bool TryValidate(XsdType type, string inValue) => TryValidate(type, (object)inValue);

        /// <summary>
        /// The string overload casts to object so that it reaches this method instead of calling
        /// itself; the converted value is discarded.
        /// </summary>
        public bool TryValidate(XsdType type, object inValue)
        {
            object outValue;
            return TryGet(type, inValue, out outValue);
        }

        /// <summary>
        /// Попытка одновременной валидации и "десериализации" действительной информации
        /// </summary>
        /// <param name="type">тип значения</param>
        /// <param name="inValue">вход. значение</param>
        /// <param name="outValue">выход. значение</param>
        /// <returns>была ли в высшей степени попытка точной валидации?</returns>
        public bool TryValidateAndSerialize(XsdType type, object inValue, out string outValue)
        {
            // outValue is produced even when the value is invalid; in that case returnValue is
            // null and Convert.ToString gives an empty string. For example, Double with "1.5e3"
            // parses to 1500 and returns "1500", and Integer with "(1,000)" parses to -1000 and
            // returns "-1000".
            bool isValid;
            object returnValue;

            isValid = TryGet(type, inValue, out returnValue);

            if (type == XsdType.Date && returnValue is DateTime)
            {
                outValue = ((DateTime)returnValue).ToString(dataPattern);
            }
            else if (type == XsdType.DateTime && returnValue is DateTime)
            {
                outValue = ((DateTime)returnValue).ToString(dataTimePattern);
            }
            else
            {
                outValue = Convert.ToString(returnValue, CultureInfo.InvariantCulture);
            }

            return isValid;
        }

        /// <summary>
        /// Попытка "десериализации" действительной информации
        /// </summary>
        /// <param name="type">тип значения</param>
        /// <param name="inValue">вход. значение</param>
        /// <param name="returnValue">выход. значение</param>
        /// <returns>получилось ли произвести "десериализацию"?</returns>
        /// <remarks>
        /// Исключительная ситуация (например, выброс исключения), типа переданных данных 
        /// в TaxonomyReader.XsdType. Осуществляется для того, чтобы быстрей разработчику прогнозировать новые ситуации.
        /// В норме у всей приложения по заданию не должно быть TaxonomyReader.XsdType.Другие.
        /// </remarks>
        public bool TryGet(XsdType type, object inValue, out object returnValue)
        {
            // returnValue stays null on any failure. isValid starts true, so types without a
            // parsing step, such as String, succeed.
            returnValue = null;
            bool isValid = true;
            string sv = inValue as string;
            bool isString = (sv != null);

            switch (type)
            {
                case XsdType.Date:
                    DateTime dt; 

                    // A DateTime is taken directly, with its time of day cut off by .Date.
                    if (inValue is DateTime)
                    {
                        dt = (DateTime)inValue;
                        returnValue = dt.Date;
                    }
                    else
                    {
                        if (isString)
                        {
                            isValid = DateTime.TryParse(sv, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
                            if (isValid) returnValue = dt.Date;
                        }

                        // Non-strings, and strings the parse rejected, get a second attempt
                        // through Convert, which also accepts other convertible types; format or
                        // cast errors there make the result invalid. A null input comes back from
                        // Convert as DateTime.MinValue and counts as valid.
                        if (!isString || !isValid)
                        {
                            try
                            {
                                returnValue = Convert.ToDateTime(inValue, CultureInfo.InvariantCulture).Date;
                                isValid = true;
                            }
                            catch (FormatException)
                            {
                                isValid = false;
                            }
                            catch (InvalidCastException)
                            {
                                isValid = false;
                            }
                        }
                    }
                    break;
                case XsdType.DateTime:
                    DateTime date;

                    // Same steps as Date, except that the time of day is kept.
                    if (inValue is DateTime)
                    {
                        date = (DateTime)inValue;
                        returnValue = date;
                    }
                    else
                    {
                        if (isString)
                        {
                            isValid = DateTime.TryParse(sv, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                            if (isValid) returnValue = date;
                        }

                        if (!isString || !isValid)
                        {
                            try
                            {
                                returnValue = Convert.ToDateTime(inValue, CultureInfo.InvariantCulture);
                                isValid = true;
                            }
                            catch (FormatException)
                            {
                                isValid = false;
                            }
                            catch (InvalidCastException)
                            {
                                isValid = false;
                            }
                        }
                    }
                    break;
                case XsdType.Monetary:
                case XsdType.Decimal:
                case XsdType.Double:
                case XsdType.Percent:
                case XsdType.Float:
                    double num;

                    // All five numeric types share this path and produce a double. Only a boxed
                    // double passes straight through; an int 5 or a decimal 2.5 goes to Convert
                    // and becomes 5.0 or 2.5, and null becomes 0 there.
                    if (inValue is double)
                    {
                        num = (double)inValue;
                        returnValue = num;
                    }
                    else
                    {
                        if (isString)
                        {
                            // Allows surrounding spaces, a sign, a decimal point, an exponent and
                            // the currency symbol, with '.' as the decimal separator but no
                            // thousands separator. So " -1.5e2 " gives -150, while "1,5" fails
                            // here and is retried by Convert below.
                            isValid = double.TryParse(sv, 
                                NumberStyles.AllowLeadingWhite | 
                                NumberStyles.AllowTrailingWhite | 
                                NumberStyles.AllowLeadingSign | 
                                NumberStyles.AllowDecimalPoint | 
                                NumberStyles.AllowExponent | 
                                NumberStyles.AllowCurrencySymbol, 
                                CultureInfo.InvariantCulture, out num);
                            if (isValid) returnValue = num;
                        }

                        if (!isString || !isValid)
                        {
                            try
                            {
                                returnValue = Convert.ToDouble(inValue, CultureInfo.InvariantCulture);
                                isValid = true;
                            }
                            catch (FormatException)
                            {
                                isValid = false;
                            }
                            catch (InvalidCastException)
                            {
                                isValid = false;
                            }
                            catch (OverflowException)
                            {
                                isValid = false;
                            }

                        }
                    }
                    break;
                // Any input is accepted, and null becomes an empty string.
                case XsdType.String:
                    returnValue = Convert.ToString(inValue, CultureInfo.InvariantCulture);
                    break;
                case XsdType.Integer:
                    long l;
                    // A boxed long or int passes straight through, and the int keeps its type
                    // rather than becoming a long.
                    if (inValue is long)
                    {
                        l = (long)inValue;
                        returnValue = l;
                    }
                    else
                    {
                        int i;
                        if (inValue is int)
                        {
                            i = (int)inValue;
                            returnValue = i;
                        }
                        else
                        {
                            if (isString)
                            {
                                // NumberStyles.Any also accepts thousands separators and
                                // parentheses for negatives, so "(1,000)" gives -1000. A
                                // fractional string such as "2.5" fails because a long cannot hold
                                // it.
                                isValid = long.TryParse(sv, NumberStyles.Any, CultureInfo.InvariantCulture, out l);
                                if (isValid) returnValue = l;
                            }

                            // For non-strings, Convert rounds fractions to the nearest whole
                            // number with ties to even, so 3.7 gives 4 and 2.5 gives 2. Values
                            // outside the long range raise OverflowException and count as invalid.
                            if (!isString || !isValid)
                            {
                                try
                                {
                                    returnValue = Convert.ToInt64(inValue, CultureInfo.InvariantCulture);
                                    isValid = true;
                                }
                                catch (FormatException)
                                {
                                    isValid = false;
                                }
                                catch (InvalidCastException)
                                {
                                    isValid = false;
                                }
                                catch (OverflowException)
                                {
                                    isValid = false;
                                }
                            }
                        }
                    }
                    break;
                default:
                    // Any XsdType value without a case here throws instead of returning false.
                    throw new ArgumentException("неизвестный TaxonomyReader.XsdType для метода TryGet");
            }

            return isValid;
        }
    }
}
