namespace XbrlConverter.Model
{
    /// <summary>
    /// Validates one unit of a loaded instance: its measure, held as written ("iso4217:RUB", a
    /// divide as "numerator/denominator"); each failed rule registers its own error and clears
    /// the result.
    /// </summary>
    [CheckInstanceStrategy]
    public class CheckUnit : ICheckUnit
    {
        public bool Check(Load.Instance.Unit unit, IXbrlDataLoaderSourceFileRelation fileRelation, IXbrlDataLoaderInformationProvider informationProvider)
        {
            bool result = true;
            string error = "Ошибка при проверке единицы измерения id = " + unit.Id + ": ";
            string[] parts = unit.Measure?.Split('/');
            if (string.IsNullOrWhiteSpace(unit.Measure))
            {
                informationProvider.RegisterError(error + "Отсутствует значение элемента measure. Единица измерения должна содержать непустой элемент measure.", fileRelation);
                result = false;
            }
            else if (parts.Length == 2 && (string.IsNullOrWhiteSpace(parts[0]) || string.IsNullOrWhiteSpace(parts[1])))
            {
                informationProvider.RegisterError(error + "Элемент divide должен содержать элементы unitNumerator и unitDenominator с непустыми элементами measure. Значение = " + unit.Measure, fileRelation);
                result = false;
            }
            else if (parts.Length == 2 && parts[0].Trim() == parts[1].Trim())
            {
                informationProvider.RegisterError(error + "Числитель и знаменатель элемента divide не должны совпадать. Значение = " + unit.Measure, fileRelation);
                result = false;
            }

            return result;
        }
    }
}
