/*
 * Evaluates XPath 2 expressions for XBRL assertions against one taxonomy on a Saxon processor.
 * Expressions are parsed by a per-thread XPath2ExpressionFactory and run in a context from the
 * shared context factory, while boolean results come from one precompiled "$vv1" selector guarded
 * by a lock. RegisterExtensionFunctions binds an instance document and must run before any
 * expression calls the xfi functions. EvaluateBooleanExpression keeps its last expression and
 * context in fields and turns one family of Saxon type errors into false.
 */
using Saxon.Api;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using XPath2ExpressionNet;
using XPath2ExpressionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Expression.Xfi;

namespace XbrlAssertionNet.Expression
{
	public class Xpath2ExpressionEvaluator
	{
		/// <summary>
		/// Matches Saxon's message for an atomic value passed as the first argument of scenario(),
		/// segment() or node-name(), with or without the xfi: or fn: prefix.
		/// </summary>
		private static Regex nodeExceptionPattern = new Regex(
			@"The required item type of the first argument of (((xfi:)*scenario\(\))|((xfi:)*segment\(\))|((fn:)*node-name\(\)))* is .* the supplied value.* is an atomic value"
			, RegexOptions.Compiled
		);

		private readonly XbrlTaxonomyNet.ITaxonomyXBRL taxonomyXBRL;
		/// <summary>
		/// Stays null until RegisterExtensionFunctions runs, so InstanceDocument returns null
		/// before then.
		/// </summary>
		private InstanceDocument? instanceDocument = null;
		private readonly Processor processor;

		private readonly IExpressionContextFactory expressionContextFactory;
		/// <summary>
		/// Each thread builds its own factory the first time it reads ExpressionFactory, so threads
		/// never share a factory while parsing.
		/// </summary>
		private readonly ThreadLocal<IExpressionFactory> expressionFactory;
		
		/// <summary>
		/// A single selector shared by every call; GetBoolean rebinds its variable on each use,
		/// which is why it holds lockObject.
		/// </summary>
		private readonly XPathSelector selector;
		private readonly object lockObject = new object();
		private readonly XbrlTaxonomyNet.IInformationProvider informationProvider;

		/// <summary>
		/// Вычисление кеширование
		/// </summary>
		private string? expression = null;
		/// <summary>
		/// Together with the expression field and expCont, this holds what the last
		/// EvaluateBooleanExpression call used so that later calls can reuse it.
		/// </summary>
		private IExpression? exp = null;
		private XdmItem? context = null;
		private IExpressionContext? expCont = null;

		public Xpath2ExpressionEvaluator(XbrlTaxonomyNet.ITaxonomyXBRL taxonomyXBRL)
		{
			this.taxonomyXBRL = taxonomyXBRL;
			this.processor = new Processor();
			// External documents are fetched through a resolver that uses the system default proxy
			// and the default credentials.
			XmlUrlResolver resolver = new XmlUrlResolver();
			resolver.Proxy = WebRequest.DefaultWebProxy;
			resolver.Credentials = CredentialCache.DefaultCredentials;
			this.processor.XmlResolver = resolver;
			this.processor.SetProperty(Feature<string>.STRIP_WHITESPACE, "all");
			this.expressionContextFactory = new XPath2ExpressionContextFactory(null);
			this.expressionFactory = new ThreadLocal<IExpressionFactory>(() =>
			{
				return new XPath2ExpressionFactory(processor)
				{
					Namespaces = this.NamespaceManager
				};
			});


			this.selector = createSelector(processor);
			this.informationProvider = new AssertionInformationProvider(this);
		}

		public XbrlTaxonomyNet.ITaxonomyXBRL TaxonomyXBRL { get { return this.taxonomyXBRL; } }

		public Processor Processor { get { return this.processor; } }

		/// <summary>
		/// Регистрация расширенных функции
		/// </summary>
		public void RegisterExtensionFunctions(InstanceDocument instanceDocument)
		{
			this.instanceDocument = instanceDocument;
			registerExtensionFunctions(this.Processor, instanceDocument);
		}

		/// <summary>
		/// Менеджер пространств имён в формуле
		/// </summary>
		public XmlNamespaceManager NamespaceManager { get { return this.taxonomyXBRL.NamespaceManager; } }
		/// <summary>
		/// документ, по которой осуществляется проверка
		/// </summary>
		public InstanceDocument InstanceDocument { get { return this.instanceDocument; } }
		/// <summary>
		/// поставщика информации согласно xbrl api
		/// </summary>
		public XbrlTaxonomyNet.IInformationProvider InformationProvider { get { return this.informationProvider; } }
		/// <summary>
		/// фабрика функции
		/// </summary>
		public IExpressionContextFactory ExpressionContextFactory { get { return this.expressionContextFactory; } }
		/// <summary>
		/// фабрика выражения
		///	выполняется в рамках одного потока
		/// </summary>
		public IExpressionFactory ExpressionFactory { get { return this.expressionFactory.Value; } }


		private static XPathSelector createSelector(Processor processor)
		{
			try
			{
				var compiler = processor.NewXPathCompiler();
				// Declares the one external variable vv1 and compiles "$vv1", so evaluating the
				// selector returns whatever value is bound; any Saxon failure is rethrown as
				// XPath2Exception.
				compiler.DeclareVariable(new QName("vv1"));
				return compiler.Compile("$vv1").Load();
			}catch(Exception e)
			{
				throw new XPath2Exception(e.Message, e);
			}
		}
		private bool GetBoolean(XdmValue value)
		{
			// The lock keeps the bind-then-evaluate pair together on the shared selector, so
			// another thread cannot rebind vv1 between the two steps.
			lock (lockObject)
			{
				try
				{
					selector.SetVariable(new QName("vv1"), value);
					// XPath effective boolean value applies: an empty sequence gives false, a
					// sequence starting with a node gives true, and a single xs:boolean gives its
					// own value; e.g. "abc" gives true and 0 gives false.
					return selector.EffectiveBooleanValue();
				}catch (Exception e)
				{
					throw new XPath2Exception(e.Message, e);
				}
			}
		}

