using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// The checks Instance.FromFile / FromStream make when asked to validate.
    /// </summary>
    public static class InstanceValidator
    {
        /// <summary>
        /// Every fact's contextRef must name a context and its unitRef, if any, a unit of the
        /// document; otherwise XmlException.
        /// </summary>
        public static void Validate(XElement root)
        {
            var contextIds = root.Elements(Instance.Xbrli + "context").Select(c => (string)c.Attribute("id")).ToHashSet();
            var unitIds = root.Elements(Instance.Xbrli + "unit").Select(u => (string)u.Attribute("id")).ToHashSet();
            foreach (XElement fact in root.Elements().Where(e => e.Attribute("contextRef") != null))
            {
                if (!contextIds.Contains((string)fact.Attribute("contextRef")))
                    throw new XmlException("Fact " + fact.Name + ": no context with id " + (string)fact.Attribute("contextRef") + ".");
                if (fact.Attribute("unitRef") != null && !unitIds.Contains((string)fact.Attribute("unitRef")))
                    throw new XmlException("Fact " + fact.Name + ": no unit with id " + (string)fact.Attribute("unitRef") + ".");
            }
        }
    }
}
