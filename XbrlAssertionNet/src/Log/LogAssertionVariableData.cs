/*
 * Logged fact details extended with the qualified name and plain name of the assertion variable
 * bound to the fact; every other value goes unchanged to the LogFactInfo base.
 */
using System.Xml;

namespace XbrlAssertionNet.Log
{
    public class LogAssertionVariableData : LogFactInfo 
    {
        private XmlQualifiedName variableQName;
        private string variableName;


        public LogAssertionVariableData(XmlQualifiedName variableQName, string variableName, LogConceptData concept, LogContextData context, string value, string labelRole, string unitName) : base(concept, context, value, labelRole, unitName)
        {
            this.variableQName = variableQName;
            this.variableName = variableName;
        }

        public XmlQualifiedName VariableQName { get { return variableQName; } }
        public string VariableName { get { return variableName; } }

    }
}
