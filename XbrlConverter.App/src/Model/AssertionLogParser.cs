/*
 * Converts assertion evaluation results from the XbrlAssertionNet log into AssertionLogEntry rows,
 * one entry per result, in input order. Each entry gets a mapped evaluation result and severity
 * with display text, and a list of messages tagged by XBRL message role. It also gets a chosen
 * headline Message and one AssertionLogDetail per variable. Each detail's concept, period and
 * dimension descriptions are resolved through the data service's taxonomy. The IDataService and
 * MainViewModel are handed to every detail created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlAssertionNet.Log;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    public class AssertionLogParser
    {
        public static List<AssertionLogEntry> Parse(IList<AssertionEvaluationResult> evaluationResults, IDataService data, MainViewModel mvm)
        {
            List<AssertionLogEntry> result = new List<AssertionLogEntry>();
            // A null input yields an empty list, never null.
            if (evaluationResults == null)
            {
                return result;
            }

            foreach (AssertionEvaluationResult log in evaluationResults)
            {
                List<AssertionLogDetail> logDetails = new List<AssertionLogDetail>();
                List<AssertionLogMessage> logMessages = new List<AssertionLogMessage>();
                // The entry holds references to both lists, so messages and details added further
                // down appear in it without being assigned again.
                AssertionLogEntry logEntry = new AssertionLogEntry {
                    Details = logDetails,
                    Messages = logMessages
                };

                logEntry.AssertionId = log.VariableSetAssertionId;
                // Any result other than Satisfied or NotSatsified is reported as NotEvaluated with
                // its own display text.
                if (log.EvaluationResult == XbrlAssertionNet.Log.EvaluationResultEnum.Satisfied)
                {
                    logEntry.EvaluationResult = Enums.EvaluationResultEnum.Satisfied;
                    logEntry.EvaluationResultText = "True";
                }
                else if (log.EvaluationResult == XbrlAssertionNet.Log.EvaluationResultEnum.NotSatsified)
                {
                    logEntry.EvaluationResult = Enums.EvaluationResultEnum.NotSatsified;
                    logEntry.EvaluationResultText = "False";
                }
                else
                {
                    logEntry.EvaluationResult = Enums.EvaluationResultEnum.NotEvaluated;
                    logEntry.EvaluationResultText = "Не вычислено";
                }

                // Enum.Parse matches the text of SeverityId against the MessageSeverityEnum names
                // or a numeric value. Text that matches neither throws ArgumentException, which
                // ends the whole parse.
                logEntry.MessageSeverity = (MessageSeverityEnum) Enum.Parse(typeof(MessageSeverityEnum), log.SeverityId.ToString());
                switch (logEntry.MessageSeverity)
                {
                    case MessageSeverityEnum.ERROR:
                        logEntry.MessageSeverityText = "Ошибка";
                        break;

                    case MessageSeverityEnum.WARNING:
                        logEntry.MessageSeverityText = "Предупреждение";
                        break;

                    // Severities other than ERROR and WARNING show the raw SeverityId text instead
                    // of a translated label.
                    default:
                        logEntry.MessageSeverityText = log.SeverityId.ToString();
                        break;
                }

                logEntry.Test = log.Test;
                foreach (TaxonomyMessage msg in log.Messages)
                {
                    AssertionLogMessage logMsg = new AssertionLogMessage {
                        AssertionId = log.VariableSetAssertionId,
                        Message = msg.TaxonomyMessageString
                    };

                    // A role URI outside these three standard XBRL message roles leaves Role and
                    // RoleName at their defaults, but the message is still added to the list.
                    switch (msg.MessageRoleString)
                    {
                        case "http://www.xbrl.org/2010/role/message":
                            logMsg.Role = MessageRoleEnum.message;
                            logMsg.RoleName = "Сообщения об ошибке";
                            break;

                        case "http://www.xbrl.org/2010/role/terseMessage":
                            logMsg.Role = MessageRoleEnum.terseMessage;
                            logMsg.RoleName = "Технические сообщения";
                            break;

                        case "http://www.xbrl.org/2010/role/verboseMessage":
                            logMsg.Role = MessageRoleEnum.verboseMessage;
                            logMsg.RoleName = "Полные сообщения";
                            break;
                    }

                    logMsg.Lang = msg.Lang;
                    // When several messages carry the message role, the last one becomes the
                    // entry's Message.
                    if (logMsg.Role == MessageRoleEnum.message)
                    {
                        logEntry.Message = logMsg;
                    }

                    logMessages.Add(logMsg);
                }

                // Without a message-role entry, the first message of any role is used. With no
                // messages at all, Message stays null.
                if (logEntry.Message == null)
                {
                    logEntry.Message = logMessages.FirstOrDefault();
                }

                foreach (LogAssertionVariableData variable in log.Variables)
                {
                    AssertionLogDetail logDetail = new AssertionLogDetail(data, mvm);
                    logDetail.AssertionId = log.VariableSetAssertionId;
                    logDetail.VariableName = variable.VariableName;
                    logDetail.Value = variable.Value;
                    logDetail.LogConcept = variable.Concept;
                    logDetail.LogContext = variable.Context;
                    // A missing concept or context gives empty strings rather than null for the
                    // name, period and breakdown columns.
                    logDetail.ConceptName = variable.Concept?.GetBestDescription(data.TaxonomyInfo.Taxonomy) ?? "";
                    logDetail.Period = variable.Context?.GetPeriodDescription() ?? "";
                    logDetail.AnaliticalBreakdown = variable.Context?.GetDimensionsDescription() ?? "";
                    logDetail.UnitName = variable.UnitName;
                    logDetails.Add(logDetail);
                }

                result.Add(logEntry);
            }

            return result;
        }
    }
}
