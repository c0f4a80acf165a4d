/*
 * Exception that carries the name of the fact variable whose value could not be found, alongside
 * the message.
 */
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula {
     public class FactVariableValueNotFound : XbrlException {
        public string FactVariableName { get; private set; }

        public FactVariableValueNotFound(string message, string variableName) : base(message) {
            this.FactVariableName = variableName;
        }
    }
}
