/*
 * Creates compiled XPath2Expression objects and caches them by their exact text, all sharing one
 * prefix map seeded with four standard prefixes. A lazily created static instance is the shared
 * factory; Clear drops the cached expressions, and Dispose also resets that instance.
 */
using Saxon.Api;
using System;
using System.Linq;
using System.Collections.Generic;

namespace XBRLConverter.Assertion.Expression {
    public class XPath2ExpressionFactory : IExpressionFactory, IDisposable {
        private static XPath2ExpressionFactory _instance;
        protected Processor _processor;
        public Processor Processor { 
            get {
                if (_processor != null) {
                    return _processor;
                }
                return XPath2Processor.Instance.Processor;
            }
            set {
                _processor = value;
            }
        }

        /// <summary>
        /// This same dictionary object is handed to every expression created here, so prefixes
        /// merged in later show up in existing expressions' variable lookups but were never
        /// declared to their compilers.
        /// </summary>
        protected Dictionary<string, string> _namespaces = new Dictionary<string, string>() {
                { "xfi", "http://www.xbrl.org/2008/function/instance" },
                { "fn", "http://www.w3.org/2005/xpath-functions" },
                { "xbrli", "http://www.xbrl.org/2003/instance" },
                { "xbrldi", "http://xbrl.org/2006/xbrldi" }
            };
        public Dictionary<string, string> Namespaces { 
            get { 
                return _namespaces; 
            }
            set {
                // Setting merges rather than replaces: null is ignored and an existing prefix
                // keeps its URI, so assigning a map holding xbrli and one new prefix adds only the
                // new prefix.
                if (value != null) {
                    foreach (var pair in value) {
                        if (!_namespaces.Keys.Contains(pair.Key)) {
                            _namespaces.Add(pair.Key, pair.Value);
                        }
                    }
                }
            } 
        }

        protected Dictionary<string, IExpression> _expressions = new Dictionary<string, IExpression>();

        public static XPath2ExpressionFactory Instance {
            get {
                if (_instance == null) {
                    _instance = new XPath2ExpressionFactory();
                }
                return _instance;
            }
        }

        public virtual IExpression GetExpression(string expression) {
            IExpression xpath2Expression = null;
            // Identical text returns the same instance, so all its users share one selector and
            // one result cache.
            if (_expressions.TryGetValue(expression, out xpath2Expression)) {
                return xpath2Expression;
            }
            xpath2Expression = new XPath2Expression(Processor, Namespaces, expression);
            _expressions.Add(expression, xpath2Expression);
            return xpath2Expression;
        }

        public void Clear() {
            _expressions?.Clear();
        }

        public void Dispose() {
            this.Clear();
            _instance = null;
        }
    }
}
