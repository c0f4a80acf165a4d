/*
 * Loads one XBRL instance file and indexes its contexts, units, facts and footnote links. A single
 * static current document is reached through Instance. CreateInstanceDocument disposes the
 * previous one before building the next. The constructor copies the parsed XML from a temporary
 * XbrlDocument and builds a Saxon tree from it. It then runs the readers in a fixed order. Clear
 * and Dispose empty the lists. Only on the current document do they also reset the shared XPath2
 * factories and the static reference.
 */
using System.Collections;
using System.Xml;
using System.Xml.Linq;
using Saxon.Api;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Instance;

/// <summary>
///     Класс инициализирует и хранит файл экземпляра XBRL.
/// </summary>
public class InstanceDocument : XbrlDocument, IInstance, IDisposable
{
	public Dictionary<string, XdmNode> ContextsXdmNode { get; internal set; }
	public List<Context> Contexts { get; internal set; }
	public List<Fact> Facts { get; internal set; }
	public List<Unit> Units { get; internal set; }


	/// <summary>
	///     Часть содержимого экземпляра, содержащая сноски
	/// </summary>
	public List<ExtendedLink> FootnoteLinks { get; internal set; }

	public XdmNode ThisXdmNode { get; set; }

	/// <summary>
	///     Путь к файлу
	/// </summary>
	public string Path { get; }

	public XElement XbrlRootElement { get; }

	public bool ValidatedInstance { get; set; } = true;
	/// <summary>
	/// Only one document is current at a time; CreateInstanceDocument replaces it and Clear on the current document drops
	/// it.
	/// </summary>
	private static InstanceDocument _instanceDocument;
	/// <summary>
	/// Maps context id to Context and is filled only by ReadContexts. Because it uses Add, a
	/// repeated id throws.
	/// </summary>
	private readonly Dictionary<string, Context> ContextsDict = new ();


	/// <summary>
	/// Throws before any document is created and after the current one is cleared or disposed.
	/// </summary>
	public static InstanceDocument Instance
	{
		get
		{
			if (_instanceDocument == null)
			{
				throw new XbrlException("Экземпляр проверяемого файла XBRL не был загружен.");
			}

			return _instanceDocument;
		}
	}

	public static IInstance CreateInstanceDocument(string fileName, XmlUrlResolver resolver, IAddressChanger addressChanger)
	{
		// The old document is disposed first. Being current, it also resets the XPath2 expression
		// and context factories.
		_instanceDocument?.Dispose();
		_instanceDocument = new InstanceDocument(fileName, resolver, addressChanger, DTS.Instance);
		return _instanceDocument;
	}


	private InstanceDocument(string fileName, XmlUrlResolver resolver, IAddressChanger addressChanger, DTS dts)
		: base(dts)
	{
		var xbrl = new XbrlDocument(null, fileName, "", "", resolver);
		// Sets the invariant culture on the calling thread, so culture-sensitive number and date
		// handling later on that thread does not follow the machine locale.
		Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
		Path = xbrl.PathFile;
		FileName = xbrl.FileName;
		PathFile = xbrl.PathFile;
		ThisXDocument = xbrl.ThisXDocument;
		targetNamespace = xbrl.ThisXDocument.Root.Name.NamespaceName;
		namespaceManager = xbrl.ThisXDocument.CreateNamespaceManager();
		XbrlRootElement = xbrl.ThisXDocument.Root;
		DocType = ThisXDocument.Root.Name.LocalName;
		var xdmDoc = ThisXDocument.Root.GetXmlNode();
		var processor = XPath2Processor.Instance.Processor;
		// The Saxon tree built here is the one ReadContextsXdmNode walks.
		ThisXdmNode = processor.NewDocumentBuilder().Build(xdmDoc);
		// Contexts and units are read before facts, so GetContext and GetUnit already answer while
		// facts are being built.
		ReadContexts();
		ReadContextsXdmNode();
		ReadUnits();
		ReadFacts();
		ReadFootnoteLinks();
	}


