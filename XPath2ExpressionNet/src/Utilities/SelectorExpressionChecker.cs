/*
 * Rewrites XPath2 word comparison operators (eq, ne, lt, gt, le, ge) in a selector expression into
 * their symbol forms (=, !=, <, >, <=, >=). The constructor builds one compiled regex and
 * replacement string per operator, and Check then runs each of them over the expression in turn.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace XPath2ExpressionNet.Utilities
{
    /// <summary>
    /// セレクター式の正当性をチェックするクラスです。
    /// </summary>
    internal sealed class SelectorExpressionChecker
    {
        #region 定数

        /// <summary>
        /// 比較演算子XPath2式のイベント パターン テンプレート。
        /// </summary>
        /// <remarks>
        /// (?&lt;before&gt;[\},\\,\s,\)])比較演算子(?&lt;after&gt;[\{,\\,\s,\(,\$])
        /// のようなパターンを出力します。
        /// </remarks>
        private const string PATTERN_COMPARISON_TEMPLATE = @"(?<before>[\}},\\,\s,\)]){0}(?<after>[\{{,\\,\s,\(,\$])";

        /// <summary>
        /// 比較演算子XPath2式のイベント 置換 テンプレート。
        /// </summary>
        private const string PATTERN_REPLACEMENT_TEMPLATE = @"${{before}}{0}${{after}}";

        #endregion

        #region フィールド

        /// <summary>
        /// 比較演算子(XPath2)
        /// </summary>
        private readonly string[] charOperators =
        {
            "eq", "ne", "lt", "gt", "le", "ge"
        };

        /// <summary>
        /// 比較演算子
        /// </summary>
        private readonly string[] operators =
        {
            "=", "!=", "<", ">", "<=", ">="
        };

        /// <summary>
        /// XPath2の比較演算子を検索するパターン。
        /// </summary>
        private readonly Dictionary<string, System.Tuple<Regex, string>> _patternCols =
            new Dictionary<string, System.Tuple<Regex, string>>();

        #endregion

        #region コンストラクタ

        /// <summary>
        /// 新しいインスタンスを初期化します。
        /// </summary>
        internal SelectorExpressionChecker()
        {
            Regex regex = null;
            string pattern = string.Empty;
            string replacement = string.Empty;
            Tuple<Regex, string> tmp = null;

            // The two operator arrays are paired by index, so operators must be at least as long
            // as charOperators and keep the same order. A repeated key would make Add throw.
            for (int i = 0; i < charOperators.Length; i++)
            {
                // After formatting, doubled braces become single ones. The commas inside the
                // character classes are literal, so the text before the operator may be '}', ',',
                // '\', whitespace or ')'.
                pattern = string.Format(SelectorExpressionChecker.PATTERN_COMPARISON_TEMPLATE, charOperators[i]);
                // Yields "${before}=${after}" for "eq", which keeps the delimiter captured on each
                // side.
                replacement = string.Format(SelectorExpressionChecker.PATTERN_REPLACEMENT_TEMPLATE, operators[i]);
                regex = new Regex(pattern, RegexOptions.Compiled);
                tmp = new Tuple<Regex, string>(regex, replacement);
                _patternCols.Add(charOperators[i], tmp);
            }
        }
        #endregion

        internal string Check(string expression)
        {
            string result = expression;
            Tuple<Regex, string> regex = null;

            foreach (string key in _patternCols.Keys)
            {
                regex = _patternCols[key];

                // The match test uses the original input while the replacement builds on result.
                // For example, "$a eq $b" becomes "$a = $b".
                if (regex.Item1.IsMatch(expression))
                    result = regex.Item1.Replace(result, regex.Item2);
            }

            // Input with no word operators comes back unchanged.
            return result;
        }

    }
}
