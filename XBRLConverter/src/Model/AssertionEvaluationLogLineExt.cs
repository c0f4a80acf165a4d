/*
 * Adds two lists to each of the existence and evaluation assertion log line types: tree view items
 * and taxonomy messages. Both lists are marked XmlIgnore, so XML serialization of these log lines
 * writes and reads only the inherited data.
 */
using XBRLConverter.Assertion.Utilities;
using System.Xml.Serialization;
using TaxonomyReaderApp;

namespace XBRLConverter.Model
{
    public class ExistenceAssertionEvaluationLogLineExt : ExistenceAssertionEvaluationLogLine
    {
        [XmlIgnore]
        public System.Collections.Generic.List<TreeViewItem> Nodes { get; set; }

        [XmlIgnore]
        public System.Collections.Generic.List<TaxonomyMessage> Messages { get; set; }
    }

    public class EvaluationAssertionEvaluationLogLineExt : EvaluationAssertionEvaluationLogLine
    {
        [XmlIgnore]
        public System.Collections.Generic.List<TreeViewItem> Nodes { get; set; }

        [XmlIgnore]
        public System.Collections.Generic.List<TaxonomyMessage> Messages { get; set; }
    }
}
