/*
 * Wraps a precondition resource and copies its test attribute, matched by local name, into Test,
 * which stays null when the attribute is missing.
 */
using System.Xml.Linq;
using XbrlConverter.Assertion.Linkbase;

namespace XbrlConverter.Assertion.Formula
{
    public class Precondition : FormulaResource
    {
        private string test;
        public string Test
        {
            get => test;
            set => test = value;
        }

        public Precondition (Resource resource) : base(resource)
        {
            foreach (XAttribute attr in resource.ResourceXElement.Attributes())
            {
                if (attr.Name.LocalName.Equals("test"))
                {
                    Test = attr.Value;
                }
            }
        }
    }
}
