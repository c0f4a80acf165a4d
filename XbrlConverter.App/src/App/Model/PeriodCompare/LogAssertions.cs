/*
 * Stores the results of checking assertions against a report as a list of
 * AssertionEvaluationResult, and provides the log's file location, label linking and XML saving.
 * LinkConceptLabels fills in readable labels from a taxonomy for every variable of every result.
 * SaveFormulaValidationLog is static and takes a plain list, so it can save a log without building
 * an instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Model;
using XbrlTaxonomyNet;

namespace XbrlConverter.App.Model.PeriodCompare
{
    public class LogAssertions : SerializableList<AssertionEvaluationResult>
    {
        public LogAssertions(List<AssertionEvaluationResult> list) : base(list)
        {

        }

        /// <summary>
        /// Возвращает стандартное имя для файла, в который сохраняется журнал проверки факты assertion
        /// </summary>
        /// <param name="package">упаковка</param>
        public static string GetStdLogFile(PackageModel package)
        {
            // Every package gets a log path with the same fixed file name inside its own folder,
            // so saving a second log for one package replaces the first.
            return Path.Combine(package.PathForPackage, "log.assertions.xml");
        }

        /// <summary>
        /// Добавление подписей концепций по их QName и роли ярлыка
        /// </summary>
        /// <param name="taxonomy">таксономия</param>
        public void LinkConceptLabels(ITaxonomyXBRL taxonomy)
        {
            // Only the variables are touched; results with no variables are left unchanged.
            foreach (var item in this)
            {
                foreach (var var in item.Variables)
                {
                    // A variable with a concept name is labelled from the concept itself, together
                    // with the concepts of its context axes. A variable with only a variable name
                    // is labelled through that name. A variable with neither is skipped.
                    if (var.Concept.ConceptName != null) //ветка смежной таксономии
                    {
                        LogUtilities.LinkConceptLabel(var.Concept, var.LabelRole, taxonomy);
                        LogUtilities.LinkContextConceptLabels(var.Context, taxonomy);
                    }
                    else if (var.VariableName != null) //по умолчанию
                    {
                        LogUtilities.LinkConceptLabel(var.VariableName, var.Concept, var.LabelRole, taxonomy);
                    }
                }
            }
        }

        /// <summary>
        /// Сохранение журнала проверки в xml
        /// </summary>
        public static void SaveFormulaValidationLog(string fileName, List<AssertionEvaluationResult> log)
        {
            // Only the empty string is rejected here. A null name passes this check and then fails
            // inside the try block, where it is wrapped like any other error.
            if (fileName == "")
            {
                throw new Exception("Не задано название файла, в который необходимо сохранить журнал проверки");
            }
            try
            {
                // One serializer for the element type is reused for every entry. Each entry is
                // written into its own "item" element under a single "list" root, so the
                // serializer's own root element ends up nested inside "item".
                XmlSerializer ser = new XmlSerializer(typeof(AssertionEvaluationResult));
                XmlWriter writer = XmlWriter.Create(fileName);
                writer.WriteStartDocument();
                writer.WriteStartElement("list");
                foreach (var item in log)
                {
                    writer.WriteStartElement("item");
                    ser.Serialize(writer, item);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }
            catch (Exception e)
            {
                // Every failure while creating or writing the file is rethrown as one exception
                // naming the file, with the original kept as the inner exception.
                throw new Exception("Ошибка сохранения журнала проверки в файл \"" + fileName + "\"", e);
            }
        }
    }
}
