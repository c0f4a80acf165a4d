/*
 * Hands out one expression context per XElement, built with the chosen Saxon processor and cached,
 * so the same element always yields the same context object. XPath2Expression caches variable-free
 * results by that object, so this reuse is what lets those cache hits happen. A lazily created
 * static instance serves as the shared factory.
 */
using Saxon.Api;
using System;
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using System.Collections.Generic;

using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Expression {
    public class XPath2ExpressionContextFactory : IExpressionContextFactory, IDisposable {
        private static XPath2ExpressionContextFactory _instance;
        protected Dictionary<XElement, IExpressionContext> _contexts = new Dictionary<XElement, IExpressionContext>();
        protected Processor _processor;
        /// <summary>
        /// An explicitly set processor wins; otherwise the shared XPath2Processor one is used. A
        /// context keeps the processor it was created with.
        /// </summary>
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

        public static XPath2ExpressionContextFactory Instance {
            get {
                if (_instance == null) {
                    _instance = new XPath2ExpressionContextFactory();
                }
                return _instance;
            }
        }

        public IExpressionContext GetExpressionContext(XElement context) {
            IExpressionContext result = null;
            if (_contexts.TryGetValue(context, out result)) {
                return result;
            }
            result = new XPath2ExpressionContext(Processor, context);
            _contexts.Add(context, result);
            return result;
        }

        public void Clear() {
            _contexts?.Clear();
            // Also empties the shared expression factory's cache, so both caches are dropped
            // together.
            XPath2ExpressionFactory.Instance.Clear();
        }

        public void Dispose() {
            this.Clear();
            _instance = null;
        }
    }
}
