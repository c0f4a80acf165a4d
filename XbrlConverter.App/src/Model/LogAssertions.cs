/*
 * Holds assertion evaluation results as a serializable list. It can attach taxonomy labels to each
 * result's variables and offers static helpers for the standard log path and for writing a result
 * list to XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;
using XbrlTaxonomyNet;

namespace XbrlConverter.Model
{
    public class LogAssertions : SerializableList<AssertionEvaluationResult>
    {
        public LogAssertions(List<AssertionEvaluationResult> list) : base(list)
        {
            
        }

        /// <summary>
        /// The log always sits in the package folder under a fixed file name.
        /// </summary>
        public static string GetStdLogFile(PackageModel package)
        {
            var logFile = Path.Combine(package.PathForPackage, "log.assertions.xml");
            return logFile;
        }

        public void LinkConceptLabels(ITaxonomyXBRL taxonomy)
        {
            foreach (var assertion in this)
            {
                // The explicit element type casts each variable, so a variable of another type
                // throws during the loop.
                foreach (LogAssertionVariableData variable in assertion.Variables)
                {
                    // Variables with a concept name get labels for both the concept and its
                    // context; otherwise the variable name is used if present, and variables with
                    // neither are left as they are.
                    if (variable.Concept.ConceptName != null)
                    {
                        LogUtilities.LinkConceptLabel(variable.Concept, variable.LabelRole, taxonomy);
                        LogUtilities.LinkContextConceptLabels(variable.Context, taxonomy);
                    }
                    else
                    {
                        if (variable.VariableName != null)
                            LogUtilities.LinkConceptLabel(variable.VariableName, variable.Concept, variable.LabelRole, taxonomy);
                    }
                }
            }
        }

        public static void SaveFormulaValidationLog(string fileName, List<AssertionEvaluationResult> log)
        {
            // Only the empty string is rejected here; a null name reaches XmlWriter.Create, which
            // throws, and that error is wrapped below.
            if (fileName == "")
            {
                throw new Exception($"Не задано название файла, в который необходимо сохранить журнал проверки");
            }

            try
            {
                var serializer = new XmlSerializer(typeof(AssertionEvaluationResult));
                var writer = XmlWriter.Create(fileName);

                writer.WriteStartDocument();
                // Each result is serialized in its own item element under a single list root.
                writer.WriteStartElement("list");
                foreach (var assertion in log)
                {
                    writer.WriteStartElement("item");
                    serializer.Serialize(writer, assertion);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Close();
            }
            catch (Exception ex)
            {
                // Every failure is rethrown with the file name, keeping the original exception as
                // the inner one.
                throw new Exception($"Ошибка сохранения журнала проверки в файл \"{fileName}\"", ex);
            }
        }
    }
}
