using System.Globalization;
using System.Xml;
using TaxonomyReader;
using XbrlTaxonomyNet;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Validates one fact of a loaded instance against its concept's type, typed as the program
    /// types cells (TableCellValue.ElType); each failed rule registers its own error and clears
    /// the result. Types the program does not know (NotFound) are not checked.
    /// </summary>
    [CheckInstanceStrategy]
    public class CheckFact : ICheckFact
    {
        public bool Check(Load.Instance.Fact fact, XbrlConverter.Instance.Context context, XbrlConverter.Instance.Unit unit, IXbrlDataLoaderSourceFileRelation fileRelation, IXbrlDataLoaderInformationProvider informationProvider)
        {
            bool result = true;
            string error = $"Ошибка при загрузке факта {fact.ElementName}, контекст = {fact.ContextRef}, значение = {fact.Value}: ";
            IConcept concept = informationProvider.Taxonomy.GetConceptByQname(new XmlQualifiedName(fact.ElementName, fact.ElementUri));
            XsdType elType = TableCellValue.GetLegacyElType(concept.Type);
            bool numeric = elType is XsdType.Monetary or XsdType.Decimal or XsdType.NonZeroDecimalItemType or XsdType.Integer or XsdType.Long or XsdType.NonNegativeInteger
                or XsdType.PositiveInteger or XsdType.Shares or XsdType.Percent or XsdType.Pure or XsdType.Double or XsdType.Float;

            // An empty value (a nil fact) has nothing to parse.
            if (!string.IsNullOrEmpty(fact.Value))
            {
                if (numeric && !double.TryParse(fact.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    informationProvider.RegisterError(error + $"Значение не является числом. Значение числового элемента (тип {concept.Type?.Name}) должно быть числом с точкой в качестве десятичного разделителя.", fileRelation);
                    result = false;
                }
                else if (elType is XsdType.Date or XsdType.DateTime && !System.DateTime.TryParse(fact.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    informationProvider.RegisterError(error + $"Значение не является датой. Значение элемента типа {concept.Type?.Name} должно быть датой в формате ГГГГ-ММ-ДД.", fileRelation);
                    result = false;
                }
                else if (elType == XsdType.Boolean && fact.Value.Trim() is not ("true" or "false" or "1" or "0"))
                {
                    informationProvider.RegisterError(error + $"Значение логического элемента (тип {concept.Type?.Name}) должно быть true, false, 1 или 0.", fileRelation);
                    result = false;
                }
            }

            if (numeric && unit == null)
            {
                informationProvider.RegisterError(error + "Отсутствует единица измерения. Атрибут unitRef должен быть объявлен для числовых элементов.", fileRelation);
                result = false;
            }
            else if (elType == XsdType.Monetary && (!unit.Measure.StartsWith("iso4217:") || unit.Measure.Contains('/')))
            {
                informationProvider.RegisterError(error + $"Единица измерения денежного элемента должна быть валютой ISO 4217 (iso4217:...), указана {unit.Measure}.", fileRelation);
                result = false;
            }

            if (!numeric && elType != XsdType.NotFound && unit != null)
            {
                informationProvider.RegisterError(error + $"Для нечислового элемента (тип {concept.Type?.Name}) единица измерения (unitRef = {fact.UnitRef}) не допускается.", fileRelation);
                result = false;
            }

            if (!numeric && elType != XsdType.NotFound && !string.IsNullOrEmpty(fact.Decimals))
            {
                informationProvider.RegisterError(error + $"Для нечислового элемента (тип {concept.Type?.Name}) атрибут decimals не допускается.", fileRelation);
                result = false;
            }

            return result;
        }
    }
}
