/*
 * Builds an XBRL tuple as a fact that holds other facts. Each child element of the tuple goes
 * through Fact.Create in document order, and the results form a nested tree. Validate checks only
 * the tuple element's own attributes and records any failure on the DTS.
 */
using System.Reflection;
using System.Xml.Linq;
using log4net;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Instance;

/// <summary>
///     По принципу Composite
/// </summary>
public class FactTuple : Fact
{
	public List<Fact> Facts { get; set; }


	internal FactTuple(InstanceDocument parentInstance, XElement tupleNode, DTS dts)
		: base(parentInstance, tupleNode, dts)
	{
		Facts = new List<Fact>();
		foreach (var e in tupleNode.Elements())
		{
			// Children are passed to the same factory used for top-level facts, so nested facts
			// can be tuples too.
			var f = Create(parentInstance, e, dts);
			// Null results from the factory are left out, so Facts can be shorter than the
			// element's child list.
			if (f != null)
			{
				Facts.Add(f);
			}
		}
	}


	internal void Validate()
	{
		// Each offending attribute logs an error and clears ValidatedInstance. Nothing is thrown,
		// so checking goes on.
		foreach (var attribute in FactElement.Attributes())
			if (attribute.Name.NamespaceName.Equals("http://www.xbrl.org/2003/instance"))
			{
				log.Error("Validation error on tuple",
					new XbrlException("Tuples should not have attributes in XBRL spec defined namespaces."));
				dts.ValidatedInstance = false;
			}
	}

	private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
}
