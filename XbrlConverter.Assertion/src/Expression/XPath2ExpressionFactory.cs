/*
 * Lazy singleton that creates compiled XPath2Expression objects and caches them by base URI and
 * expression text, so each distinct expression is compiled only once. It holds the namespace map
 * given to every new expression, starting with four built-in prefixes that callers can add to but
 * not override. A base URI is kept only for expressions that call fn:static-base-uri, which lets
 * all other expressions share one cache bucket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Api;


namespace XbrlConverter.Assertion.Expression
{
    public class XPath2ExpressionFactory : IExpressionFactory, IDisposable
    {
        /// <summary>
        /// Default prefixes. Expressions receive this dictionary itself, and it is read when they
        /// are compiled.
        /// </summary>
        protected Dictionary<string, string> _namespaces =
            new Dictionary<string, string>
            {
                {"xfi", "http://www.xbrl.org/2008/function/instance"},
                {"fn", "http://www.w3.org/2005/xpath-functions"},
                {"xbrli", "http://www.xbrl.org/2003/instance"},
                {"xbrldi", "http://xbrl.org/2006/xbrldi"}
            };


        /// <summary>
        /// Outer key is the adjusted base URI, with "" for most expressions; inner key is the exact
        /// expression text.
        /// </summary>
        protected Dictionary<string, Dictionary<string, IExpression>> _expressions =
            new Dictionary<string, Dictionary<string, IExpression>>();

        private static XPath2ExpressionFactory _instance;
        protected Processor _processor;

        public Processor Processor
        {
            get
            {
                return (_processor ?? XPath2Processor.Instance.Processor);
            }
            set
            {
                _processor = value;
            }
        }

        public Dictionary<string, string> Namespaces
        {
            get
            {
                return _namespaces;    
            }
            set
            {
                // Setting merges rather than replaces. Null is ignored, and a key that already
                // exists keeps its current URI.
                if (value!=null)
                {
                    foreach (var kv in value)
                    {
                        if (!_namespaces.Keys.Contains(kv.Key))
                        {
                            _namespaces.Add(kv.Key,kv.Value);
                        }
                    }    
                }
            }
        }

        public static XPath2ExpressionFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new XPath2ExpressionFactory();
                }
                return _instance;
            }
        }

 
        /// <summary>
        /// Returns the cached expression for the same adjusted base URI and text, or compiles a new
        /// one and caches it. Compilation errors from the XPath2Expression constructor reach the
        /// caller, and nothing is cached for that text.
        /// </summary>
        public virtual IExpression GetExpression(string expression, string baseURI="")
        {
            IExpression expr = null;
			string _baseMangled = baseURI;
			if (baseURI != "")
            {
				// Expressions that do not use fn:static-base-uri get an empty base, so they are
				// not compiled again for each file.
				if (!expression.Contains("fn:static-base-uri"))
				{
					_baseMangled = "";
				}
				else
				{
					// Handles paths that point inside a .zip file. The index must be greater than
					// 0, so ".zip" at the very start of the path is not treated as an archive.
					int baseZipPos = baseURI.IndexOf(".zip");
					if (baseZipPos > 0)
					{
						// Removes the archive name and places the inner path in the archive's
						// folder. Example: C:\t\pkg.zip\a\b.xsd gives C:\t plus a\b.xsd, which is
						// C:\t\a\b.xsd.
						_baseMangled = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(baseURI.Substring(0, baseZipPos + 4)), baseURI.Substring(baseZipPos + 4).TrimStart(new char[] { '/', '\\' }));
					}
					else
					{
						_baseMangled = baseURI;
					}
					_baseMangled = "file:///" + _baseMangled.Replace("\\", "/");
				}
			}

			Dictionary<string, IExpression> expressions = null;
            if (_expressions.TryGetValue(_baseMangled, out expressions))
            {
                if (expressions.TryGetValue(expression, out expr))
                {
                    return expr;
                }
            }
            else
            {
                expressions = new Dictionary<string, IExpression>();
                _expressions.Add(_baseMangled, expressions);
            }

            // The current Processor and the shared Namespaces dictionary are used for compiling;
            // prefixes added later do not change expressions that are already compiled.
            expr = new XPath2Expression(Processor, Namespaces, expression, _baseMangled);
			
			expressions.Add(expression, expr);
            return expr;
        }

        public void Clear()
        {
            _expressions?.Clear();
        }

		/// <summary>
		/// Освобождение ресурсов, занятых объектом.
		/// По сути, мы задаем контрольную точку, до которой освободятся ресурсы языка (после нее начнется заново их использование).
		/// </summary>
		public void Dispose()
        {
            Clear();
            _instance = null;
		}
	}
}
