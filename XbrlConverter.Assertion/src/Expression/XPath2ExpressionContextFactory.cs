/*
 * Lazy singleton that hands out evaluation contexts. Contexts for XElements are cached per
 * element. Because XElement compares by reference, the same element always gets the same context
 * object, which lets XPath2Expression reuse cached results and skip resetting the context item.
 * Clearing or disposing this factory also clears the expression factory's cache, since cached
 * expressions hold results keyed by these contexts.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Saxon.Api;
using XbrlConverter.Assertion.Utilities;


namespace XbrlConverter.Assertion.Expression
{
    public class XPath2ExpressionContextFactory : IExpressionContextFactory, IDisposable
    {
        /// <summary>
        /// Keyed by XElement reference; entries stay until Clear is called.
        /// </summary>
        protected Dictionary<XElement, IExpressionContext> _contexts = new Dictionary<XElement, IExpressionContext>();

        private static XPath2ExpressionContextFactory _instance;
        protected Processor _processor;

        public Processor Processor
        {
            get
            {
                // When no processor has been set, the shared XPath2Processor instance is used.
                return (_processor ?? XPath2Processor.Instance.Processor);
            }
            set
            {
                _processor = value;
            }
        }

        /// <summary>
        /// Created on first access. After Dispose sets it to null, the next access creates a fresh
        /// factory.
        /// </summary>
        public static XPath2ExpressionContextFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new XPath2ExpressionContextFactory();
                }
                return _instance;
            }
        }

        #region IExpressionContextFactory Members

        public IExpressionContext GetExpressionContext(XElement context)
        {
            IExpressionContext expressionContext = null;
            if (_contexts.TryGetValue(context, out expressionContext))
            {
                return expressionContext;
            }
            else
            {
                expressionContext = new XPath2ExpressionContext(Processor, context);
                _contexts.Add(context, expressionContext);
                return expressionContext;
            }
        }

        /// <summary>
        /// XdmItem contexts are not cached, so each call returns a new object. Because
        /// XPath2Expression caches by context object, repeated calls with the same item do not
        /// share cached results.
        /// </summary>
        public IExpressionContext GetExpressionContext(XdmItem context)
        {
            return new XPath2ExpressionContext(Processor, context);
        }

        #endregion

        public void Clear()
        {
            _contexts?.Clear();
            // Expression caches are cleared as well, because their results are keyed by the
            // context objects being dropped here.
            XPath2ExpressionFactory.Instance.Clear();
        }

        /// <summary>
		/// Освобождение ресурсов, занятых объектом.
		/// По сути, мы задаем контрольную точку, до которой освободятся ресурсы языка (после нее начнется заново их использование).
		/// </summary>
		public void Dispose()
		{
			Clear();
            // Clears the static reference so the next Instance call starts with empty caches.
            _instance = null;
        }
	}
}
