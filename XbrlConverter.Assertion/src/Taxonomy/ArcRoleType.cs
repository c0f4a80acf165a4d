/*
 * Builds an arc role type from an arcroleType node of an XML schema. It reads the arcroleURI, id
 * and cyclesAllowed attributes, the text of a definition child, and the usedOn children. Each
 * usedOn qualified name is turned into an XName by looking up its prefix first among the schema's
 * namespace declarations and then among the namespaces in scope on the usedOn node. If the
 * arcroleURI cannot be read or parsed, the error is logged, ArcRoleUri and RoleType stay null, and
 * construction goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using log4net;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Taxonomy
{
    public class ArcRoleType
    {
        private ArcRole roleType = null;
        public string CyclesAllowed { get; private set; }
        public XmlSchema Schema { get; private set; }
        public Uri ArcRoleUri { get; private set; }
        public string Id { get; private set; }
        public string Definition { get; private set; }
        public List<XName> UsedOnReferences { get; private set; }
        public ArcRole RoleType
        {
            get
            {
                return roleType;
            }
        }

        internal ArcRoleType(XmlSchema containingXbrlSchema, XmlNode arcRoleTypeNode)
        {
            Schema = containingXbrlSchema;
            UsedOnReferences = new List<XName>();

            try
            {
                string arcroleURI = XmlUtilities.GetAttributeValue(arcRoleTypeNode, "arcroleURI");

                ArcRoleUri = new Uri(arcroleURI);
                // The arc role is looked up by the absolute form of the URI, so relative or
                // unnormalised attribute text is resolved before the lookup.
                roleType = Arc.GetArcRole(ArcRoleUri.AbsoluteUri);
            }
            catch (Exception e)
            {
                log.Error("Validation error on schema:", e);
            }

            Id = XmlUtilities.GetAttributeValue(arcRoleTypeNode, "id");

            CyclesAllowed = XmlUtilities.GetAttributeValue(arcRoleTypeNode, "cyclesAllowed");

            // ArcRoleUri is null here when the URI step failed, hence the null-conditional call.
            log.Debug("Creating ArcRoleType: " + ArcRoleUri?.ToString() + "-" + Id + " CyclesAllowed:" + CyclesAllowed);

            foreach (XmlNode item in arcRoleTypeNode.ChildNodes)
            {

                // If several definition children exist, the last one wins.
                if (item.LocalName.Equals("definition"))
                {
                    Definition = item.InnerText;
                }
                if (item.LocalName.Equals("usedOn"))
                {
                    // For example, "link:calculationArc" gives the prefix "link" and the local
                    // name "calculationArc"; with no colon the prefix is empty and is matched
                    // against the schema's default namespace declaration.
                    string valueQN = item.InnerText; //UsedOn - как правило qname линкбазного элемента, примененного в данном контексте
                    string prefix = GetPrefix(valueQN);
                    string ns = "";
                    
                    // не могу додуматься, как в один вызов получить ns по префиксу в XmlSchema
                    foreach (XmlQualifiedName item2 in containingXbrlSchema.Namespaces.ToArray())
                    {
                        if (item2.Name.Equals(prefix))
                        {
                            ns = item2.Namespace;
                            break;
                        }
                    }
                    // No schema declaration matched, so the namespace is resolved from the
                    // prefixes in scope on the usedOn node itself.
                    if (ns.Equals(""))
                    {
                        ns= item.GetNamespaceOfPrefix(prefix);
                    }
                    XNamespace ns2 = (XNamespace)ns;
                    // Any exception while building the name is swallowed, so that usedOn entry is
                    // simply not added to UsedOnReferences.
                    try
                    {
                        XName Qname = ns2 + GetLocalName(valueQN);
                        UsedOnReferences.Add(Qname);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

        }
        /// <summary>
        /// Returns the second colon-separated part, trimmed, or the whole trimmed text when there
        /// is no colon; "a:b:c" gives "b".
        /// </summary>
        string GetLocalName(string valueQN)
        {
            //при текущих условиях - пустой префикс
            string[] valueStr = valueQN.Split(':');
            if (valueStr.Count() > 1)
            {
                return valueStr[1].Trim();
            }
            else
            {
                return valueStr[0].Trim();

            }
        }
        /// <summary>
        /// Returns the text before the first colon, untrimmed, or an empty string when there is no
        /// colon.
        /// </summary>
        string GetPrefix(string valueQN)
        {
            //при текущих условиях - пустой префикс

            string[] valueStr = valueQN.Split(':');
            if (valueStr.Count() > 1)
            {
                return valueStr[0];
            }
            else
            {
                return "";

            }
        }
        private static readonly ILog log
      = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


    }
}
