/*
 * Reads an occEmpty aspect element: its source, taken from the element or else from its parent,
 * and its occ attribute.
 */
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class OccEmptyAspect : OccAspect
    {
        public OccEmptyAspect(XElement occEmptyAspect) : base()
        {
            // The parent's source is read first so that a source on this element, read next, takes
            // precedence. Example: parent source="a" and element source="b" give "b". If neither
            // has one, Source is never set.
            XElement parent = occEmptyAspect.Parent;
            if (parent.Attribute("source") != null)
            {
                Source = parent.Attribute("source").Value;
            }

            // An element with no parent throws NullReferenceException at the parent lookup above.
            if (occEmptyAspect.Attribute("source") != null)
            {
                Source = occEmptyAspect.Attribute("source").Value;
            }

            XAttribute aoccAttr = occEmptyAspect.Attribute("occ");
            if (aoccAttr != null)
            {
                Occ = aoccAttr.Value;
            }
        }

    }
}
