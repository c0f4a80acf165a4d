/*
 * Hands out expression contexts through a lazily created singleton, keeping one context per
 * XmlNode. Each XmlNode therefore always gets the same context object back, which is what
 * XPath2Expression's per-context result cache depends on. Clearing drops these contexts and also
 * clears the expression factory.
 */
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Xml;
using XBRLConverter.Expression.Functions;
using XBRLConverter.Expression.Utilities;

namespace XBRLConverter.Expression
{
    public class XPath2ExpressionContextFactory : IExpressionContextFactory, IDisposable
    {
        private static XPath2ExpressionContextFactory _instance;

        protected Processor _processor;
        /// <summary>
        /// XmlNode does not override Equals, so nodes match by reference. Two separate nodes with
        /// identical content get separate contexts.
        /// </summary>
        protected Dictionary<XmlNode, IExpressionContext> _contexts = new Dictionary<XmlNode, IExpressionContext>();

        public Processor Processor
        {
            // If no processor has been assigned, the shared XPath2Processor one is used, the only
            // processor on which this code registers the extension functions.
            get { return _processor == null ? XPath2Processor.Instance.Processor : _processor; }
            set { _processor = value; }
        }

        public static XPath2ExpressionContextFactory Instance
        {
            get
            {
                if (_instance == null) _instance = new XPath2ExpressionContextFactory();
                return _instance;
            }
        }

        public IExpressionContext GetExpressionContext(XmlNode context)
        {
            IExpressionContext exp = null;
            if ( _contexts.TryGetValue(context, out exp))
                return exp;
            else
            {
                exp = new XPath2ExpressionContext(Processor, context);
                _contexts.Add(context, exp);
                return exp;
            }
        }

        public void Clear()
        {
            _contexts?.Clear();
            // The expression factory is cleared together with the contexts, which keeps its cached
            // objects from outliving the nodes they were made for.
            XPath2ExpressionFactory.Instance.Clear();
        }

        public void Dispose()
        {

            Clear();
            // Dropping the singleton means the next Instance access builds a new factory. Any
            // processor that was assigned to the old one is lost.
            _instance = null;
        }
    }
}
