/*
 * Adds to the covered aspects two sets of dimension QNames, one for dimensions included and one
 * for dimensions excluded.
 */
using System.Collections.Generic;
using System.Xml;

namespace XbrlAssertionNet.Filters
{
    public interface IDimensionsCovered : IAspectsCovered
    {
        ISet<XmlQualifiedName> AspectExcludeDimension { get; }
        ISet<XmlQualifiedName> AspectIncludeDimension { get; }
    }
}
