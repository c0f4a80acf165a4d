/*
 * Parses one linkbase file as soon as it is built. The constructor hands the file to the
 * XbrlDocument base, then ReadLinkbaseNode walks the root's children and wraps each xlink extended
 * link as an ExtendedLink. Label and definition links are always taken, and every extended link is
 * taken when the namespace manager knows a "variable" prefix. Each kept link then gets lookup
 * tables: arcs grouped by their from label, and resources grouped by label and by id. When the DTS
 * has no TaxonomyInfo, the first labelLink is also read straight from the XML into Dts.DictLabels.
 * Errors are logged at Info level and are not rethrown.
 */
using log4net;
using System.Reflection;
using XbrlConverter.Assertion.Taxonomy;
using System.Xml;
using System.Xml.Linq;
using static XbrlConverter.Assertion.Linkbase.ExtendedLink;
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Linkbase
{
    /// <summary>
    /// Class represents a one concrete linkbase file.
    /// </summary>
    public class LinkbaseDocument : XbrlDocument
    {
        protected static readonly ILog log = LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);

        private XElement linkbaseElement;
        private string roleLinkbaseRef;
        private List<ExtendedLink> extendedLinks;

        public string RoleLinkbaseRef
        {
            get => roleLinkbaseRef;
            set => roleLinkbaseRef = value;
        }

        public List<ExtendedLink> ExtendedLinks
        {
            get => extendedLinks;
            set => extendedLinks = value;
        }

        /// <summary>
        /// Class constructor performing parsing operations.
        /// </summary>
        public LinkbaseDocument(DTS dtsXbrl, string baseAttr, string linkbaseFilename, string role, XmlUrlResolver resolver)
            : base(dtsXbrl, linkbaseFilename, "", baseAttr, resolver )
        {
            // The list must exist before ReadLinkbaseNode runs, because that method adds to it
            // through the ExtendedLinks property.
            extendedLinks = new();
            roleLinkbaseRef = role;
            // Parsing happens inside the constructor, so it relies on ThisXDocument and
            // NamespaceManager having been set by the base constructor.
            ReadLinkbaseNode();
        }

        /// <summary>
        /// Method responsible for reading and processing the root node of the linkbase.
        /// </summary>
        private void ReadLinkbaseNode()
        {
            // The root is the linkbase element; only its direct children are scanned below.
            linkbaseElement = ThisXDocument.Root;

            // Processing linkbase inner tag content.
            bool variableMode = this.NamespaceManager.HasNamespace("variable");

            // Scanning and processing inner tags contented by linkbase node.
            foreach (var arc in linkbaseElement.Elements())
            {
                var namespaceXlink = (XNamespace)"http://www.w3.org/1999/xlink";
                // A child without xlink:type gets an empty string, so the Equals check below is
                // false and the child is skipped rather than throwing.
                string xlinkType = (string)arc.Attribute(namespaceXlink + "type") ?? string.Empty;
                string xlinkName = arc.Name.LocalName ?? string.Empty;
                // Processing extended link.
                if (xlinkType.Equals("extended"))
                {
                    // Only processing 'labelLink' and 'definitionLink' links (not including
                    // other tags like 'usedOn'), or every extended link in variable mode.
                    if ((xlinkName.Equals("labelLink") || xlinkName.Equals("definitionLink")) | variableMode)
                    {
                        // Each ExtendedLink gets its element, the linkbase root and this document,
                        // in file order.
                        ExtendedLinks.Add(new ExtendedLink(arc, linkbaseElement, this));
                    }
                }
            }

            // These are declared outside the try blocks so the catch handlers can log which link
            // or key was being processed when the failure happened.
            var loc_id_genlink = "";
            var id_arc = "";
            var id_res = "";
            // An exception that escapes the inner try blocks ends indexing for every remaining
            // link, though entries already added are kept.
            try
            {
                foreach (ExtendedLink genlink in ExtendedLinks)
                {
                    loc_id_genlink = genlink.ExtendedLinkRole.ToString();
                    foreach (Arc arc in genlink.Arcs)
                    {
                        try
                        {
                            // Arcs are grouped by FromId, so all arcs leaving one label share a
                            // single list. For example, two arcs whose FromId is "loc_A" end up in
                            // DictArcs["loc_A"], in the order of genlink.Arcs.
                            id_arc = arc.FromId;
                            List<Arc> arclist = null;
                            genlink.DictArcs.TryGetValue(id_arc, out arclist);
                            if (arclist == null)
                            {
                                arclist = new List<Arc>();
                                genlink.DictArcs.Add(id_arc, arclist);
                            }
                            arclist.Add(arc);
                        }
                        catch (Exception e)
                        {
                            log.Info("Dictionary ARc Build ADD  err link role={id_genlink} FromId = {id_arc}\\n " + e.Message);
                        }
                    }
                    // Each resource is indexed twice: by Label in DictResource and by Id in
                    // DictResourceId, and each key can hold several resources.
                    foreach (Resource resource in genlink.Resources)
                    {

                        try
                        {
                            id_res = resource.Label;
                            List<Resource> reslist = null;
                            genlink.DictResource.TryGetValue(id_res, out reslist);
                            if (reslist == null)
                            {
                                reslist = new List<Resource>();
                                genlink.DictResource.Add(id_res, reslist);
                            }
                            reslist.Add(resource);

                            // Both indexes share one try block, so if the Label step throws, the
                            // Id step for that resource is skipped. A base Resource without an id
                            // attribute has Id "", so all such resources fall under the "" key.
                            id_res = resource.Id;
                            reslist = null;
                            genlink.DictResourceId.TryGetValue(id_res, out reslist);
                            if (reslist == null)
                            {
                                reslist = new List<Resource>();
                                genlink.DictResourceId.Add(id_res, reslist);
                            }
                            reslist.Add(resource);


                        }
                        catch (Exception e)
                        {

                            log.Info("Dictionary Resource Build ADD  err link role={id_genlink} ResourceLabel = {id_res}\\n " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {

                log.Info("Dictionary arc Build  err " + loc_id_genlink + "\n " + e.Message);

            }

            // The label dictionary is built here only when the DTS has no TaxonomyInfo. The whole
            // block sits in one try, so one bad element stops the build, but entries already added
            // to Dts.DictLabels remain.
            if (Dts.TaxonomyInfo == null)
                try
                {

                    // получаем первый тэг
                    var firstEl = ThisXDocument.Elements().FirstOrDefault();
                    // получаем первый тэг 'labelLink'
                    var labelArcEL = firstEl?.Elements().FirstOrDefault(el => el.Name.LocalName == "labelLink");

                    // Only the first labelLink under the root is read; any later labelLink
                    // elements are not used here.
                    if (labelArcEL != null && labelArcEL.Name.LocalName == "labelLink")
                    {
                        // Children are split by local name only, so their namespace is not
                        // checked.
                        var labLinkChildsEL = labelArcEL.Elements().ToList();
                        //loc элементы
                        var labLocEL = labLinkChildsEL.Where(el => el.Name.LocalName == "loc").ToList();
                        //labelarc элементы
                        var labArcEL = labLinkChildsEL.Where(el => el.Name.LocalName == "labelArc").ToList();
                        //label элементы
                        var labLabEL = labLinkChildsEL.Where(el => el.Name.LocalName == "label").ToList();
                        // dictArcEL maps an arc's from value to its arcs, and dictLabEL maps a
                        // label element's label attribute to its elements. Both take a lookup from
                        // a locator label to its arcs, and from an arc's to value to its label
                        // texts, down to a dictionary hit.
                        var dictArcEL = new Dictionary<string, List<XElement>>();
                        var dictLabEL = new Dictionary<string, List<XElement>>();
                        List<XElement> list = null;
                        //заполняем словарь лэйбл-арка 
                        foreach (XElement a in labArcEL)
                        {
                            //получаем значение аттрибута from в тэге
                            var key = a.Attributes().ToList().FirstOrDefault(a => a.Name.LocalName == "from").Value;
                            // An arc with no from attribute throws on the line above, and the
                            // outer catch then ends the whole label build.
                            if (!dictArcEL.TryGetValue(key, out list))
                            {
                                list = new List<XElement>();
                                dictArcEL.Add(key, list);
                            }
                            list.Add(a);
                        }
                        //заполняем словарь лэйбл-лэйбл
                        foreach (XElement l in labLabEL)
                        {
                            //получаем значение аттрибута label в тэге
                            var key = l.Attributes().ToList().FirstOrDefault(a => a.Name.LocalName == "label").Value;
                            if (!dictLabEL.TryGetValue(key, out list))
                            {
                                list = new List<XElement>();
                                dictLabEL.Add(key, list);
                            }
                            list.Add(l);
                        }

                        // These are held outside the loop so the check after it sees the values of
                        // the last locator processed.
                        var elLocHrefEL = "";
                        var elLocLabEL = "";
                        //проходим по локаторам
                        foreach (XElement l in labLocEL)
                        {
                            var locAttr = l.Attributes().ToList();
                            // The href is used exactly as written (not URL-decoded) as the outer
                            // key of DictLabels.
                            elLocHrefEL = locAttr.FirstOrDefault(a => a.Name.LocalName == "href").Value;
                            elLocLabEL = locAttr.FirstOrDefault(a => a.Name.LocalName == "label").Value;
                            // A locator with an empty label is skipped and adds nothing.
                            if (!string.IsNullOrEmpty(elLocLabEL))
                            {
                                Dictionary<string, Dictionary<string, string>> reslink = null;
                                // DictLabels is nested as href, then language, then role, then
                                // text. The href entry is created even when no arcs or labels are
                                // found for it later.
                                if (!Dts.DictLabels.TryGetValue(elLocHrefEL, out reslink))
                                {
                                    reslink = new Dictionary<string, Dictionary<string, string>>();
                                    Dts.DictLabels.Add(elLocHrefEL, reslink);
                                }
                                string lab_key_arc_to = "";

                                //получаем арки, выходящие из локатора
                                if (!dictArcEL.TryGetValue(elLocLabEL, out list))
                                {
                                    // A locator that no arc starts from leaves only its empty href
                                    // entry behind.
                                    log.Info("нет для " + elLocLabEL + " арок");
                                }
                                else
                                {
                                    //проходим по массиву Arc 
                                    foreach (XElement k in list)
                                    {
                                        var arcAttr = k.Attributes().ToList();
                                        // Every arc in this list was stored under this same from
                                        // value, so the check holds for each of them.
                                        if (arcAttr.FirstOrDefault(a => a.Name.LocalName == "from").Value == elLocLabEL)
                                        {
                                            //получаем значение aттрибута to
                                            lab_key_arc_to = arcAttr.FirstOrDefault(a => a.Name.LocalName == "to").Value;
                                            // An arc whose to value matches no label element is
                                            // logged and skipped.
                                            if (!dictLabEL.TryGetValue(lab_key_arc_to, out var list3))
                                            {
                                                log.Info("нет для " + elLocLabEL + " элементов " + lab_key_arc_to);
                                            }
                                            else
                                            {
                                                foreach (var lab in list3)
                                                {
                                                    var labAttr = lab.Attributes().ToList();
                                                    // A label without a role attribute is filed under
                                                    // the standard label role URI.
                                                    var labRole = labAttr.FirstOrDefault(a => a.Name.LocalName == "role")?.Value ?? "http://www.xbrl.org/2003/role/label";
                                                    // The xml:lang attribute is matched by local name
                                                    // only. A label without it throws here, which ends
                                                    // the build through the outer catch.
                                                    var labLang = labAttr.FirstOrDefault(a => a.Name.LocalName == "lang").Value;
                                                    if (labAttr.FirstOrDefault(a => a.Name.LocalName == "label").Value == lab_key_arc_to)
                                                    {
                                                        Dictionary<string, string> reslinklab = null;
                                                        if (!reslink.TryGetValue(labLang, out reslinklab))
                                                        {
                                                            reslinklab = new Dictionary<string, string>();
                                                            reslink.Add(labLang, reslinklab);
                                                        }
                                                        // Empty label text is ignored. Only the first text
                                                        // for a given href, language and role is kept, and
                                                        // later ones are just logged. For example, two
                                                        // English labels with the standard role keep the
                                                        // first one's text.
                                                        if (lab.Value != "")
                                                        {
                                                            string ssss = null;
                                                            if (!reslinklab.TryGetValue(labRole, out ssss))
                                                            {
                                                                reslinklab.Add(labRole, lab.Value);
                                                            }
                                                            else
                                                            {
                                                                log.Info($"Dictionary Labels build exist: {elLocHrefEL}, {labLang}, {labRole},{lab.Value}");
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // This looks only at the last locator's label, and logs its href when that
                        // label was empty.
                        if (string.IsNullOrEmpty(elLocLabEL))
                        {
                            log.Info("Dictionary Labels build elLocLabel = " + elLocHrefEL);
                        }

                    }

                }
                catch (Exception e)
                {

                    // The logged role is the last one set in the arc and resource indexing loop,
                    // not anything from the label build.
                    log.Info("Dictionary Labels build  err " + loc_id_genlink + "\n " + e.Message);

                }
        }
    }
}
