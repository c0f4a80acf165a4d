using System.Xml.Serialization;

namespace XbrlAssertionNet.Filters;

/// <summary>
/// The two concept period types: instant and duration.
/// </summary>
public enum ConceptPeriodTypeEnum {

    instant,

    duration,
}
