/*
 * Rewrites the XPath value-comparison keywords eq, ne, lt, gt, le and ge into =, !=, <, >, <= and
 * >=. The constructor pairs the two arrays by index into one compiled regex and replacement per
 * keyword, and Check applies each pair in turn.
 */
using XBRLConverter.Assertion.Expression;

namespace XBRLConverter.Assertion.Expression {
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    internal sealed class SelectorExpressionChecker {
        /// <summary>
        /// After formatting, a keyword matches only between a preceding }, comma, backslash,
        /// whitespace or ) and a following {, comma, backslash, whitespace, ( or $. Both neighbours
        /// are captured and put back, so "$a eq $b" becomes "$a = $b" while "equal" is untouched.
        /// </summary>
        private const string PATTERN_COMPARISON_TEMPLATE = "(?<before>[\\}},\\\\,\\s,\\)]){0}(?<after>[\\{{,\\\\,\\s,\\(,\\$])";
        private const string PATTERN_REPLACEMENT_TEMPLATE = "${{before}}{0}${{after}}";
        private readonly string[] charOperators = new string[] { "eq", "ne", "lt", "gt", "le", "ge" };
        private readonly string[] operators = new string[] { "=", "!=", "<", ">", "<=", ">=" };
        private readonly Dictionary<string, Tuple<Regex, string>> _patternCols = new Dictionary<string, Tuple<Regex, string>>();

        internal SelectorExpressionChecker() {
            var pattern = string.Empty;
            var replacement = string.Empty;
            Tuple<Regex, string> cols = null;
            for (int i = 0; i < charOperators.Length; i++) {
                pattern = string.Format(PATTERN_COMPARISON_TEMPLATE, charOperators[i]);
                replacement = string.Format(PATTERN_REPLACEMENT_TEMPLATE, operators[i]);
                cols = new Tuple<Regex, string>(new Regex(pattern, RegexOptions.Compiled), replacement);
                _patternCols.Add(charOperators[i], cols);
            }
        }

        internal string Check(string expression) {
            string newExpression = expression;
            Tuple<Regex, string> cols = null;
            foreach (var col in _patternCols.Keys) {
                cols = _patternCols[col];
                if (cols.Item1.IsMatch(expression)) {
                    newExpression = cols.Item1.Replace(newExpression, cols.Item2);
                }
            }
            return newExpression;
        }
    }
}
