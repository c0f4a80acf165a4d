/*
 * Reads a variable resource's select attribute, matched by local name, into Select, leaving it
 * null when absent; the Variable base constructor receives the optional label.
 */
using System.Xml.Linq;
using XbrlConverter.Assertion.Linkbase;

namespace XbrlConverter.Assertion.Formula
{
    public class GeneralVariable : Variable
    {
        private string select;
        public string Select
        {
            get => select;
            set => select = value;
        }

        public GeneralVariable (Resource resource, string label = null) : base(resource, label)
        {
            foreach (XAttribute attribute in resource.ResourceXElement.Attributes())
            {
                if (attribute.Name.LocalName.Equals("select"))
                {
                    select = attribute.Value;
                }
            }
        }
    }
}
