/*
 * Captures what a formula linkbase resource or arc carries: element name, label, role, serialized
 * XML, link role, source file name and path, plus the type and id attributes. GetSelector compiles
 * XPath expressions with Saxon after InsertXsdate rewrites max and min calls over period date
 * elements. It also retries one known concept-label typing error under a renamed function.
 */
using log4net;
using Saxon.Api;
using System;
using System.Xml.Linq;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula
{
    public class FormulaResource
    {
        /// <summary>
        /// _genLink holds the extended link role as text, and _fileName and _pathFile the
        /// containing document; both constructors overwrite the empty default path.
        /// </summary>
        protected String _genLink;
        protected String _fileName;
        protected String _pathFile = "";
        protected Resource _resource;

        public string ResourceName { get; set; }
        public string Id { get; set; }
        public string Type { get; set; }
        public string Label { get; set; }
        public string Role { get; set; }

        private string resourceXElement;
        public string ResourceXElement
        {
            get => resourceXElement;
            set => resourceXElement = value;
        }

        public string PathFile
        {
            get
            {
                return _pathFile;
            }
        }


        /// <summary>
        /// The optional label overrides the resource's own label. ResourceXElement keeps the
        /// element as serialized text, while _resource keeps the original object.
        /// </summary>
        public FormulaResource (Resource resource, string label = null)
        {
            ResourceName = resource.ResourceXElement.Name.LocalName;
            Label = label ?? resource.Label;
            Role = resource.Role;
            resourceXElement = resource.ResourceXElement.ToString();

            _genLink = resource.ExtendedLinkParent.ExtendedLinkRole.ToString();
            _fileName = resource.ExtendedLinkParent.ParentDocument.FileName;
            _pathFile = resource.ExtendedLinkParent.ParentDocument.PathFile;
            _resource = resource;
            // Type and Id are matched by local name, so the prefix does not matter (for example,
            // xlink:type fills Type). Both stay null when the attribute is absent.
            foreach (XAttribute attr in resource.ResourceXElement.Attributes())
            {
                if (attr.Name.LocalName.Equals("type"))
                {
                    Type = attr.Value;
                }
                else if (attr.Name.LocalName.Equals("id"))
                {
                    Id = attr.Value;
                }
            }
        }

        /// <summary>
        /// Only the link role, file name, path and the arc element's type and id are filled;
        /// ResourceName, Label, Role, ResourceXElement and _resource stay null.
        /// </summary>
        public FormulaResource (Arc arc)
        {
            _genLink = arc.ExtendedLinkParent.ExtendedLinkRole.ToString();
            _fileName = arc.ExtendedLinkParent.ParentDocument.FileName;
            _pathFile = arc.ExtendedLinkParent.ParentDocument.PathFile;

            foreach (XAttribute attr in arc.ArcElement.Attributes())
            {
                if (attr.Name.LocalName.Equals("type"))
                {
                    Type = attr.Value;
                }
                else if (attr.Name.LocalName.Equals("id"))
                {
                    Id = attr.Value;
                }
            }
        }

        /// <summary>
        /// Returns the DTS's shared Saxon processor rather than creating a new one.
        /// </summary>
        protected Processor CreateProcessorInstance(DTS dts)
        {
            return dts.DtsProcessor;
        }

        /// <summary>
        /// The rewrite happens before compiling and is assigned back to expression, so the retry
        /// below also uses the rewritten text.
        /// </summary>
        public static XPathSelector GetSelector (String expression, XPathCompiler compiler)
        {
            XPathSelector selector = null;
            try
            {
                expression = InsertXsdate(expression);
                selector = compiler.Compile(expression.CheckSelectorExpression()).Load();
            }
            catch (Exception ex)
            {
                // Only this one Saxon error is recovered: every concept-label is renamed to
                // concept-label-string and compilation is retried once. Any other error, or a
                // failure of the retry, propagates to the caller.
                if (ex.Message.StartsWith("An untyped atomic value cannot be converted to a QName or NOTATION as required for the first argument of concept-label()"))
                {
                    selector = compiler.Compile(expression.Replace("concept-label", "concept-label-string").CheckSelectorExpression()).Load();
                }
                else
                {
                    throw;
                }
            }
            return selector;
        }
        /// <summary>
        /// Данный метод добавляет в выражение функцию xs:date, 
        /// чтобы не выдавалась ошибка Saxon, 
        /// в случае работы с xs:Timespan. https://knowledge.xbrl.org/question/2492
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        private static string InsertXsdate (string expression)
        {
            // Appends xs:date(.) to the argument of each max or min call that mentions
            // xbrli:instant, xbrli:startDate or xbrli:endDate; for example, max($c/xbrli:endDate)
            // becomes max($c/xbrli:endDate/xs:date(.)).
            string[] functionNames = { "max", "min" };
            string[] checkedNames = { "xbrli:instant", "xbrli:startDate", "xbrli:endDate" };

            var matchedString = false;
            foreach (var functionName in functionNames)
            {
                // A plain substring pre-check: if neither name appears anywhere, the expression is
                // returned unchanged.
                matchedString = expression.Contains(functionName);
                if (matchedString)
                    break;
            }

            if (matchedString)
            {
                int i = 0;
                while (i < expression.Length)
                {
                    int foundIndex = expression.IndexOf(functionNames[0], i);
                    string foundFunctionName = functionNames[0];
                    for (int nameIndex = 1; nameIndex < functionNames.Length; nameIndex++)
                    {
                        int currentFoundIndex = expression.IndexOf(functionNames[nameIndex], i);
                        if (currentFoundIndex != -1 && (foundIndex == -1 || currentFoundIndex < foundIndex))
                        {
                            foundIndex = currentFoundIndex;
                            foundFunctionName = functionNames[nameIndex];
                        }
                    }
                    if (foundIndex == -1)
                    {
                        i = expression.Length;
                    }
                    else
                    {
                        // i now points just past the name. The bracket scan stops at the first
                        // position where depth is zero, so a name not directly followed by '('
                        // ends at i and is skipped, as is an unbalanced call.
                        i = foundIndex + foundFunctionName.Length;
                        int maxMinFunctionEndposition = i;
                        int bracketcount = 0;
                        for (int charPos = i; charPos < expression.Length; charPos++)
                        {
                            if (expression[charPos] == '(')
                            {
                                bracketcount++;
                            }
                            else if (expression[charPos] == ')')
                            {
                                bracketcount--;
                            }
                            if (bracketcount == 0)
                            {
                                maxMinFunctionEndposition = charPos;
                                break;
                            }
                        }

                        if (maxMinFunctionEndposition == i)
                            continue;

                        int insertPos = maxMinFunctionEndposition;
                        for (int charPos = maxMinFunctionEndposition; charPos > i; charPos--)
                        {
                            if (expression[charPos] != ' ')
                                break;

                            insertPos--;
                        }
                        string checkdate = "/xs:date(.)";
                        // Skips an argument that already ends in /xs:date(.), so a second rewrite
                        // adds no second cast. Requiring insertPos above 11 keeps the 11-character
                        // lookback inside the string.
                        if (insertPos > 11 && expression.Substring(insertPos - checkdate.Length, checkdate.Length) == checkdate)
                        {
                            i = maxMinFunctionEndposition;
                            continue;
                        }

                        string coreFunctionString = expression.Substring(i + 1, maxMinFunctionEndposition - i - 1);
                        bool expressionContainValidname = false;
                        foreach (string checkname in checkedNames)
                        {
                            if (coreFunctionString.Contains(checkname))
                            {
                                expressionContainValidname = true;
                                break;
                            }
                        }

                        // On a match, the cast goes before the closing bracket and scanning
                        // resumes at that bracket, so calls nested in this argument are left
                        // alone. Without a match, scanning continues just past the name and
                        // reaches the nested calls.
                        if (expressionContainValidname)
                        {
                            expression = expression.Insert(maxMinFunctionEndposition, checkdate);
                            i = maxMinFunctionEndposition + checkdate.Length;
                        }
                    }
                }
            }
            return expression;
        }
    }
}
