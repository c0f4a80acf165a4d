using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TaxonomyReader.Controller
{
    /// <summary>
    /// Читает один файл схемы: пространства имён, импорты, типы ролей, ссылки на базы связей,
    /// элементы и именованные сложные типы. Импорты и базы связей загружает TaxonomyLoader.
    /// </summary>
    internal class XsdReader
    {
        private static readonly XNamespace Xs = "http://www.w3.org/2001/XMLSchema";
        private static readonly XNamespace Link = "http://www.xbrl.org/2003/linkbase";
        private static readonly XNamespace XLink = "http://www.w3.org/1999/xlink";
        private static readonly XNamespace Xbrli = "http://www.xbrl.org/2003/instance";
        private static readonly XNamespace Xbrldt = "http://xbrl.org/2005/xbrldt";

        /// <param name="schemaPath">Локальный путь к файлу схемы</param>
        /// <param name="actualPath">Путь или URL, по которому схема запрошена; от него считаются относительные ссылки импортов</param>
        public XsdBO ReadSchema(string schemaPath, string actualPath)
        {
            XElement root = XDocument.Load(schemaPath).Root;
            string xsdName = Path.GetFileName(schemaPath);

            XsdBO xsd = new XsdBO
            {
                TargetNamespace = (string)root.Attribute("targetNamespace"),
                Namespaces = new List<string>(),
                NamespacesDict = new SerializableDictionary<string, string>(),
                Imports = new List<ImportBO>(),
                RoleTypes = new List<RoleTypeBO>(),
                LinkbaseRefs = new List<LinkBaseRefBO>(),
                Elements = new List<ElementBO>(),
                ComplexTypes = new List<ComplexType>()
            };

            // Пространство имён по умолчанию хранится с ключом "xmlns"
            foreach (XAttribute ns in root.Attributes().Where(a => a.IsNamespaceDeclaration))
            {
                string prefix = ns.Name.Namespace == XNamespace.Xmlns ? ns.Name.LocalName : "xmlns";
                xsd.Namespaces.Add(prefix + ":" + ns.Value);
                xsd.NamespacesDict[prefix] = ns.Value;
            }

            foreach (XElement imp in root.Elements(Xs + "import"))
            {
                xsd.Imports.Add(new ImportBO
                {
                    Namespace = (string)imp.Attribute("namespace"),
                    SchemaLocation = (string)imp.Attribute("schemaLocation"),
                    ActualPath = actualPath
                });
            }

            foreach (XElement roleType in root.Descendants(Link + "roleType"))
            {
                RoleTypeBO role = new RoleTypeBO
                {
                    RoleUri = (string)roleType.Attribute("roleURI"),
                    Id = (string)roleType.Attribute("id"),
                    Definition = (string)roleType.Element(Link + "definition"),
                    LinkUsedOn = new List<LinkBaseType>()
                };
                // usedOn содержит QName расширенной ссылки, например link:presentationLink
                foreach (XElement usedOn in roleType.Elements(Link + "usedOn"))
                {
                    if (Enum.TryParse(usedOn.Value.Split(':').Last(), out LinkBaseType linkType))
                        role.LinkUsedOn.Add(linkType);
                }
                xsd.RoleTypes.Add(role);
            }

            // Вид базы связей определяется ролью linkbaseRef; ссылки без такой роли (формулы,
            // таблицы) не относятся ни к одному виду и пропускаются
            foreach (XElement linkbaseRef in root.Descendants(Link + "linkbaseRef"))
            {
                string role = (string)linkbaseRef.Attribute(XLink + "role");
                LinkBaseType[] linkTypes = Enum.GetValues<LinkBaseType>().Where(t => t.ToDescriptionString() == role).ToArray();
                if (linkTypes.Length == 0)
                    continue;

                Enum.TryParse((string)linkbaseRef.Attribute(XLink + "type"), out XLinkType xlinkType);
                xsd.LinkbaseRefs.Add(new LinkBaseRefBO
                {
                    Href = (string)linkbaseRef.Attribute(XLink + "href"),
                    ActualPath = actualPath,
                    LinkType = xlinkType,
                    LinkBaseType = linkTypes[0],
                    ArcRole = (ArcRole)((string)linkbaseRef.Attribute(XLink + "arcrole") ?? "").GetEnumValue(typeof(ArcRole))
                });
            }

            foreach (XElement complexType in root.Elements(Xs + "complexType").Where(t => t.Attribute("name") != null))
            {
                XElement derivation = complexType.Descendants().FirstOrDefault(d => d.Name == Xs + "restriction" || d.Name == Xs + "extension");
                xsd.ComplexTypes.Add(new ComplexType
                {
                    name = (string)complexType.Attribute("name"),
                    baseType = (string)derivation?.Attribute("base")
                });
            }

            foreach (XElement element in root.Elements(Xs + "element").Where(e => e.Attribute("name") != null))
            {
                ElementBO el = new ElementBO
                {
                    Name = (string)element.Attribute("name"),
                    Id = (string)element.Attribute("id"),
                    IsAbstract = (bool?)element.Attribute("abstract") ?? false,
                    Nillable = (bool?)element.Attribute("nillable") ?? false,
                    Type_str = (string)element.Attribute("type"),
                    TypedDomainRef = (string)element.Attribute(Xbrldt + "typedDomainRef"),
                    // enum:linkrole расширяемых перечислений
                    EnumRole = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "linkrole")?.Value
                };
                el.Href = xsdName + "#" + el.Id;

                // Тип xbrli разбирается по имени без префикса, как и в TaxonomyLoader
                if (el.Type_str != null && Enum.TryParse(el.Type_str.Replace("xbrli:", ""), out XsdType type))
                    el.Type = type;
                if (Enum.TryParse((string)element.Attribute(Xbrli + "periodType"), out XsdPeriodType periodType))
                    el.PeriodType = periodType;
                if (Enum.TryParse((string)element.Attribute(Xbrli + "balance"), out XsdBalance balance))
                    el.Balance = balance;
                string substitutionGroup = (string)element.Attribute("substitutionGroup");
                if (substitutionGroup != null && Enum.TryParse(substitutionGroup.Split(':').Last(), true, out XsdSubstitutionGroup group))
                    el.SubstitutionGroup = group;

                // Ограничения (restriction, pattern, length) берутся из именованного типа этой схемы
                // или из типа, описанного внутри элемента
                string typeName = el.Type_str?.Split(':').Last();
                XElement typeDefinition = root.Elements().FirstOrDefault(t => (t.Name == Xs + "simpleType" || t.Name == Xs + "complexType") && (string)t.Attribute("name") == typeName);
                TaxonomyLoader.GetTypeAttributesForElement(el, typeDefinition != null ? typeDefinition.Elements() : element.Elements());

                xsd.Elements.Add(el);
            }

            return xsd;
        }
    }
}
