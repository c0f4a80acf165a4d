/*
 * Parses a label linkbase XML file into a LabelLinkbaseBO in two phases. FillMembers streams the
 * file once, copying each recognised labelLink, loc, labelArc, label and roleRef element into a
 * dictionary under a sequential index and registering that index in a hash lookup table. Loc, arc
 * and label records also carry the index of the labelLink that enclosed them.
 * BuildLabelLinkbaseObject then walks the stored links and resolves each arc's from and to,
 * through the lookup tables, to a locator and a label element in the same link. It emits one
 * LabelBO per resolved arc. ReadLabelLinkbase runs both phases in order, clearing any state left
 * by an earlier call first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TaxonomyReader.Hash;
using TaxonomyReader.Helper;
using TaxonomyReader.Model.XmlObject;

namespace TaxonomyReader.Controller
{
    /// <summary>
    /// Parse state lives in instance fields between calls, so one instance handles one read at a
    /// time; Dispose only empties that state.
    /// </summary>
    internal class LabelLinkbaseXmlReader : LinkbaseXmlReaderBase, IDisposable
    {
        /// <summary>
        /// Stays false until the first read; after that, each ReadLabelLinkbase clears the
        /// dictionaries and lookup tables before parsing so a second read of the same instance does
        /// not merge into the first.
        /// </summary>
        private Boolean _needReInit = false;
        /// <summary>
        /// Each lookup table maps a hash of search fields to indices into the dictionaries below;
        /// this one hashes (labelLink index, label attribute) for label elements. A bucket can hold
        /// entries that only share the hash, so the Find methods recheck the real fields.
        /// </summary>
        private HashTable<Int32, List<Int32>> Keys_LabelElements_LabelLinkId_Label = new HashTable<Int32, List<Int32>>();
        /// <summary>
        /// Hashed on the enclosing labelLink index alone, so one bucket lists every arc of that
        /// link.
        /// </summary>
        private HashTable<Int32, List<Int32>> Keys_LabelArcs_LabelLinkId = new HashTable<Int32, List<Int32>>();
        /// <summary>
        /// Hashed on (labelLink index, label attribute), the same pair an arc's from value is
        /// matched against.
        /// </summary>
        private HashTable<Int32, List<Int32>> Keys_Locs_LabelLinkId_Label = new HashTable<Int32, List<Int32>>();
        /// <summary>
        /// Hashed on the roleURI string so a link's role can be checked against declared roleRefs.
        /// </summary>
        private HashTable<Int32, List<Int32>> Keys_RoleRefs_RoleURI = new HashTable<Int32, List<Int32>>();
        /// <summary>
        /// Index of the most recently opened labelLink; loc, labelArc and label records read
        /// afterwards are stamped with it, which holds because FillMembers only reads them while a
        /// labelLink is the open parent.
        /// </summary>
        private Int32 _currentLabelLink_Id = 0;
        /// <summary>
        /// Each dictionary is keyed by its own Count at insert time, so indices run 0, 1, 2 in
        /// document order and double as the ids stored in the lookup tables.
        /// </summary>
        private Dictionary<Int32, LabelElement> _labelElements = new Dictionary<Int32, LabelElement>();
        private Dictionary<Int32, LabelArc> _labelArcs = new Dictionary<Int32, LabelArc>();
        private Dictionary<Int32, LabelLink> _labelLinks = new Dictionary<Int32, LabelLink>();
        private Dictionary<Int32, Locator> _locators = new Dictionary<Int32, Locator>();
        private Dictionary<Int32, RoleRef> _roleRefs = new Dictionary<Int32, RoleRef>();
        private readonly String _labelLinkPath = String.Empty;
        internal LabelLinkbaseXmlReader(String labelLinkPath)
        {
            // Empty or whitespace-only paths are rejected the same as null.
            if (String.IsNullOrWhiteSpace(labelLinkPath))
                throw new ArgumentNullException("labelLinkPath");
            _labelLinkPath = labelLinkPath;
        }
        internal LabelLinkbaseBO ReadLabelLinkbase()
        {
            // Skipped on the first call because the fields are still fresh.
            if (_needReInit)
                ReInitMembers();
            _needReInit = true;

            FillMembers();

            return BuildLabelLinkbaseObject();
        }
        private LabelLinkbaseBO BuildLabelLinkbaseObject()
        {
            var labelLinkbaseBO = new LabelLinkbaseBO()
            {
                Labels = new List<LabelBO>()
            };
            // Href is the last backslash-separated segment, e.g. C:\data\lab.xml gives lab.xml; a
            // path without a backslash is kept whole.
            var paths = _labelLinkPath.Split(new[] { '\\' });
            labelLinkbaseBO.Href = paths[paths.Length - 1];
            if (_labelLinks.Count > 0)
            {
                LabelLink labelLink = null;
                Int32 hash;
                List<Int32> labelArcIds = null;
                LabelArc labelArc = null;
                LabelBO label = null;
                Locator locator = null;
                LabelElement labelElement = null;
                foreach (var labelLink_Id in _labelLinks.Keys)
                {
                    labelLink = _labelLinks[labelLink_Id];
                    hash = HashCodeGenerator.GetHashFromString(labelLink.Role);
                    // A link is kept only if a roleRef in this file declares its role or the role
                    // is the default link role; any other link contributes no labels.
                    if (FindRoleRef(GetFilteredIds(Keys_RoleRefs_RoleURI, hash), labelLink.Role) == null && !String.Equals(labelLink.Role, ROLE_REF_DEFAULT_STRING, StringComparison.Ordinal))
                        continue;
                    hash = HashCodeGenerator.GetHashFromInt(labelLink_Id);
                    // GetFilteredIds returns an empty list for an unknown key, so a link without
                    // arcs is skipped here instead of failing.
                    labelArcIds = GetFilteredIds(Keys_LabelArcs_LabelLinkId, hash);
                    if (labelArcIds.Count == 0)
                        continue;
                    for (Int32 idIndex = 0; idIndex < labelArcIds.Count; idIndex++)
                    {
                        labelArc = _labelArcs[labelArcIds[idIndex]];
                        // The bucket is chosen by hash, so arcs of another link whose index hashes
                        // the same are filtered out here.
                        if (!labelArc.LabelLink_Id.Equals(labelLink_Id))
                            continue;
                        // Prohibiting arcs are dropped and produce no label; they do not remove
                        // labels made by other arcs.
                        if (String.Equals(labelArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                            continue;
                        hash = HashCodeGenerator.GetHashFromComplex(labelLink_Id, labelArc.From);
                        // The from side must name a locator and the to side a label element, both
                        // inside the same link; if either end does not resolve, the arc is
                        // skipped.
                        locator = FindLocator(GetFilteredIds(Keys_Locs_LabelLinkId_Label, hash), labelLink_Id, labelArc.From);
                        if (locator == null)
                            continue;
                        hash = HashCodeGenerator.GetHashFromComplex(labelLink_Id, labelArc.To);
                        labelElement = FindLabelElement(GetFilteredIds(Keys_LabelElements_LabelLinkId_Label, hash), labelLink_Id, labelArc.To);
                        if (labelElement == null)
                            continue;
                        // LabelRole falls back to the description string of LabelRole.label when
                        // the label element has no role.
                        label = new LabelBO()
                        {
                            Href = GetHref(locator.Href),
                            LabelId = labelElement.Id,
                            LabelRole = String.IsNullOrWhiteSpace(labelElement.Role) ? _labelRoleToDescriptionString : labelElement.Role,
                            Label = labelElement.Text,
                            Language = labelElement.Lang,
                        };

                        // This TryParse overload is case-sensitive and accepts only an ArcRole
                        // member name or a number; anything else, including a missing arcRole,
                        // yields ArcRole.Linkbase.
                        if (Enum.TryParse(labelArc.ArcRole, out ArcRole arcRole))
                        {
                            label.ArcRole = arcRole;
                        }
                        else
                        {
                            label.ArcRole = ArcRole.Linkbase;
                        }
                        // A missing use attribute leaves Use null, which fails to parse and yields
                        // ArcUse.use.
                        if (Enum.TryParse(labelArc.Use, out ArcUse arcUse))
                        {
                            label.Use = arcUse;
                        }
                        else
                        {
                            label.Use = ArcUse.use;
                        }
                        labelLinkbaseBO.Labels.Add(label);
                    }
                }
            }
            return labelLinkbaseBO;
        }
        /// <summary>
        /// Returns the first roleRef in the bucket whose RoleURI matches ordinally; each miss
        /// resets roleRef, so a bucket with no match, or an empty one, returns null.
        /// </summary>
        private RoleRef FindRoleRef(List<Int32> roleRefIds, String roleURI)
        {
            RoleRef roleRef = null;
            for (Int32 roleRefIdIndex = 0; roleRefIdIndex < roleRefIds.Count; roleRefIdIndex++)
            {
                roleRef = _roleRefs[roleRefIds[roleRefIdIndex]];
                if (String.Equals(roleRef.RoleURI, roleURI, StringComparison.Ordinal))
                    break;
                roleRef = null;
            }
            return roleRef;
        }
        /// <summary>
        /// Same first-match scan as FindRoleRef, also requiring the locator to belong to the given
        /// link.
        /// </summary>
        private Locator FindLocator(List<Int32> locatorIds, Int32 labelLinkId, String label)
        {
            Locator locator = null;
            for (Int32 locIdIndex = 0; locIdIndex < locatorIds.Count; locIdIndex++)
            {
                locator = _locators[locatorIds[locIdIndex]];
                if (locator.Parent_Id.Equals(labelLinkId) && String.Equals(locator.Label, label, StringComparison.Ordinal))
                    break;
                locator = null;
            }
            return locator;
        }
        /// <summary>
        /// The ids passed in are indices into _labelElements; a match needs both the link index and
        /// the label attribute to agree.
        /// </summary>
        private LabelElement FindLabelElement(List<Int32> locatorIds, Int32 labelLinkId, String label)
        {
            LabelElement labelElement = null;
            for (Int32 idIndex = 0; idIndex < locatorIds.Count; idIndex++)
            {
                labelElement = _labelElements[locatorIds[idIndex]];
                if (labelElement.LabelLink_Id.Equals(labelLinkId) && String.Equals(labelElement.Label, label, StringComparison.Ordinal))
                    break;
                labelElement = null;
            }
            return labelElement;
        }
        private void FillMembers()
        {
            // The stack holds the qualified names of open non-empty elements, so Peek gives the
            // parent of the element being read. Parent tests use EndsWith so prefixed names such
            // as link:labelLink still match.
            Stack<String> elementStack = new Stack<String>();
            String elementName = String.Empty;
            using (XmlTextReader reader = new XmlTextReader(_labelLinkPath))
            {
                // With no resolver, the reader does not fetch external DTDs or entities referenced
                // by the file.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (String.Equals(reader.LocalName, @"labelLink", StringComparison.OrdinalIgnoreCase))
                        {
                            elementName = elementStack.Peek();
                            // A labelLink is recorded only when its parent ends in linkbase and it
                            // has content, so its children are read with the right
                            // _currentLabelLink_Id.
                            if (elementName.EndsWith(@"linkbase", StringComparison.OrdinalIgnoreCase) && !reader.IsEmptyElement)
                            {
                                FillLabelLinks(reader);
                            }
                        }
                        else if (String.Equals(reader.LocalName, @"label", StringComparison.OrdinalIgnoreCase))
                        {
                            elementName = elementStack.Peek();
                            if (elementName.EndsWith(@"labelLink", StringComparison.OrdinalIgnoreCase))
                            {
                                FillLabelElements(reader);
                            }
                        }
                        else if (String.Equals(reader.LocalName, @"labelArc", StringComparison.OrdinalIgnoreCase))
                        {
                            elementName = elementStack.Peek();
                            if (elementName.EndsWith(@"labelLink", StringComparison.OrdinalIgnoreCase))
                            {
                                FillLabelArcs(reader);
                            }
                        }
                        else if (String.Equals(reader.LocalName, @"loc", StringComparison.OrdinalIgnoreCase))
                        {
                            elementName = elementStack.Peek();
                            if (elementName.EndsWith(@"labelLink", StringComparison.OrdinalIgnoreCase))
                            {
                                FillLocators(reader);
                            }
                        }
                        else if (String.Equals(reader.LocalName, @"roleRef", StringComparison.OrdinalIgnoreCase))
                        {
                            elementName = elementStack.Peek();
                            if (elementName.EndsWith(@"linkbase", StringComparison.OrdinalIgnoreCase))
                            {
                                FillRoleRefs(reader);
                            }
                        }
                        // The Fill methods leave the reader on an attribute; moving back to the
                        // element lets the push below see its name and emptiness.
                        if (reader.NodeType != XmlNodeType.Element)
                            reader.MoveToElement();
                        // After FillLabelElements has called ReadString, the reader sits on the
                        // label's end tag, so MoveToContent reports EndElement and nothing is
                        // pushed. The loop's next Read steps past that end tag, which keeps the
                        // stack balanced. Empty elements are never pushed.
                        if (reader.MoveToContent() != XmlNodeType.EndElement)
                            if (!reader.IsEmptyElement)
                                elementStack.Push(reader.Name);
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        // The stack is popped only when the end tag's name matches the top entry,
                        // so end tags of elements that were never pushed leave it unchanged.
                        elementName = elementStack.Peek();
                        if (String.Equals(reader.Name, elementName, StringComparison.Ordinal))
                            elementStack.Pop();
                    }
                }
            }
        }
        private void FillRoleRefs(XmlTextReader reader)
        {
            var roleRef = new RoleRef();
            var roleRefIndex = _roleRefs.Keys.Count;
            // Attributes are matched by local name ignoring case, so prefixed forms such as
            // xlink:href are read and unrecognised attributes are ignored.
            for (Int32 attrIndex = 0; attrIndex < reader.AttributeCount; attrIndex++)
            {
                reader.MoveToAttribute(attrIndex);
                if (String.Equals(reader.LocalName, @"roleURI", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.RoleURI = reader.Value;
                }
                else if (String.Equals(reader.LocalName, @"type", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.Type = reader.Value;
                }
                else if (String.Equals(reader.LocalName, @"href", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.Href = reader.Value;
                }
            }
            _roleRefs.Add(roleRefIndex, roleRef);
            // The roleRef is indexed right away so BuildLabelLinkbaseObject can find it by
            // roleURI.
            SetRoleRefsSearchKeys(roleRefIndex, roleRef);
        }
        private void SetRoleRefsSearchKeys(Int32 roleRefIndex, RoleRef roleRef)
        {
            Int32 hash = HashCodeGenerator.GetHashFromString(roleRef.RoleURI);
            // Adds the index to this hash's bucket, creating the bucket on first use; the Contains
            // check keeps an index from being listed twice.
            if (Keys_RoleRefs_RoleURI.TryGetValue(hash, out var indices))
            {
                if (!(indices.Contains(roleRefIndex)))
                    indices.Add(roleRefIndex);
            }
            else
            {
                Keys_RoleRefs_RoleURI.Add(hash, new List<Int32> { roleRefIndex });
            }
        }
        private void FillLocators(XmlTextReader reader)
        {
            var locator = new Locator();
            var locatorIndex = _locators.Keys.Count;
            for (Int32 attrIndex = 0; attrIndex < reader.AttributeCount; attrIndex++)
            {
                reader.MoveToAttribute(attrIndex);
                if (String.Equals(reader.LocalName, @"type", StringComparison.OrdinalIgnoreCase))
                {
                    locator.Type = reader.Value;
                }
                else if (String.Equals(reader.LocalName, @"href", StringComparison.OrdinalIgnoreCase))
                {
                    locator.Href = reader.Value;
                }
                else if (String.Equals(reader.LocalName, @"label", StringComparison.OrdinalIgnoreCase))
                {
                    locator.Label = reader.Value;
                }
            }
            // Records the enclosing link so FindLocator can limit matches to it.
            locator.Parent_Id = _currentLabelLink_Id;
            _locators.Add(locatorIndex, locator);
            SetLocatorsSearchKeys(locatorIndex, locator, _currentLabelLink_Id);
        }
        private void SetLocatorsSearchKeys(Int32 locatorIndex, Locator locator, Int32 currentLabelLink_Id)
        {
            Int32 hash = HashCodeGenerator.GetHashFromComplex(currentLabelLink_Id, locator.Label);
            if (Keys_Locs_LabelLinkId_Label.TryGetValue(hash, out var indices))
            {
                if (!(indices.Contains(locatorIndex)))
                    indices.Add(locatorIndex);
            }
            else
            {
                Keys_Locs_LabelLinkId_Label.Add(hash, new List<Int32> { locatorIndex });
            }
        }
        /// <summary>
        /// Reads all six arc attributes; only From, To, Use and ArcRole affect the output later.
        /// </summary>
        private void FillLabelArcs(XmlTextReader reader)
        {
            var labelArc = new LabelArc();
            var labelArcIndex = _labelArcs.Keys.Count;
            for (Int32 attrIndex = 0; attrIndex < reader.AttributeCount; attrIndex++)
            {
                reader.MoveToAttribute(attrIndex);
                if (String.Equals(reader.LocalName, @"type", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.Type = reader.Value;
                }
                else if (String.Equals(reader.LocalName, @"arcRole", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.ArcRole = reader.Value;
                }
                else if (String.Equals(reader.LocalName, @"from", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.From = reader.Value;
                }
                else if (String.Equals(reader.LocalName, @"to", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.To = reader.Value;
                }
                else if (String.Equals(reader.LocalName, @"use", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.Use = reader.Value;
                }
                else if (String.Equals(reader.LocalName, @"title", StringComparison.OrdinalIgnoreCase))
                {
                    labelArc.Title = reader.Value;
                }
            }
            // Stamped with the enclosing link so the arc can be grouped and rechecked by link in
            // BuildLabelLinkbaseObject.
            labelArc.LabelLink_Id = _currentLabelLink_Id;
            _labelArcs.Add(labelArcIndex, labelArc);
            SetLabelArcsSearchKeys(labelArcIndex, labelArc, _currentLabelLink_Id);
        }
        private void SetLabelArcsSearchKeys(Int32 labelArcIndex, LabelArc labelArc, Int32 currentLabelLink_Id)
        {
            // Only the link index is hashed, because arcs are looked up per link and not by their
            // own fields.
            Int32 hash = HashCodeGenerator.GetHashFromInt(currentLabelLink_Id);
            if (Keys_LabelArcs_LabelLinkId.TryGetValue(hash, out var indices))
            {
                if (!(indices.Contains(labelArcIndex)))
                    indices.Add(labelArcIndex);
            }
            else
            {
                Keys_LabelArcs_LabelLinkId.Add(hash, new List<Int32> { labelArcIndex });
            }
        }
        private void FillLabelElements(XmlTextReader reader)
        {
            Int32 labelElementIndex = _labelElements.Keys.Count;
            var labelElement = new LabelElement();
            for (Int32 attrIndex = 0; attrIndex < reader.AttributeCount; attrIndex++)
            {
                reader.MoveToAttribute(attrIndex);
                // Separate ifs rather than else-ifs; the names are distinct, so at most one branch
                // runs per attribute.
                if (String.Equals(reader.LocalName, @"type", StringComparison.OrdinalIgnoreCase))
                {
                    labelElement.Type = reader.Value;
                }
                if (String.Equals(reader.LocalName, @"id", StringComparison.OrdinalIgnoreCase))
                {
                    labelElement.Id = reader.Value;
                }
                if (String.Equals(reader.LocalName, @"role", StringComparison.OrdinalIgnoreCase))
                {
                    labelElement.Role = reader.Value;
                }
                if (String.Equals(reader.LocalName, @"lang", StringComparison.OrdinalIgnoreCase))
                {
                    labelElement.Lang = reader.Value;
                }
                if (String.Equals(reader.LocalName, @"label", StringComparison.OrdinalIgnoreCase))
                {
                    labelElement.Label = reader.Value;
                }
            }
            // Returns from the last attribute to the element before its text is read; an empty
            // label element leaves Text unset.
            reader.MoveToElement();
            if (!reader.IsEmptyElement && reader.IsStartElement())
            {
                // ReadString gathers the element's text and leaves the reader on the end tag, the
                // position FillMembers relies on.
                labelElement.Text = reader.ReadString();
            }
            labelElement.LabelLink_Id = _currentLabelLink_Id;
            _labelElements.Add(labelElementIndex, labelElement);
            SetlabelElementsSearchKeys(labelElementIndex, labelElement, _currentLabelLink_Id);
        }
        private void SetlabelElementsSearchKeys(Int32 labelElementIndex, LabelElement labelElement, Int32 currentLabelLink_Id)
        {
            // Uses the same (link index, label) hash that BuildLabelLinkbaseObject computes from
            // an arc's to value.
            Int32 hash = HashCodeGenerator.GetHashFromComplex(currentLabelLink_Id, labelElement.Label);
            if (Keys_LabelElements_LabelLinkId_Label.TryGetValue(hash, out var indices))
            {
                if (!(indices.Contains(labelElementIndex)))
                    indices.Add(labelElementIndex);
            }
            else
            {
                Keys_LabelElements_LabelLinkId_Label.Add(hash, new List<Int32> { labelElementIndex });
            }
        }
        private void FillLabelLinks(XmlTextReader reader)
        {
            // The new link's index becomes current before its children are read, e.g. the third
            // labelLink gets index 2.
            _currentLabelLink_Id = _labelLinks.Keys.Count;
            var labelLink = new LabelLink();
            for (Int32 attrIndex = 0; attrIndex < reader.AttributeCount; attrIndex++)
            {
                reader.MoveToAttribute(attrIndex);
                if (String.Equals(reader.LocalName, @"type", StringComparison.OrdinalIgnoreCase))
                {
                    labelLink.Type = reader.Value;
                }
                else if (String.Equals(reader.LocalName, @"role", StringComparison.OrdinalIgnoreCase))
                {
                    labelLink.Role = reader.Value;
                }
            }
            // Links have no lookup table because BuildLabelLinkbaseObject iterates all of them
            // directly.
            _labelLinks.Add(_currentLabelLink_Id, labelLink);
        }
        /// <summary>
        /// Empties every dictionary and lookup table, so the next parse starts numbering again from
        /// 0.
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
            // Reset to false so a ReadLabelLinkbase after Dispose skips a redundant clear before reading.
            _needReInit = false;
        }
        /// <summary>
        /// Only clears in-memory state; the XmlTextReader was already closed by the using block in
        /// FillMembers.
        /// </summary>
        public void Dispose()
        {
            ReInitMembers();
        }
    }
}
