/*
 * Checks the first schemaRef of a loaded instance against the reference rules and against the
 * entry point that the information provider expects. Every check runs on its own, so one instance
 * can register several errors, all attached to the same source relation. When no schemaRef exists,
 * the attribute checks are skipped because each one first tests simpleType for null.
 */
using XbrlConverter.Model.Load.Instance;
using System.Linq;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Checks the schemaRef of an instance; only the first schemaRef element is inspected.
    /// </summary>
    [CheckInstanceStrategy]
    public class CheckInstance : ICheckInstance
    {
        /// <summary>
        /// Always returns true; the result of these checks is carried only by the registered
        /// errors.
        /// </summary>
        public bool Check(XbrlInstance instance, IXbrlDataLoaderSource source, IXbrlDataLoaderInformationProvider informationProvider)
        {
            // Every error below is attached to this one relation for the schemaRef object,
            // whichever attribute failed.
            IXbrlDataLoaderSourceFileRelation sourceFileRelation = source.GetSourceFileRelation(new XbrlSourceObjectInstance("schemaRef"));
            SimpleType simpleType = null;
            if (instance.SchemaRef != null)
            {
                simpleType = instance.SchemaRef.FirstOrDefault();
            }

            if (simpleType == null)
            {
                informationProvider.RegisterError("Каждый отчет XBRL должен содержать, как минимум, один элемент <schemaRef>", sourceFileRelation);
            }

            if (simpleType != null && (simpleType.Type == null || string.IsNullOrEmpty(simpleType.Type) || !"simple".Equals(simpleType.Type)))
            {
                informationProvider.RegisterError("Атрибут xlink:type должен быть объявлен и должен иметь фиксированное содержимое \"simple\"", sourceFileRelation);
            }

            if (simpleType != null && (simpleType.Href == null || string.IsNullOrEmpty(simpleType.Href)))
            {
                informationProvider.RegisterError("Элемент <schemaRef> должен иметь атрибут xlink:href", sourceFileRelation);
            }

            if (simpleType != null && !string.IsNullOrEmpty(simpleType.Href) && (!simpleType.Href.StartsWith("http://") || !simpleType.Href.StartsWith("http://www.cbr.ru/xbrl")))
            {
                if (string.IsNullOrEmpty(instance.XmlBase))
                {
                    informationProvider.RegisterError("Атрибут xlink:href должен быть URI", sourceFileRelation);
                }
                else if (!instance.XmlBase.StartsWith("http://") && !instance.XmlBase.StartsWith("http://www.cbr.ru/xbrl"))
                {
                    informationProvider.RegisterError("Если URI является относительной ссылкой, его абсолютная версия должна быть определена до его использования (с учетом спецификации XML Base) ", sourceFileRelation);
                }
            }

            if (simpleType != null && !string.IsNullOrEmpty(simpleType.Href) && !simpleType.Href.StartsWith("http://") && (string.IsNullOrEmpty(instance.XmlBase) || instance.XmlBase?.StartsWith("http://") != true || (simpleType.Href?.StartsWith("http://www.cbr.ru/xbrl") ?? true)))
            {
                informationProvider.RegisterError("Если URI является относительной ссылкой, его абсолютная версия должна быть определена до его использования (с учетом спецификации XML Base) ", sourceFileRelation);
            }

            // Reported separately from the missing-schemaRef error above, so an instance without
            // schemaRef gets both messages.
            if (instance.SchemaRef == null || instance.SchemaRef.Count < 1 || instance.SchemaRef.FirstOrDefault()?.Href?.Equals(informationProvider.TargetSchemaReferenceHref) != true)
            {
                informationProvider.RegisterError("Атрибут SchemaReference загружаемого файла не совпадает с точкой входа пакета.", sourceFileRelation);
            }

            // The match is case-sensitive, so "a.XSD" is reported as not pointing to a schema.
            if (simpleType != null && !string.IsNullOrEmpty(simpleType.Href) && !simpleType.Href.EndsWith(".xsd"))
            {
                informationProvider.RegisterError("URI атрибута xlink:href должен указывать на XML схему", sourceFileRelation);
            }

            return true;
        }
    }
}
