/*
 * Holds one dimension value on a fact: the dimension it belongs to, its raw text, its
 * qualified-name value and a covered flag.
 */
using System.Xml;

namespace XbrlConverter.Assertion.Instance
{
    /// <summary>
    /// Класс описывает измерение конкретного факта.
    /// </summary>
    public class FactItemDimension
    {
        public int             id;
        public UsedDimension   dimension;
        public string          originalValue;
        public XmlQualifiedName value;
        public bool            isCovered;

        public override string ToString()
        {
            return $"{dimension.originalName}  isCovered: {isCovered}";
        }
    }
}
