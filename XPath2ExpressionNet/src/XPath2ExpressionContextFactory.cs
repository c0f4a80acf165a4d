/*
 * Hands out expression contexts for XML nodes and keeps one per node in a dictionary, so repeated
 * requests for the same node return the same object; contexts over Saxon items are built fresh on
 * every call. New contexts use the factory's own Saxon processor if one was set, otherwise the
 * shared one from XPath2Processor.Instance. Clear empties this cache and the shared
 * XPath2ExpressionFactory cache, and Dispose also drops the static instance so the next Instance
 * call builds a new factory.
 */
using System;
using System.Collections.Generic;

using System.Xml;


namespace XPath2ExpressionNet
{
	/// <summary>
	/// Summary description for XPath2ExpressionContextFactory.
	/// </summary>
	public class XPath2ExpressionContextFactory : IExpressionContextFactory, IDisposable
	{
		private static XPath2ExpressionContextFactory _instance;
		protected Saxon.Api.Processor _processor;
		public Saxon.Api.Processor Processor	
		{
			get
			{
				if(_processor!=null)
					return _processor;
				else
					return XPath2Processor.Instance.Processor;
			}
			set
			{
				_processor=value; 
			}
		}
		
		public static XPath2ExpressionContextFactory Instance
		{
			get
			{
				if(_instance == null) 
					_instance = new XPath2ExpressionContextFactory();
				return _instance;
			}
			
		}
		
		protected Dictionary<XmlNode,IExpressionContext> _contexts=new Dictionary<XmlNode,IExpressionContext>();
		
		public XPath2ExpressionContextFactory()
		{
		}

		public XPath2ExpressionContextFactory(Saxon.Api.Processor processor)
		{
			_processor = processor;
		}
		
		public IExpressionContext GetExpressionContext(XmlNode context)
		{
			IExpressionContext ec=null;
			// A null node makes TryGetValue throw ArgumentNullException.
			if(_contexts.TryGetValue(context, out ec))
			{
				return ec;
			}
			else
			{
				ec=new XPath2ExpressionContext(Processor,context);
				_contexts.Add(context,ec);
				return ec;
			}
		}
		
		/// <summary>
		/// A context over an item already built: a new one for each call, nothing cached.
		/// </summary>
		public IExpressionContext GetExpressionContext(Saxon.Api.XdmItem context)
		{
			return new XPath2ExpressionContext(context);
		}

		public void Clear()
		{
			if(_contexts!=null)
				_contexts.Clear();
			XPath2ExpressionFactory.Instance.Clear();
		}
		public void Dispose()
		{
			Clear();
			_instance=null;
		}
		
	}
}
