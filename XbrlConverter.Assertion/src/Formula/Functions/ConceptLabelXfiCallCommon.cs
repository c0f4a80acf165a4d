/*
 * Turns the concept named by the first XPath argument into a label string for both concept-label
 * extension functions. The "prefix:name" text is resolved to a namespace through the instance
 * document's prefixes, the concept is found in the DTS, and a key is built from its schema file
 * name and id. The label comes from the first source that is available: the DTS's taxonomy info,
 * its prebuilt label dictionary, or a scan of its label linkbases. The result is an empty sequence
 * when the first or a passed fourth argument is empty or the concept is not found.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using Saxon.Api;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public static class ConceptLabelXfiCallCommon
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public static IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context, DTS dts)
        {
            if (arguments[0].MoveNext())
            {
                string elName = "";
                // The name may arrive as an atomic value (xs:string or xs:QName) or as a node,
                // whose string value is used. Any other item leaves the name empty, which the
                // split check below turns into an empty result.
                if (arguments[0].Current is XdmAtomicValue)
                {
                    elName = ((XdmAtomicValue)arguments[0].Current).GetStringValue();
                }
                else if (arguments[0].Current is XdmNode)
                {
                    elName = ((XdmNode)arguments[0].Current).StringValue;
                }

                // For "p:Assets" this gives ["p", "Assets"]. A name without a colon yields one
                // part, and the call returns an empty sequence.
                string[] args = elName.Split(new char[] { ':' });
                if (args.Length < 2) return EmptyEnumerator<XdmItem>.INSTANCE;

                string ns = dts.InstanceXbrlDoc.NamespaceManager.LookupNamespace(args[0]);
                string name = args[1];

                Concept concept = dts.GetConceptByName(ns, name);
                if (concept == null) return EmptyEnumerator<XdmItem>.INSTANCE;

                // Example: file name "dir/main.xsd" with id "c1" gives schema "main.xsd" and id
                // "main.xsd#c1". When there is no slash past the first character, schema is the
                // full file name followed by "#".
                int i = concept.FileName.LastIndexOf("/");
                string schemaHref = concept.FileName;
                string schema = schemaHref + "#";
                if (i > 0) schema = schemaHref.Substring(i + 1, schemaHref.Length - i - 1);
                string elId = concept.Id;
                string label = "";

                // MoveNext both tests and advances each optional argument, so Current is read
                // below only for arguments found non-empty here.
                bool labelRoleIsOk = arguments.Length > 1 && arguments[1].MoveNext();
                bool labelLangIsOk = arguments.Length > 2 && arguments[2].MoveNext();

                // A fourth argument that is passed but empty ends the call with an empty sequence.
                if (arguments.Length > 3 && !arguments[3].MoveNext()) return EmptyEnumerator<XdmItem>.INSTANCE;

                string labelRole = labelRoleIsOk ? arguments[1].Current.ToString() : "";
                string labelLang = labelLangIsOk ? arguments[2].Current.ToString() : "";
                string labelType = arguments.Length > 3 ? arguments[3].Current.ToString() : "";

                String id = "";
                if (!schema.Equals(""))
                    id = schema + "#" + elId;
                else
                    id = elId;

                Dictionary<string, Dictionary<string, string>> conceptDictLabels = null;

                // With taxonomy info present, the lookup key joins schema and id with no
                // separator, for example "main.xsdc1". It always asks for language "ru" and the
                // standard label role, whatever the role, language and type arguments say.
                if (dts.TaxonomyInfo != null)
                {
                    string conceptKey = schema + elId;
                    var lst = dts.TaxonomyInfo.GetConceptLabelByHref(conceptKey, "ru", "http://www.xbrl.org/2003/role/label");
                    if (lst.Any())
                        label = lst.FirstOrDefault();
                }
                else if (dts.DictLabels.TryGetValue(id, out conceptDictLabels))
                {
                    // In the dictionary the outer key is the fourth argument, defaulting to "ru",
                    // and the inner key is the third argument. With no third argument, the first
                    // entry of the inner dictionary is taken.
                    if (labelType == "")
                    {
                        labelType = "ru";
                    }

                    Dictionary<string, string> conceptDictLabelsLangElements = null;
                    if (conceptDictLabels.TryGetValue(labelType, out conceptDictLabelsLangElements))
                    {
                        if (labelLang == "")
                        {
                            if (conceptDictLabelsLangElements.Any())
                                label = conceptDictLabelsLangElements.First().Value;
                        }
                        else
                        {
                            conceptDictLabelsLangElements.TryGetValue(labelLang, out label);
                        }
                    }
                }
                else
                {
                    log.Info($"ConceptLabelXfiCallCommon не найден concept {id} ");
                    // Fallback scan. Each linkbase is used if its root's first labelLink child has
                    // the role given by the second argument, or any role when that argument is
                    // empty. In it the code looks for a loc whose href starts with the schema and
                    // ends with the concept id; that loc's label attribute becomes the arc source.
                    foreach (var linkbase in dts.LinkbaseDocuments)
                    {
                        var labelLinkElement = linkbase.ThisXDocument.Elements()?.FirstOrDefault()?.Elements().FirstOrDefault(el => el.Name.LocalName == "labelLink");
                        if (labelLinkElement != null && labelLinkElement.Name.LocalName == "labelLink")
                        {
                            var labelLinkAttr = labelLinkElement.Attributes().ToList().FirstOrDefault(a => a.Name.LocalName == "role");
                            if (labelRoleIsOk && !String.IsNullOrEmpty(labelRole) && labelLinkAttr.Value != labelRole)
                                continue;
                            List<XElement> labelLinkElements = labelLinkElement.Elements().ToList();
                            List<XElement> labelLinkLoc = labelLinkElements.Where(el => el.Name.LocalName == "loc").ToList();
                            //найти елемент с href = schemaHref и получить label
                            string labelElementPointer = "";
                            foreach (var loc in labelLinkLoc)
                            {
                                var locAttr = loc.Attributes().ToList();
                                if (locAttr.FirstOrDefault(a => a.Name.LocalName == "href" && a.Value.StartsWith(schema) && a.Value.EndsWith(elId)) != null)
                                {
                                    labelElementPointer = locAttr.FirstOrDefault(a => a.Name.LocalName == "label").Value;
                                    break;
                                }
                            }
                            if (!String.IsNullOrEmpty(labelElementPointer))
                            {
                                //поиск Label. В первом случае ищем pointer в labelArc, во втором в label
                                var labelArcs = labelLinkElements.Where(el => el.Name.LocalName == "labelArc");
                                var labelLinkLabels = labelLinkElements.Where(el => el.Name.LocalName == "label").ToList();
                                string labelFrom = "";
                                // Follows each labelArc from that loc to its target label
                                // resources. A label is taken when its role attribute equals the
                                // third argument (if given) and its lang attribute equals the
                                // fourth argument. The first non-empty label ends all three loops.
                                foreach (var labelArc in labelArcs)
                                {
                                    var labelArcAttr = labelArc.Attributes().ToList();
                                    if (labelArcAttr.FirstOrDefault(a => a.Name.LocalName == "from").Value == labelElementPointer)
                                    {
                                        labelFrom = labelArcAttr.FirstOrDefault(a => a.Name.LocalName == "to").Value;
                                        foreach (var lbl in labelLinkLabels)
                                        {
                                            var lblAttr = lbl.Attributes().ToList();
                                            var role = lblAttr.FirstOrDefault(a => a.Name.LocalName == "role");
                                            var langAttr = lblAttr.FirstOrDefault(a => a.Name.LocalName == "lang");
                                            if (lblAttr.FirstOrDefault(a => a.Name.LocalName == "label").Value != labelFrom)
                                                continue;

                                            if (labelLangIsOk && !String.IsNullOrEmpty(labelLang))
                                            {
                                                if (role == null || role.Value != labelLang)
                                                    continue;
                                            }

                                            if (langAttr != null && langAttr.Value == labelType)
                                            {
                                                label = lbl.Value;
                                                break;
                                            }
                                        }
                                        if (!String.IsNullOrEmpty(label))
                                            break;
                                    }
                                }
                                if (!String.IsNullOrEmpty(label))
                                    break;
                            }
                        }
                    }

                }
                // A single string item is returned even when no label was found, so callers get an
                // empty string rather than an empty sequence in that case.
                return new XdmAtomicValue(label).GetEnumerator();
            }

            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }

    /// <summary>
    /// Exception type carrying a message and, optionally, an inner exception.
    /// </summary>
    internal class XfiException : Exception
    {
        public XfiException(String Message) : base(Message) { }
        public XfiException(String Message, Exception Inner) : base(Message, Inner) { }
    }
}
