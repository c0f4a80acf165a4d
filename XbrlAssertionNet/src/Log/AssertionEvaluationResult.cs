/*
 * Holds the logged outcome of evaluating one existence or value assertion: its kind, id, test
 * expression, result, messages, severity and bound variables. It is either seeded from an
 * assertion before evaluation or built in full from known values. Its properties are read-only,
 * but the two lists are returned as the stored instances, so changes made through them are seen by
 * every holder.
 */
using System;
using System.Collections.Generic;

namespace XbrlAssertionNet.Log
{
    public class AssertionEvaluationResult
    {
        private AssertionTypeEnum assertionType;
        private String variableSetAssertionId;
        private String test;
        private EvaluationResultEnum evaluationResult;
        private List<TaxonomyMessage> messages;
        private List<LogAssertionVariableData> variables = new List<LogAssertionVariableData>();
        private SeverityEnum severityId;

        /// <summary>
        /// Starts in NOT_EVALUATED with an empty variable list, null messages and the default
        /// severity OK. An assertion that is neither existence nor value keeps assertionType at its
        /// default EXISTENCE_ASSERTION and test at null. The argument must not be null, since its
        /// Id is read first.
        /// </summary>
        public AssertionEvaluationResult(VariableSetAssertion variableSetAssertion) 
        {
            evaluationResult = EvaluationResultEnum.NOT_EVALUATED;
            variableSetAssertionId = variableSetAssertion.Id;
            if (variableSetAssertion is ExistenceAssertion)
            {
                assertionType = AssertionTypeEnum.EXISTENCE_ASSERTION;
                test = ((ExistenceAssertion)variableSetAssertion).Test;
            }
            else if(variableSetAssertion is ValueAssertion)
            {
                assertionType = AssertionTypeEnum.VALUE_ASSERTION;
                test = ((ValueAssertion)variableSetAssertion).Test;
            }
        }

        /// <summary>
        /// Stores every argument as given and replaces the initial empty variable list, so a null
        /// variables argument leaves Variables null.
        /// </summary>
        public AssertionEvaluationResult(AssertionTypeEnum assertionType, string variableSetAssertionId, string test, 
            EvaluationResultEnum evaluationResult, List<TaxonomyMessage> messages, SeverityEnum severityId,
            List<LogAssertionVariableData> variables)
        {
            this.assertionType = assertionType;
            this.variableSetAssertionId = variableSetAssertionId;
            this.test = test;
            this.evaluationResult = evaluationResult;
            this.messages = messages;
            this.severityId = severityId;
            this.variables = variables;
        }

        public AssertionTypeEnum AssertionType
        {
            get { return assertionType; }
        }

        public String VariableSetAssertionId
        {
            get { return variableSetAssertionId; }
        }

        public String Test
        {
            get { return test; }
        }

        public IList<TaxonomyMessage> Messages
        {
            get { return messages; }
        }

        public SeverityEnum SeverityId
        {
            get { return severityId; }
        }

        public IList<LogAssertionVariableData> Variables
        {
            get { return variables; }
        }

        public EvaluationResultEnum EvaluationResult
        {
            get { return evaluationResult; }
        }
    }
}
