/*
 * Carries the logged view of one fact: its concept, context, value text, label role and unit name.
 * All are stored exactly as passed, nulls included, and exposed without setters;
 * LogAssertionVariableData adds the variable's identity.
 */
using System;

namespace XbrlAssertionNet.Log
{
    public class LogFactInfo
    {
        private LogConceptData concept;
        private LogContextData context;
        private string value;
        private string labelRole;
        private string unitName;

        public LogFactInfo(LogConceptData concept, LogContextData context, String value, String labelRole, String unitName)
        {
            this.concept = concept;
            this.context = context;
            this.value = value;
            this.labelRole = labelRole;
            this.unitName = unitName;
        }

        public LogConceptData Concept { get { return concept; } }
        public LogContextData Context { get { return context; } }
        public String Value { get { return value; } }
        public String LabelRole { get { return labelRole; } }
        public string UnitName { get { return unitName; } }
    }
}
