/*
 * Models an xlink locator read from a linkbase. It takes href, label, title and role from the
 * xlink namespace and splits the href into a document URI and a fragment id. It also carries graph
 * state (an in-degree, plus incoming and outgoing arc lists) that NetworkGraph reads and
 * overwrites. Two locators are equal when their document URI, fragment id and label all match.
 */
using System.Web;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Linkbase
{
    /// <summary>
    /// A class representing an xlink:locator element in the linkbase file.
    /// </summary>
    public class Locator : ExtendedLinkElement, IEquatable<Locator>
    {
        private static int GlobalLocatorIndex;
        /// <summary>
        /// Each new instance takes the next value of the shared static counter at construction.
        /// </summary>
        private int locatorIndex = GlobalLocatorIndex++;

        private LinkedList<Arc> inArcs;

        // Constructs a Locator object from the xlink:locator element.
        internal Locator(XElement locatorElement)
        {
            foreach (var a in locatorElement.Attributes())
            {

                // Only attributes in the xlink namespace are read; all others are ignored.
                if (a.Name.NamespaceName.Equals("http://www.w3.org/1999/xlink"))
                {
                    if (a.Name.LocalName.Equals("href"))
                    {
                        Href = a.Value;
                        // The href is split as soon as it is seen, so HrefDocumentUri and
                        // HrefResourceId are set together with Href.
                        ParseHref();
                    }
                    if (a.Name.LocalName.Equals("label"))
                    {
                        Label = a.Value;
                    }
                    if (a.Name.LocalName.Equals("title"))
                    {
                        Title = a.Value;
                    }
                    if (a.Name.LocalName.Equals("role"))
                    {
                        Role = a.Value;
                    }
                }
            }
            // The arc lists start empty and are filled outside this constructor.
            InDegree = 0;
            OutArcs = new LinkedList<Arc>();
            InArcs = new LinkedList<Arc>();
        }

        public int InDegree { get; set; }

        public LinkedList<Arc> OutArcs { get; set; }

        public LinkedList<Arc> InArcs { get => inArcs; set => inArcs = value; }

        public string Href { get; private set; }
        public string HrefDocumentUri { get; private set; }
        public string HrefResourceId { get; private set; }

        private void ParseHref()
        {
            // The href is URL-decoded before it is split on '#'. For example, "a.xsd%23x" decodes
            // to "a.xsd#x", which gives the document URI "a.xsd" and the id "x".
            var hrefs = HttpUtility.UrlDecode(Href).Split(new char[] { '#' });
            
            HrefDocumentUri = hrefs[0];

            // With no '#', HrefResourceId stays null. With more than one '#', anything after the
            // second part is dropped.
            if (hrefs.Length > 1)
            {
                HrefResourceId = hrefs[1];
            }
        }

        // Returns true because it's a Locator
        public override bool IsLocator()
        {
            return true;
        }

        // Returns false because it's a Locator
        public override bool IsResource()
        {
            return false;
        }

        public override int GetHashCode()
        {
            // The hash mixes the same three fields that Equals compares, with 31 as the multiplier
            // and 0 for a null URI or id, so equal locators hash alike.
            return (((1 * 31) + (HrefDocumentUri != null ? HrefDocumentUri.GetHashCode() : 0)) * 31
                + (HrefResourceId != null ? HrefResourceId.GetHashCode() : 0)) * 31
                + Label.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as Locator);
        }

        /// <summary>
        /// The result is false for null and true for the same instance. Otherwise the document URI,
        /// resource id and label must each match, and two nulls count as a match.
        /// </summary>
        public bool Equals(Locator other)
        {
            bool flag = false;

            if (other != null)
            {
                if (ReferenceEquals(this, other))
                {
                    flag = true;
                }
                else if ((HrefDocumentUri == null && other.HrefDocumentUri == null)
                    || HrefDocumentUri != null && HrefDocumentUri.Equals(other.HrefDocumentUri))
                {
                    if ((HrefResourceId == null && other.HrefResourceId == null) 
                        || (HrefResourceId != null && HrefResourceId.Equals(other.HrefResourceId)))
                    {
                        if ((Label == null && other.Label == null)
                            || (Label != null && Label.Equals(other.Label)))
                        {
                            flag = true;
                        }
                    }
                }
            }
            return flag;
        }
    }
}
