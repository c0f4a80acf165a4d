/*
 * Compiles XPath expression strings into XPath2Expression objects and caches them by their text,
 * so each distinct string is built once per factory until Clear is called. Compilation uses the
 * factory's own Saxon processor if one was set, otherwise the one from XPath2Processor.Instance,
 * and a namespace manager that starts with the xfi, fn and xbrli prefixes.
 */
using System;
using System.Collections.Generic;

using System.Xml;


namespace XPath2ExpressionNet
{
	/// <summary>
	/// Summary description for XPath2ExpressionFactory.
	/// </summary>
	public class XPath2ExpressionFactory : IExpressionFactory, IDisposable
	{
		private static XPath2ExpressionFactory _instance;
		
		protected Dictionary<string,IExpression> _expressions=new Dictionary<string,IExpression>();
		protected Saxon.Api.Processor _processor;
		protected XmlNamespaceManager _namespaces;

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
		public XmlNamespaceManager Namespaces
		{
			get
			{
				if(_namespaces==null)
				{
					_namespaces=new XmlNamespaceManager(new NameTable());
					_namespaces.AddNamespace("xfi", "http://www.xbrl.org/2008/function/instance");
					_namespaces.AddNamespace("fn", "http://www.w3.org/2005/xpath-functions");
					_namespaces.AddNamespace("xbrli", "http://www.xbrl.org/2003/instance");
				}
				return _namespaces;
			}
			set
			{
				if(value!=null)
				{
					System.Collections.IEnumerator nse = value.GetEnumerator();
					while(nse.MoveNext())
					{
						string prefix=nse.Current as string; 
						// Assigning merges rather than replaces: the empty default prefix, xmlns
						// and any prefix already bound are skipped, so existing bindings,
						// including the three defaults the getter creates first, win over incoming
						// ones.
						if(prefix!=null && prefix!=string.Empty && prefix!="xmlns" && !Namespaces.HasNamespace(prefix))
						{
							Namespaces.AddNamespace(prefix,value.LookupNamespace(prefix));
						}
					}
					
				}
			}
		}
		
		public static XPath2ExpressionFactory Instance
		{
			get
			{
				if(_instance == null) 
					_instance = new XPath2ExpressionFactory();
				return _instance;
			}
			
		}
		
		public XPath2ExpressionFactory()
		{
		}

		public XPath2ExpressionFactory(Saxon.Api.Processor processor)
		{
			_processor = processor;
		}

		public virtual IExpression GetExpression(string expression, string baseUri = "")
		{
			IExpression ex=null;
			// The cache key is the expression text alone, so a later call with the same text
			// returns the cached object whatever baseUri it passes; a null expression makes
			// TryGetValue throw.
			if(_expressions.TryGetValue(expression, out ex))
			{
				return ex;
			}
			else
			{
				
				ex=new XPath2Expression(Processor,Namespaces,expression,baseUri);
				_expressions.Add(expression,ex);
				return ex;
			}
		}
		
		public void Clear()
		{
			if(_expressions!=null)
				_expressions.Clear();
		}
		
		public void Dispose()
		{
			Clear();
			_instance=null;
		}
	}
}