	/// <summary>
	///     Извлекает атрибут "base" из элемента "schemaRef"
	///     <remarks>http://www.xbrl.org/2003/instance.xml</remarks>
	/// </summary>
	/// <returns>Может быть string.Empty, если атрибут не найден</returns>
	public string GetBase()
	{
		// Matches schemaRef by local name in any namespace. First throws InvalidOperationException
		// when there is none.
		var es = ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("schemaRef")).First();
		var xns = NamespaceManager.LookupNamespace("xml") ?? string.Empty;
		// If the xml prefix doesn't resolve, base is looked up with no namespace.
		return (string) es.Attribute(XNamespace.Get(xns) + "base") ?? string.Empty;
	}

	/// <summary>
	///     Извлекает элемент "context" по "id"
	/// </summary>
	/// <param name="contextId"></param>
	public Context GetContext(string contextId)
	{
		// Returns null for an unknown id. A null id makes TryGetValue throw.
		ContextsDict.TryGetValue(contextId, out var context);
		return context;
	}

	/// <summary>
	///     Извлекает элемент "unit" по его "id"
	/// </summary>
	public Unit GetUnit(string unitId)
	{
		// A linear scan that returns the first unit with an equal Id.
		foreach (var unit in Units)
			if (unit.Id == unitId)
			{
				return unit;
			}

		return null;
	}


	/// <summary>
	///     Очищает память
	/// </summary>
	public void Clear()
	{
		ContextsXdmNode?.Clear();
		Contexts?.Clear();
		ContextsDict?.Clear();
		Facts?.Clear();
		Units?.Clear();
		FootnoteLinks?.Clear();
		// A document that is not current only empties its own lists. Shared factories stay as they
		// are.
		if (ReferenceEquals(_instanceDocument, this))
		{
			XPath2ExpressionFactory.Instance.Clear();
			XPath2ExpressionContextFactory.Instance.Clear();
			_instanceDocument = null;
		}
	}

	public void Dispose()
	{
		Clear();
		if (ReferenceEquals(_instanceDocument, this))
		{
			_instanceDocument = null;
		}
	}

	/// <summary>
	///     Создает объект контекста.<br></br>
	///     <remarks>
	///         Контексты предопределены в файле экземпляра
	///     </remarks>
	/// </summary>
	internal void ReadContexts()
	{
		Contexts = new List<Context>();
		// Contexts are matched by local name only. A duplicate id stops construction with an
		// exception from ContextsDict.
		foreach (var e in ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("context")))
		{
			var c = new Context(this, e, Dts);
			Contexts.Add(c);
			ContextsDict.Add(c.Id, c);
		}
	}

	public void ReadContextsXdmNode()
	{
		ContextsXdmNode = new Dictionary<string, XdmNode>();
		var x = ThisXdmNode;
		// Builds the tree again if ThisXdmNode was set to null through its public setter.
		if (x == null)
		{
			var xmlDoc = ThisXDocument.Root.GetXmlNode();
			x = Expression.XPath2Processor.Instance.Processor.NewDocumentBuilder().Build(xmlDoc);
			ThisXdmNode = x;
		}

		// The first child of the document node is the root element. Here contexts must carry the
		// XBRL instance namespace, unlike ReadContexts.
		var first = x.EnumerateAxis(XdmAxis.Child).GetFirst<XdmNode>();
		IEnumerator en =
			first.EnumerateAxis(XdmAxis.Child,
				new QName("http://www.xbrl.org/2003/instance", "context"));
		while (en.MoveNext())
		{
			var contextNode = (XdmNode) en.Current;
			IEnumerator acn = contextNode.EnumerateAxis(XdmAxis.Attribute);
			while (acn.MoveNext())
			{
				var attributeNode = (XdmNode) acn.Current;
				// Keys on the first attribute with local name id, in any namespace. A context
				// without one is skipped, and a repeated id throws.
				if (attributeNode.NodeName.LocalName.Equals("id"))
				{
					ContextsXdmNode.Add(attributeNode.StringValue, contextNode);
					break;
				}
			}
		}
	}


	/// <summary>
	///     Создает объект факта.<br></br>
	///     <remarks>
	///         Факты предопределены в файле экземпляра
	///     </remarks>
	/// </summary>
	internal void ReadFacts()
	{
		Facts = new List<Fact>();
		// Every root child is offered to Fact.Create, including contexts, units and schemaRef.
		// Null results are dropped.
		foreach (var e in ThisXDocument.Root.Elements())
		{
			var fact = Fact.Create(this, e, Dts);
			if (fact != null)
			{
				Facts.Add(fact);
			}
		}
	}

	/// <summary>
	///     Создает объект единицы измерения.<br></br>
	///     <remarks>
	///         Единицы измерения предопределены в файле экземпляра
	///     </remarks>
	/// </summary>
	internal void ReadUnits()
	{
		Units = new List<Unit>();
		foreach (var e in ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("unit")))
		{
			Units.Add(new Unit(e, Dts));
		}
	}

	internal void ReadFootnoteLinks()
	{
		FootnoteLinks = new List<ExtendedLink>();
		foreach (var e in ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("footnoteLink")))
		{
			// Each footnoteLink is given the root element and this document as its context.
			FootnoteLinks.Add(new ExtendedLink(e, XbrlRootElement, this));
		}
	}
}
