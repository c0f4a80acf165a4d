/*
 * Wraps an XmlNode as an expression context. The first time Saxon needs the node, it is converted
 * once and the converted Saxon node is kept, so repeated evaluations against the same context
 * reuse it.
 */
using Saxon.Api;
using System.Xml;
using XBRLConverter.Expression.Utilities;

namespace XBRLConverter.Expression
{
    public class XPath2ExpressionContext : IExpressionContext, IGetXdmItem
    {
        private XdmItem _xdmItem;
        private Processor _processor;
        private XmlNode _context;

        public XPath2ExpressionContext(Processor processor, XmlNode context)
        {
            _processor = processor;
            _context = context;
        }

        public XdmItem GetXdmItem()
        {
            if( _xdmItem == null)
            {
                // The conversion happens lazily, and only on the first call. The first child of
                // the document node Saxon returns is what serves as the XPath context item.
                XdmNode document = _processor.NewDocumentBuilder().Build(_context);
                var e = document.EnumerateAxis(XdmAxis.Child);
                _xdmItem = e.GetFirst<XdmNode>();
            }
            return _xdmItem;
        }
    }
}
