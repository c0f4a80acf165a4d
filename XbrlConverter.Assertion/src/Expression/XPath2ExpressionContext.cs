/*
 * Wraps either an XElement or a ready Saxon XdmItem as the context for XPath evaluation. The
 * XElement form is converted lazily, only on the first GetXdmItem call, and the result is kept for
 * later calls.
 */
using System.Xml.Linq;
using Saxon.Api;
using XbrlConverter.Assertion.Utilities;


namespace XbrlConverter.Assertion.Expression
{
    public class XPath2ExpressionContext : IExpressionContext, IGetXdmItem
    {
        private XdmItem _xdmItem;
        private Processor _processor;
        private XElement _context;

        /// <summary>
        /// The XdmItem stays null until GetXdmItem builds it from this element.
        /// </summary>
        public XPath2ExpressionContext(Processor processor, XElement context)
        {
            _processor = processor;
            _context = context;
        }

        /// <summary>
        /// The given item is returned as it is, and no document is built.
        /// </summary>
        public XPath2ExpressionContext(Processor processor, XdmItem context)
        {
            _processor = processor;
            _xdmItem = context;
        }

        #region IExpressionContext Members

        /// <summary>
        /// Builds a Saxon document from the element's XmlNode form and returns the document's first
        /// child, which is the element itself as a node. The built item is cached, so the document
        /// is built at most once per context.
        /// </summary>
        public XdmItem GetXdmItem()
        {
            if (_xdmItem == null)
            {
                var builder = _processor.NewDocumentBuilder();
                XdmNode root = builder.Build(_context.GetXmlNode());
                var enumerator = root.EnumerateAxis(XdmAxis.Child);
                _xdmItem = enumerator.GetFirst<XdmNode>();
            }
            return _xdmItem;
        }

        #endregion
    }
}