		/// <summary>
		/// Вычисление XPath 2 выражения
		/// </summary>
		/// <param name="expression"> Xpath-выражения </param>
		/// <param name="listVars">Список переменных, если они используются в Xpath-при вычислении</param>
		/// <returns></returns>
		public XPath2Value EvaluateExpression(String expression, IList<IExpressionVariable> listVars, XdmItem context)
		{
			// This method fetches the expression from the thread's factory and builds a fresh
			// context on every call; a null listVars is passed on as null.
			return this.ExpressionFactory.GetExpression(expression, "")
				.EvaluateExpression(this.ExpressionContextFactory.GetExpressionContext(context), listVars?.ToList());
		}

		/// <summary>
		/// Вычисление boolean-выражения
		/// </summary>
		/// <param name="expression"> Xpath-выражения </param>
		/// <param name="listVars">Список переменных, если они используются в Xpath-при вычислении</param>
		/// <param name="context">контекст вычислений</param>
		/// <returns></returns>
		/// <exception cref="XPath2Exception">
		/// Исключение выполнения формульного выражения
		/// </exception>
		public bool EvaluateBooleanExpression(String expression, List<IExpressionVariable> listVars, XdmItem context)
		{
			try
			{
				IExpression exp;
				// The stored IExpression is reused only when expression equals the expression
				// field; otherwise the factory is asked again and the result is kept in this.exp.
				if (this.expression == expression)
					exp = this.exp;
				else
				{
					exp = this.ExpressionFactory.GetExpression(expression, "");
					this.exp = exp;
				}

				IExpressionContext expCont;
				// The context is compared with ==; when it matches, the stored expression context
				// is reused, otherwise a new one is created and stored.
				if (this.context == context)
					expCont = this.expCont;
				else
				{
					expCont = this.ExpressionContextFactory.GetExpressionContext(context);
					this.expCont = expCont; // Контекст проверки
				}

				XPath2Value val = exp.EvaluateExpression(expCont, listVars);

				return GetBoolean(val.Value);
			}catch(Exception ex)
			{
				if(ex.Message != null)
				{
					// A message matching nodeExceptionPattern makes the assertion evaluate to
					// false; any other failure is rethrown with its stack trace intact.
					if (nodeExceptionPattern.IsMatch(ex.Message))
					{ // на заглушках скажет что узел не найден
						return false;
					}
				}
				throw;
			}
		}

		/// <summary>
		/// Очистка данных по потоку, вызов обязателен при каждом вычислении
		/// </summary>
		public void ClearThreadData()
		{
			// Affects only the calling thread's factory, since ExpressionFactory resolves through
			// the ThreadLocal.
			this.ExpressionFactory.Clear();
		}

		/// <summary>
		/// Most functions receive the instance document; the period start, end and instant
		/// functions receive the processor, precision and decimals take no argument, and
		/// concept-label receives the taxonomy.
		/// </summary>
		private void registerExtensionFunctions(Processor processor, InstanceDocument instanceDocument)
		{
			processor.RegisterExtensionFunction(new ContextEntityXfi(instanceDocument));
			processor.RegisterExtensionFunction(new SegmentXfi(instanceDocument));
			processor.RegisterExtensionFunction(new ScenarioXfi(instanceDocument));
			processor.RegisterExtensionFunction(new PeriodXfi(instanceDocument));
			processor.RegisterExtensionFunction(new PeriodEndXfi(processor));
			processor.RegisterExtensionFunction(new PrecisionXfi());
			processor.RegisterExtensionFunction(new DecimalsXfi());
			processor.RegisterExtensionFunction(new ContextXfi(instanceDocument));
			processor.RegisterExtensionFunction(new IsStartEndPeriodXfi(instanceDocument));
			processor.RegisterExtensionFunction(new ContextIdentifierXfi(instanceDocument));
			processor.RegisterExtensionFunction(new ContextPeriodXfi(instanceDocument));
			processor.RegisterExtensionFunction(new ContextScenarioXfi(instanceDocument));
			processor.RegisterExtensionFunction(new ContextSegmentXfi(instanceDocument));
			processor.RegisterExtensionFunction(new EntityIdentifierXfi(instanceDocument));
			processor.RegisterExtensionFunction(new EntitySegmentXfi(instanceDocument));
			processor.RegisterExtensionFunction(new EntityXfi(instanceDocument));
			processor.RegisterExtensionFunction(new IdentifierXfi(instanceDocument));
			processor.RegisterExtensionFunction(new UnitXfi(instanceDocument));
			processor.RegisterExtensionFunction(new PeriodStartXfi(processor));
			processor.RegisterExtensionFunction(new PeriodInstantXfi(processor));
			processor.RegisterExtensionFunction(new IsInstantPeriodXfi(instanceDocument));
			processor.RegisterExtensionFunction(new IsDurationPeriodXfi(instanceDocument));
			processor.RegisterExtensionFunction(new ConceptLabelXfi(taxonomyXBRL));
		}
	}

}
