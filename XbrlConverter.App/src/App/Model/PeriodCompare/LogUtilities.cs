using System.Linq;
using System.Xml;
using XbrlConverter.Assertion.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Utilities;

namespace XbrlConverter.App.Model.PeriodCompare
{
    /// <summary>
    /// Puts the taxonomy's labels on the concepts of a log row.
    /// </summary>
    public static class LogUtilities
    {
        private const string StandardLabelRole = "http://www.xbrl.org/2003/role/label";

        /// <summary>
        /// The label of the given role, else the standard label; the concept keeps its label when
        /// the taxonomy has neither.
        /// </summary>
        public static void LinkConceptLabel(LogConceptData concept, string labelRole, ITaxonomyXBRL taxonomy)
        {
            if (concept?.ConceptName == null)
            {
                return;
            }
            var label = GetLabel(new XmlQualifiedName(concept.ConceptName, concept.ConceptNamespace), labelRole ?? StandardLabelRole, taxonomy);
            if (label != null)
            {
                concept.Label = label;
            }
        }

        /// <summary>
        /// A variable without a concept (a name of an existence assertion's concept name filter): the
        /// label of the concept its prefixed name gives, found as above.
        /// </summary>
        public static void LinkConceptLabel(string variableName, LogConceptData concept, string labelRole, ITaxonomyXBRL taxonomy)
        {
            string ns = taxonomy.NamespaceManager.LookupNamespace(variableName.GetPrefix()) ?? string.Empty;
            var label = GetLabel(new XmlQualifiedName(variableName.GetLocalName(), ns), labelRole ?? StandardLabelRole, taxonomy);
            if (label != null)
            {
                concept.Label = label;
            }
        }

        /// <summary>
        /// Labels the dimensions of the context and, for explicit ones, their members.
        /// </summary>
        public static void LinkContextConceptLabels(LogContextData context, ITaxonomyXBRL taxonomy)
        {
            foreach (var axis in context.ContextAxis)
            {
                LinkConceptLabel(axis.AxisConcept, StandardLabelRole, taxonomy);
                if (axis.AxisType == "explicitMember")
                {
                    LinkConceptLabel(axis.AxisCoordinate, StandardLabelRole, taxonomy);
                }
            }
        }

        private static string GetLabel(XmlQualifiedName qname, string labelRole, ITaxonomyXBRL taxonomy)
        {
            IConcept concept = taxonomy.GetConceptByQname(qname);
            if (concept == null)
            {
                return null;
            }
            return taxonomy.GetConceptLabelByHref(concept.href, "ru", labelRole)?.FirstOrDefault()
                   ?? taxonomy.GetConceptLabelByHref(concept.href, "ru", StandardLabelRole)?.FirstOrDefault();
        }
    }

    /// <summary>
    /// Column headers of the period comparison log.
    /// </summary>
    public static class LogTableHeaderManager
    {
        public const string VariableLabelHeader = "Название показателя";
        public const string ReportPeriodHeader = "Отчётный период";
        public const string ContextDescriptionHeader = "Аналитика";
        public const string ReportPeriodValueHeader = "Значение за отчётный период";
        public const string TableHeader = "Таблицы";
    }
}
