/*
 * Parses a label linkbase file with a forward-only XmlTextReader and turns it into a
 * LabelLinkbaseBO holding one LabelBO per resolved label arc. FillMembers walks the XML once and
 * stores each labelLink, label, labelArc, loc and roleRef element in an integer-keyed dictionary,
 * indexing it in a hash-keyed table of candidate ids as it goes. Child elements are stamped with
 * _currentLabelLink_Id, which is set when their enclosing labelLink start tag is read.
 * BuildLabelLinkbaseObject then follows each arc's from attribute to a locator and its to
 * attribute to a label element in the same link. Each read clears the state left by an earlier
 * call before parsing again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TaxonomyReader.Model.XmlObject;
using TaxonomyReader.Hash;
using TaxonomyReader.Helper;


namespace TaxonomyReader.Controller
{
    /// <summary>
    /// Reads one label linkbase file whose path is fixed at construction; the instance can be read
    /// repeatedly, and each read rebuilds all collections.
    /// </summary>
    internal class LabelLinkbaseXmlReader : LinkbaseXmlReaderBase, IDisposable
    {
        /// <summary>
        /// Each element dictionary is keyed by its Count at insertion time, so keys run 0, 1, 2 and
        /// so on, and these keys are the ids stored in the lookup tables below.
        /// </summary>
        private Dictionary<int, LabelElement> _labelElements = new Dictionary<int, LabelElement>();
        private Dictionary<int, LabelArc> _labelArcs = new Dictionary<int, LabelArc>();
        private Dictionary<int, LabelLink> _labelLinks = new Dictionary<int, LabelLink>();
        private Dictionary<int, Locator> _locators = new Dictionary<int, Locator>();
        private Dictionary<int, RoleRef> _roleRefs = new Dictionary<int, RoleRef>();

        /// <summary>
        /// Maps a hash of (labelLink id, xlink label) to indexes in _labelElements; the Find
        /// methods recheck the real id and label, so an entry whose hash merely matches is not
        /// returned.
        /// </summary>
        private HashTable<int, List<int>> Keys_LabelElements_LabelLinkId_Label = new HashTable<int, List<int>>();
        /// <summary>
        /// Maps a hash of the labelLink id alone to the indexes of every arc read inside that link.
        /// </summary>
        private HashTable<int, List<int>> Keys_LabelArcs_LabelLinkId = new HashTable<int, List<int>>();
        /// <summary>
        /// Maps a hash of (labelLink id, locator label) to indexes in _locators, used to resolve an
        /// arc's from attribute.
        /// </summary>
        private HashTable<int, List<int>> Keys_Locs_LabelLinkId_Label = new HashTable<int, List<int>>();
        /// <summary>
        /// Maps a hash of the roleURI to indexes in _roleRefs, used to test whether a link's role
        /// was declared.
        /// </summary>
        private HashTable<int, List<int>> Keys_RoleRefs_RoleURI = new HashTable<int, List<int>>();

        /// <summary>
        /// False only before the first read, when the collections are still freshly constructed.
        /// </summary>
        private bool _needReInit;
        /// <summary>
        /// Id of the most recently opened labelLink; loc, label and labelArc elements copy it so
        /// they can later be matched to their own link.
        /// </summary>
        private int _currentLabelLink_Id = 0;
        /// <summary>
        /// Full file path; only its last backslash-separated segment is reported as the linkbase
        /// Href.
        /// </summary>
        private readonly string _labelLinkPath = string.Empty;

        #region PUBLIC METHODS
        /// <summary>
        /// Whitespace-only and empty paths are rejected with the same ArgumentNullException as
        /// null.
        /// </summary>
        internal LabelLinkbaseXmlReader(string labelLinkPath)
        {
            if (string.IsNullOrWhiteSpace(labelLinkPath))
                throw new ArgumentNullException("labelLinkPath");

            _labelLinkPath = labelLinkPath;
        }

        /// <summary>
        /// Parses the file from disk on every call, so a changed file gives a new result.
        /// </summary>
        internal LabelLinkbaseBO ReadLabelLinkbase()
        {
            // The first call skips clearing; every later call empties the collections so elements
            // from the previous read do not appear twice.
            if (_needReInit)
                ReInitMembers();
            _needReInit = true;

            FillMembers();
            return BuildLabelLinkbaseObject();
        }
        #endregion

        #region PRIVATE METHODS
        private LabelLinkbaseBO BuildLabelLinkbaseObject()
        {
            LabelLinkbaseBO returnObject = new LabelLinkbaseBO
            {
                Labels = new List<LabelBO>()
            };            

            // Example: "C:\\tax\\lab.xml" gives "lab.xml"; a path that uses only forward slashes
            // is kept whole.
            string[] hrefParts = _labelLinkPath.Split('\\');
            returnObject.Href = hrefParts[hrefParts.Length - 1];
            
            if (_labelLinks.Count > 0)
            {
                LabelLink labelLink = null;
                Int32 labelLinkHashCode;
                List<int> filteredIds = null;

                LabelArc labelArc = null;
                LabelBO labelBO = null;
                Locator locator = null;
                LabelElement labelElement = null;

                foreach (int key in _labelLinks.Keys)
                {
                    labelLink = _labelLinks[key];
                    // The role string is hashed only to narrow the candidate roleRefs; FindRoleRef
                    // compares the exact URI.
                    labelLinkHashCode = HashCodeGenerator.GetHashFromString(labelLink.Role);

                    // A link is used only if a roleRef with exactly its role URI was read, or its
                    // role is the default link role; links with any other role contribute no
                    // labels.
                    if (FindRoleRef(GetFilteredIds(Keys_RoleRefs_RoleURI, labelLinkHashCode), labelLink.Role) != null
                        || String.Equals(labelLink.Role, ROLE_REF_DEFAULT_STRING, StringComparison.Ordinal))
                    {
                        // The same variable is reused, now as the hash of the link id, to fetch
                        // all arcs of this link.
                        labelLinkHashCode = HashCodeGenerator.GetHashFromInt(key);
                        filteredIds = GetFilteredIds(Keys_LabelArcs_LabelLinkId, labelLinkHashCode);

                        if (filteredIds.Count > 0)
                        {
                            for (int i = 0; i < filteredIds.Count; i++)
                            {
                                labelArc = _labelArcs[filteredIds[i]];
                                // The link id check rejects arcs that only share the hash, and
                                // arcs marked with the prohibit use value produce no label.
                                if (labelArc.LabelLink_Id.Equals(key) && !String.Equals(labelArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                                {
                                    // The arc's from attribute names a locator inside the same
                                    // link, so the lookup key combines link id and label.
                                    labelLinkHashCode = HashCodeGenerator.GetHashFromComplex(key, labelArc.From);
                                    locator = FindLocator(GetFilteredIds(Keys_Locs_LabelLinkId_Label, labelLinkHashCode), key, labelArc.From);

                                    if (locator != null)
                                    {
                                        labelLinkHashCode = HashCodeGenerator.GetHashFromComplex(key, labelArc.To);
                                        // The arc's to attribute names a label element inside the
                                        // same link, found the same way.
                                        labelElement = FindLabelElement(GetFilteredIds(Keys_LabelElements_LabelLinkId_Label, labelLinkHashCode), key, labelArc.To);

                                        if (labelElement != null)
                                        {
                                            // Href keeps only the file name and fragment of the
                                            // locator; a label element without a role gets the
                                            // standard label role text.
                                            labelBO = new LabelBO
                                            {
                                                Href = GetHref(locator.Href),
                                                LabelId = labelElement.Id,
                                                LabelRole = string.IsNullOrWhiteSpace(labelElement.Role)
                                                    ? _labelRoleToDescriptionString                                                    
                                                    : labelElement.Role,
                                                Label = labelElement.Text,
                                                Language = labelElement.Lang
                                            };
                                            
                                            ArcRole tmpArcRole;
                                            // Enum.TryParse works on the raw attribute text and is
                                            // case-sensitive; any value that is not an ArcRole
                                            // member name or number, including a missing
                                            // attribute, becomes ArcRole.Linkbase.
                                            if (Enum.TryParse<ArcRole>(labelArc.ArcRole, out tmpArcRole))
                                                labelBO.ArcRole = tmpArcRole;
                                            else
                                                labelBO.ArcRole = ArcRole.Linkbase;

                                            ArcUse tmpArcUse;
                                            // A missing or unrecognised use attribute becomes
                                            // ArcUse.use.
                                            if (Enum.TryParse<ArcUse>(labelArc.Use, out tmpArcUse))
                                                labelBO.Use = tmpArcUse;
                                            else
                                                labelBO.Use = ArcUse.use;

                                            returnObject.Labels.Add(labelBO);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return returnObject;
        }

        /// <summary>
        /// Scans the candidate ids in order and returns the first roleRef whose URI matches
        /// exactly; an empty list or no match returns null.
        /// </summary>
        private RoleRef FindRoleRef(List<int> roleRefIds, string roleURI)
        {
            RoleRef roleRef = null;
            for (int i = 0; i < roleRefIds.Count; i++)
            {
                roleRef = _roleRefs[roleRefIds[i]];
                if (String.Equals(roleRef.RoleURI, roleURI, StringComparison.Ordinal))
                    break;
                roleRef = null;
            }
            return roleRef;
        }

        /// <summary>
        /// Returns the first candidate locator that belongs to the given link and has the given
        /// label, or null.
        /// </summary>
        private Locator FindLocator(List<int> locatorIds, int labelLinkId, string label)
        {
            Locator loc = null;
            for (int i = 0; i < locatorIds.Count; i++)
            {
                loc = _locators[locatorIds[i]];
                if (loc.Parent_Id.Equals(labelLinkId) && String.Equals(loc.Label, label, StringComparison.Ordinal))
                    break;
                loc = null;
            }
            return loc;
        }

        /// <summary>
        /// Same search as FindLocator but over label elements; the parameter holds label element
        /// indexes.
        /// </summary>
        private LabelElement FindLabelElement(List<int> locatorIds, int labelLinkId, string label)
        {
            LabelElement labelElement = null;
            for (int i = 0; i < locatorIds.Count; i++)
            {
                labelElement = _labelElements[locatorIds[i]];
                if (labelElement.LabelLink_Id.Equals(labelLinkId) && String.Equals(labelElement.Label, label, StringComparison.Ordinal))
                    break;
                labelElement = null;
            }
            return labelElement;
        }

        private void FillMembers()
        {
            // Holds the qualified names of the open, non-empty ancestors so each element's
            // immediate parent can be checked with Peek.
            Stack<string> xmlParents = new Stack<string>();
            string xmlParent = string.Empty;

            using (XmlTextReader xmlReader = new XmlTextReader(_labelLinkPath))
            {
                // With no resolver set, the reader does not fetch external resources such as a
                // DTD.
                xmlReader.XmlResolver = null;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (String.Equals(xmlReader.LocalName, "labelLink", StringComparison.OrdinalIgnoreCase))
                        {
                            xmlParent = xmlParents.Peek();
                            // EndsWith on the qualified name accepts any prefix, e.g.
                            // "link:linkbase"; an empty labelLink is not recorded because it can
                            // have no children.
                            if (xmlParent.EndsWith("linkbase", StringComparison.OrdinalIgnoreCase)
                                && !xmlReader.IsEmptyElement)
                                FillLabelLinks(xmlReader);
                        }
                        else if (String.Equals(xmlReader.LocalName, "label", StringComparison.OrdinalIgnoreCase))
                        {
                            xmlParent = xmlParents.Peek();
                            // Only a label directly inside a labelLink is stored; label elements
                            // elsewhere are ignored.
                            if (xmlParent.EndsWith("labelLink", StringComparison.OrdinalIgnoreCase))
                                FillLabelElements(xmlReader);
                        }
                        else if (String.Equals(xmlReader.LocalName, "labelArc", StringComparison.OrdinalIgnoreCase))
                        {
                            xmlParent = xmlParents.Peek();
                            if (xmlParent.EndsWith("labelLink", StringComparison.OrdinalIgnoreCase))
                                FillLabelArcs(xmlReader);
                        }
                        else if (String.Equals(xmlReader.LocalName, "loc", StringComparison.OrdinalIgnoreCase))
                        {
                            xmlParent = xmlParents.Peek();
                            if (xmlParent.EndsWith("labelLink", StringComparison.OrdinalIgnoreCase))
                                FillLocators(xmlReader);
                        }
                        else if (String.Equals(xmlReader.LocalName, "roleRef", StringComparison.OrdinalIgnoreCase))
                        {
                            xmlParent = xmlParents.Peek();
                            // roleRef is accepted only as a direct child of linkbase.
                            if (xmlParent.EndsWith("linkbase", StringComparison.OrdinalIgnoreCase))
                                FillRoleRefs(xmlReader);
                        }

                        // The Fill methods leave the reader on an attribute; moving back to the
                        // element lets the checks below read the element itself.
                        if (xmlReader.NodeType != XmlNodeType.Element)
                        {
                            xmlReader.MoveToElement();
                        }
                        // Empty elements have no end tag and are not pushed; a label whose text
                        // was read by ReadString already sits on its end tag, so MoveToContent
                        // reports EndElement and it is not pushed either, which keeps the stack
                        // balanced.
                        if (xmlReader.MoveToContent() != XmlNodeType.EndElement && !xmlReader.IsEmptyElement)
                        {
                            xmlParents.Push(xmlReader.Name);
                        }
                    }
                    else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        xmlParent = xmlParents.Peek();
                        // An end tag is popped only when it matches the top name; end tags of
                        // elements that were never pushed leave the stack unchanged.
                        if (String.Equals(xmlReader.Name, xmlParent, StringComparison.Ordinal))
                            xmlParents.Pop();
                    }
                }
            }
        }
        
        private void FillRoleRefs(XmlTextReader reader)
        {
            RoleRef roleRef = new RoleRef();
            // Count before adding gives the next sequential id, e.g. 0 for the first roleRef.
            int index = _roleRefs.Count;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                
                // Attributes are matched by local name ignoring case, so "xlink:href" matches
                // "href".
                if(String.Equals(reader.LocalName, "roleURI", StringComparison.OrdinalIgnoreCase))
                    roleRef.RoleURI = reader.Value;
                else if(String.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                    roleRef.Type = reader.Value;
                else if(String.Equals(reader.LocalName, "href", StringComparison.OrdinalIgnoreCase))
                    roleRef.Href = reader.Value;              
            }

            _roleRefs.Add(index, roleRef);
            SetRoleRefsSearchKeys(index, roleRef);
        }

        private void SetRoleRefsSearchKeys(int roleRefIndex, RoleRef roleRef)
        {
            int hashValue = HashCodeGenerator.GetHashFromString(roleRef.RoleURI);
            List<int> filteredIds;
            if (Keys_RoleRefs_RoleURI.TryGetValue(hashValue, out filteredIds))
            {
                if (!filteredIds.Contains(roleRefIndex))
                {
                    filteredIds.Add(roleRefIndex);
                }
            }
            else
            {
                Keys_RoleRefs_RoleURI.Add(hashValue, new List<int>() { roleRefIndex });
            }
        }

        private void FillLocators(XmlTextReader reader)
        {
            Locator loc = new Locator();
            int index = _locators.Count;

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (String.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    loc.Type = reader.Value;
                }
                else if (String.Equals(reader.LocalName, "href", StringComparison.OrdinalIgnoreCase))
                {
                    loc.Href = reader.Value;
                }
                else if (String.Equals(reader.LocalName, "label", StringComparison.OrdinalIgnoreCase))
                {
                    loc.Label = reader.Value;
                }
            }
            
            // Links the locator to the labelLink opened most recently, which is its enclosing
            // link.
            loc.Parent_Id = _currentLabelLink_Id;
            _locators.Add(index, loc);
            SetLocatorsSearchKeys(index, loc, _currentLabelLink_Id);
        }

        private void SetLocatorsSearchKeys(int locatorIndex, Locator locator, int currentLabelLink_Id)
        {
            //Create hash first from labellink_id and label attribute for filtering possibilities.
            int hashValue = HashCodeGenerator.GetHashFromComplex(currentLabelLink_Id, locator.Label);
            List<int> filteredIds;
            if (Keys_Locs_LabelLinkId_Label.TryGetValue(hashValue, out filteredIds))
            {
                if (!filteredIds.Contains(locatorIndex))
                {
                    filteredIds.Add(locatorIndex);
                }
            }
            else
            {
                Keys_Locs_LabelLinkId_Label.Add(hashValue, new List<int>() { locatorIndex });
            }
        }

        private void FillLabelArcs(XmlTextReader reader)
        {
            // The arc takes its link id from _currentLabelLink_Id in the same way as locators.
            LabelArc labelArc = new LabelArc();
            int index = _labelArcs.Count;

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                // Attributes that are not listed here are skipped.
                if (String.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.Type = reader.Value;
                }
                else if (String.Equals(reader.LocalName, "arcRole", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.ArcRole = reader.Value;
                }
                else if (String.Equals(reader.LocalName, "from", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.From = reader.Value;
                }
                else if (String.Equals(reader.LocalName, "to", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.To = reader.Value;
                }
                else if (String.Equals(reader.LocalName, "use", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.Use = reader.Value;
                }
                else if (String.Equals(reader.LocalName, "title", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.Title = reader.Value;
                }
            }

            labelArc.LabelLink_Id = _currentLabelLink_Id;
            _labelArcs.Add(index, labelArc);
            SetLabelArcsSearchKeys(index, labelArc, _currentLabelLink_Id);
        }

        private void SetLabelArcsSearchKeys(int labelArcIndex, LabelArc labelArc, int currentLabelLink_Id)
        {
            //Create hash first from labellink_id for filtering possibilities.
            int hashValue = HashCodeGenerator.GetHashFromInt(currentLabelLink_Id);
            List<int> filteredIds;
            if (Keys_LabelArcs_LabelLinkId.TryGetValue(hashValue, out filteredIds))
            {
                if (!filteredIds.Contains(labelArcIndex))
                {
                    filteredIds.Add(labelArcIndex);
                }
            }
            else
            {
                Keys_LabelArcs_LabelLinkId.Add(hashValue, new List<int>() { labelArcIndex });
            }
        }

        private void FillLabelElements(XmlTextReader reader)
        {
            // Next sequential id, e.g. 3 when three label elements are already stored.
            Int32 index = _labelElements.Count;
            LabelElement labelElement = new LabelElement();

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (String.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    labelElement.Type = reader.Value;
                }
                if (String.Equals(reader.LocalName, "id", StringComparison.OrdinalIgnoreCase))
                {
                    labelElement.Id = reader.Value;
                }
                if (String.Equals(reader.LocalName, "role", StringComparison.OrdinalIgnoreCase))
                {
                    labelElement.Role = reader.Value;
                }
                if (String.Equals(reader.LocalName, "lang", StringComparison.OrdinalIgnoreCase))
                {
                    labelElement.Lang = reader.Value;
                }
                if (String.Equals(reader.LocalName, "label", StringComparison.OrdinalIgnoreCase))
                {
                    labelElement.Label = reader.Value;
                }
            }

            // Returns from the last attribute to the element so IsEmptyElement and IsStartElement
            // describe the label element itself.
            reader.MoveToElement();
            if (!reader.IsEmptyElement && reader.IsStartElement())
            {
                // ReadString returns the element's text and leaves the reader on its end tag,
                // which FillMembers relies on when deciding what to push.
                labelElement.Text = reader.ReadString();
            }

            // Text stays null for an empty label element.
            labelElement.LabelLink_Id = _currentLabelLink_Id;
            _labelElements.Add(index, labelElement);
            SetlabelElementsSearchKeys(index, labelElement, _currentLabelLink_Id);
        }

        private void SetlabelElementsSearchKeys(int labelElementIndex, LabelElement labelElement, int currentLabelLink_Id)
        {
            //Create hash first from labellink_id and label attribute for filtering possibilities.
            int hashValue = HashCodeGenerator.GetHashFromComplex(currentLabelLink_Id, labelElement.Label);
            List<int> filteredIds;
            if (Keys_LabelElements_LabelLinkId_Label.TryGetValue(hashValue, out filteredIds))
            {
                if (!filteredIds.Contains(labelElementIndex))
                {
                    filteredIds.Add(labelElementIndex);
                }
            }
            else
            {
                Keys_LabelElements_LabelLinkId_Label.Add(hashValue, new List<int>() { labelElementIndex });
            }
        }

        private void FillLabelLinks(XmlTextReader reader)
        {
            // The new link's id is the count before adding, e.g. 0 for the first link; later child
            // elements use this value until the next labelLink.
            _currentLabelLink_Id = _labelLinks.Count;
            LabelLink labelLink = new LabelLink();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (String.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    labelLink.Type = reader.Value;
                }
                else if (String.Equals(reader.LocalName, "role", StringComparison.OrdinalIgnoreCase))
                {
                    labelLink.Role = reader.Value;
                }
            }

            _labelLinks.Add(_currentLabelLink_Id, labelLink);
        }

        /// <summary>
        /// Clears every lookup table and element dictionary and resets the link id counter so the
        /// next read starts numbering from 0.
        /// </summary>
        private void ReInitMembers()
        {
            Keys_LabelElements_LabelLinkId_Label.Clear();
            Keys_LabelArcs_LabelLinkId.Clear();
            Keys_Locs_LabelLinkId_Label.Clear();
            Keys_RoleRefs_RoleURI.Clear();

            _labelElements.Clear();
            _labelArcs.Clear();
            _labelLinks.Clear();
            _locators.Clear();
            _roleRefs.Clear();

            _currentLabelLink_Id = 0;
            _needReInit = false;
        }

        /// <summary>
        /// Only clears the collected data; the path is kept, so ReadLabelLinkbase can still be
        /// called afterwards.
        /// </summary>
        public void Dispose()
        {
            ReInitMembers();
        }
        #endregion
    }
}
