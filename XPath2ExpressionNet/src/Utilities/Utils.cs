using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Saxon.Api;

namespace XPath2ExpressionNet.Utilities
{
	/// <summary>
	/// String and value helpers used when expressions are compiled and variables bound.
	/// </summary>
	public static class Utils
	{
		private static readonly SelectorExpressionChecker _selectorExpressionChecker = new SelectorExpressionChecker();
		private static readonly Regex _varPattern = new Regex(@"(?<=\$)(\w+\:{1})?[a-zA-Z_]+\w*((\-{1}|\.{1})\w+)*");

		/// <summary>
		/// Rewrites the word comparison operators (eq, ne, lt, gt, le, ge) into their symbols.
		/// </summary>
		public static string CheckSelectorExpression(this string expression)
		{
			return _selectorExpressionChecker.Check(expression);
		}

		/// <summary>
		/// Appends "/xs:date(.)" to the argument of max/min when it names xbrli:instant,
		/// xbrli:startDate or xbrli:endDate, so the dates are compared as dates
		/// (https://knowledge.xbrl.org/question/2492). "max($p/xbrli:endDate)" becomes
		/// "max($p/xbrli:endDate/xs:date(.))".
		/// </summary>
		public static string InsertXsdate(this string expression)
		{
			string[] functionNames = { "max", "min" };
			string[] checkedNames = { "xbrli:instant", "xbrli:startDate", "xbrli:endDate" };
			const string checkdate = "/xs:date(.)";

			if (!functionNames.Any(expression.Contains))
				return expression;
			int i = 0;
			while (i < expression.Length)
			{
				// The earliest occurrence of either name at or after i.
				var found = functionNames.Select(n => (Index: expression.IndexOf(n, i), Name: n)).Where(f => f.Index != -1).OrderBy(f => f.Index).FirstOrDefault();
				if (found.Name == null)
					break;
				i = found.Index + found.Name.Length;
				// The argument runs from the '(' right after the name to its matching ')'.
				int end = i;
				int depth = 0;
				for (int pos = i; pos < expression.Length; pos++)
				{
					if (expression[pos] == '(') depth++;
					else if (expression[pos] == ')') depth--;
					if (depth == 0)
					{
						end = pos;
						break;
					}
				}
				if (end == i)
					continue;
				int insertPos = end;
				for (int pos = end; pos > i && expression[pos] == ' '; pos--)
					insertPos--;
				if (insertPos > checkdate.Length && expression.Substring(insertPos - checkdate.Length, checkdate.Length) == checkdate)
				{
					i = end;
					continue;
				}
				string argument = expression.Substring(i + 1, end - i - 1);
				if (checkedNames.Any(argument.Contains))
				{
					expression = expression.Insert(end, checkdate);
					i = end + checkdate.Length;
				}
			}
			return expression;
		}

		/// <summary>
		/// The names after '$' in the expression, without the '$' and each once, with an optional
		/// "prefix:" part: "$a:b-c + $x" gives "a:b-c" and "x".
		/// </summary>
		public static IEnumerable<string> GetVaribles(this string expression)
		{
			return _varPattern.Matches(expression).OfType<Match>().Select(m => m.Value).Distinct().ToList();
		}

		/// <summary>
		/// The part before the first ':', or an empty string.
		/// </summary>
		public static string GetPrefix(this string qname)
		{
			string[] parts = qname.Split(':');
			return parts.Length <= 1 ? string.Empty : parts[0];
		}

		/// <summary>
		/// The part after the last ':', trimmed.
		/// </summary>
		public static string GetLocalName(this string qname)
		{
			string[] parts = qname.Split(':');
			return parts[parts.Length - 1].Trim();
		}

		/// <summary>
		/// The rest of a sequence argument as one value, after the item its MoveNext has already
		/// read, when one is given.
		/// </summary>
		public static XdmValue ToXdmValue(this IEnumerator<XdmItem> items, XdmItem current = null)
		{
			var list = new List<XdmItem>();
			if (current != null)
				list.Add(current);
			while (items.MoveNext())
				list.Add(items.Current);
			return new XdmValue(list);
		}

		/// <summary>
		/// The first item of type T, or default when there is none.
		/// </summary>
		public static T GetFirst<T>(this IEnumerator enumerator)
		{
			while (enumerator.MoveNext())
			{
				if (enumerator.Current is T first)
					return first;
			}
			return default(T);
		}

		/// <summary>
		/// Each item whose string value reads as a decimal becomes an xs:decimal; other items are
		/// kept. A single item is returned as that item.
		/// </summary>
		public static XdmValue TryConvertToDecimal(this XdmValue value)
		{
			var items = new List<XdmItem>();
			foreach (XdmItem item in value)
			{
				items.Add(decimal.TryParse(item.GetStringValue().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number)
					? new XdmAtomicValue(number)
					: item);
			}
			return new XdmValue(items).Simplify;
		}
	}
}
