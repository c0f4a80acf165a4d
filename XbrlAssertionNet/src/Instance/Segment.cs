/*
 * Segment form of ScenarioSegment; parsing and equality come from the base class.
 */
using System.Xml;
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public sealed class Segment : ScenarioSegment
    {
        public Segment(XdmNode xdmNode, XmlNamespaceManager namespaceManager) : base(xdmNode, namespaceManager)
        {
        }
    }
}
