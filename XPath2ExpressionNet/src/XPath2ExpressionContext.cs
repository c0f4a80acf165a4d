/*
 * Supplies a context item that is either given directly as a Saxon item or built on first request
 * from an XmlNode and then kept.
 */
using System.Xml;
using XPath2ExpressionNet.Utilities;

namespace XPath2ExpressionNet
{
	public class XPath2ExpressionContext:IExpressionContext,IGetXdmItem
	{
		private Saxon.Api.XdmItem _xdmItem;
		private Saxon.Api.Processor _processor;

		private XmlNode _context;

		public XPath2ExpressionContext(Saxon.Api.Processor processor, XmlNode context)
		{
			_processor = processor;
			_context = context;

		}

		public XPath2ExpressionContext(Saxon.Api.XdmItem context)
		{
			_xdmItem = context;
		}

		public Saxon.Api.XdmItem GetXdmItem()
		{
			if (_xdmItem == null)
			{
				// The node is wrapped as a Saxon document, and its first child node becomes the
				// context item instead of the document node.
				var roots = _processor.NewDocumentBuilder().Build(_context).EnumerateAxis(Saxon.Api.XdmAxis.Child);
				_xdmItem = (roots.GetFirst<Saxon.Api.XdmNode>());
			}
			return _xdmItem;
		}
	}
}
