/*
 * Reads an XBRL presentation linkbase file and turns it into a PresentationLinkbaseBO tree of
 * links, root concepts and ordered children. ReadPresentationLinkbase first calls FillMembers,
 * which streams the XML once and stores each presentationLink, loc, presentationArc and roleRef
 * under a sequential integer id. The Set...SearchKeys methods then add those ids to hash-keyed
 * buckets. BuildPresentationLinkbaseObject walks the stored links, picks root labels with
 * FindLablesRootElements and expands each root recursively through FillPresentationChilds. The
 * Find helpers take a bucket of candidate ids and re-check the real field values, and since the
 * stores, buckets and id counter are shared instance state, parsing must finish before building
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using TaxonomyReader.Hash;
using TaxonomyReader.Helper;
using TaxonomyReader.Model.XmlObject;

namespace TaxonomyReader.Controller
{
    /// <summary>
    /// An instance can be read more than once, because each later ReadPresentationLinkbase call
    /// clears the earlier results first. Dispose only empties the collections, so the object stays
    /// usable afterwards.
    /// </summary>
    internal class PresentationLinkbaseXmlReader : LinkbaseXmlReaderBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Only arcs whose arcrole equals this string exactly (ordinal) become child edges in
        /// FillPresentationChilds; root detection looks at arcs of any arcrole.
        /// </summary>
        private const string ARC_ROLE_PARENT_CHILD_STRING = "http://www.xbrl.org/2003/arcrole/parent-child";
        private const string SHARP_STRING = "#";
        /// <summary>
        /// Full file path given to the constructor; it is opened by XmlTextReader and also split on
        /// backslashes to get the linkbase Href.
        /// </summary>
        private readonly string _presentationLinkPath = string.Empty;
        /// <summary>
        /// False until the first read; once true, the next read clears the collections before
        /// parsing again, so ids and buckets do not pile up across reads.
        /// </summary>
        private bool _needReInit;
        /// <summary>
        /// Id of the presentationLink opened most recently during parsing. FillLocators and
        /// FillPresentationArcs stamp it onto each loc and arc, which ties them to their enclosing
        /// link because those elements are only accepted while a presentationLink is the open
        /// parent.
        /// </summary>
        private int _currentPresentationLink_Id;
        #endregion

        #region private collections

        /// <summary>
        /// Each store maps a sequential id, taken from the dictionary's Count at insert time (0, 1,
        /// 2, ...), to the parsed object; these ids are what the search buckets hold.
        /// </summary>
        private Dictionary<int, PresentationLink> _presentationLinks = new Dictionary<int, PresentationLink>();
        private Dictionary<int, PresentationArc> _presentationArcs = new Dictionary<int, PresentationArc>();
        private Dictionary<int, Locator> _locators = new Dictionary<int, Locator>();
        private Dictionary<int, RoleRef> _roleRefs = new Dictionary<int, RoleRef>();

        #endregion

        #region Key Hash Lists

        private HashTable<int, List<int>> Keys_PresArcs_PresLinkId_From = new HashTable<int, List<int>>();
        /// <summary>
        /// Search buckets map a hash code of one or more field values to the ids that produced it.
        /// Different values can share a hash, so a bucket is only a candidate list and each Find
        /// method compares the real values again.
        /// </summary>
        private HashTable<int, List<int>> Keys_PresArcs_PresLinkId_To = new HashTable<int, List<int>>();
		/// <summary>
		/// Keyed by link id, from label and arcrole together; used to find the outgoing
		/// parent-child arcs of one locator label.
		/// </summary>
		private HashTable<int, List<int>> Keys_PresArcs_PresLinkId_From_ArcRole = new HashTable<int, List<int>>();
		/// <summary>
		/// Keyed by link id alone; gives every arc of a link to root detection.
		/// </summary>
		private HashTable<int, List<int>> Keys_PresArcs_PresLinkId = new HashTable<int, List<int>>();

        /// <summary>
        /// Keyed by link id plus label; resolves an arc's from or to label to its locator.
        /// </summary>
        private HashTable<int, List<int>> Keys_Locs_PresLinkId_Lable = new HashTable<int, List<int>>();
        /// <summary>
        /// Keyed by link id alone; FillPresentationChilds scans it for every locator of the link
        /// that points at the same href.
        /// </summary>
        private HashTable<int, List<int>> Keys_Locs_PresLinkId = new HashTable<int, List<int>>();

        /// <summary>
        /// Keyed by role URI; lets a link's role be matched to its roleRef.
        /// </summary>
        private HashTable<int, List<int>> Keys_RoleRefs_RoleURI = new HashTable<int, List<int>>();
 
        #endregion

        #region Ctors

        /// <summary>
        /// Blank or whitespace-only paths are rejected here so FillMembers never opens an empty
        /// path; the file itself is not touched until ReadPresentationLinkbase.
        /// </summary>
        internal PresentationLinkbaseXmlReader(string presentationLinkPath)
        {
            if (string.IsNullOrWhiteSpace(presentationLinkPath))
            {
                throw new ArgumentNullException("presentationLinkPath");
            }
            _presentationLinkPath = presentationLinkPath;
        } 
        #endregion

        #region Public methods
        
		/// <summary>
		/// Clears state left by an earlier call, parses the file and builds the result.
		/// ReInitMembers resets the flag to false, so it is set true again straight after.
		/// Exceptions from XmlTextReader are not caught here and reach the caller.
		/// </summary>
		internal PresentationLinkbaseBO ReadPresentationLinkbase()
        {
            if (_needReInit)
            {
                ReInitMembers();
                _needReInit = true;
            }
            else
            {
                _needReInit = true;
            }
            FillMembers();
            return BuildPresentationLinkbaseObject();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns the first roleRef among the candidates whose RoleURI equals roleURI ordinally,
        /// or null. The variable is reset to null after each miss, so a loop that ends without a
        /// match returns null rather than the last candidate.
        /// </summary>
        private RoleRef FindRoleRef(List<int> roleRefIds, string roleURI)
        {
            RoleRef roleRef = null;
            for (int i = 0; i < roleRefIds.Count; i++)
            {
                roleRef = _roleRefs[roleRefIds[i]];
                if (string.Equals(roleRef.RoleURI, roleURI, StringComparison.Ordinal))
                {
                    break;
                }
                roleRef = null;
            }
            return roleRef;
        }

		private PresentationLinkbaseBO BuildPresentationLinkbaseObject()
		{
			PresentationLinkbaseBO presentationLinkbaseBO = new PresentationLinkbaseBO()
			{
				PresentationLinks = new List<PresentationLinkBO>()
			};
            // Only backslash separators are split, so "data\tax\pres.xml" gives Href "pres.xml",
            // while a path using forward slashes is kept whole.
            string[] pathNodes = _presentationLinkPath.Split('\\');
			presentationLinkbaseBO.Href = pathNodes[pathNodes.Length - 1];

			if (_presentationLinks.Count > 0)
			{
				int keyCode = 0;
				PresentationLinkBO presentationLinkBO = null;
				PresentationLink presentationLink = null;
				RoleRef roleRef = null;
				List<string> lablesRootElements = null;
				PresentationBO rootElementBO = null;
				Locator locator = null;
                foreach (int presentationLinkId in _presentationLinks.Keys)
                {
                    presentationLink = _presentationLinks[presentationLinkId];
                    keyCode = HashCodeGenerator.GetHashFromString(presentationLink.Role);
                    roleRef = FindRoleRef(GetFilteredIds(Keys_RoleRefs_RoleURI, keyCode), presentationLink.Role);
                    // A link is kept when its role has a matching roleRef or equals the default
                    // role string from the base class; any other link is dropped entirely. For the
                    // default role without a roleRef, the link Href stays null.
                    if (roleRef != null || string.Equals(presentationLink.Role, ROLE_REF_DEFAULT_STRING, StringComparison.Ordinal))
                    {
                        presentationLinkBO = new PresentationLinkBO()
                        {
                            ExtendedLinkRole = presentationLink.Role,
                            Href = roleRef != null ? roleRef.Href : null,
                            Presentations = new List<PresentationBO>()
                        };
                        keyCode = HashCodeGenerator.GetHashFromInt(presentationLinkId);
                        // Root labels are collected from all arcs of this link; a link with no
                        // roots is still added, with an empty Presentations list.
                        lablesRootElements = FindLablesRootElements(presentationLinkId, GetFilteredIds(Keys_PresArcs_PresLinkId, keyCode));
                        if (lablesRootElements.Count > 0)
                        {
                            for (int i = 0; i < lablesRootElements.Count; i++)
                            {
                                string rootElement = lablesRootElements[i];
                                keyCode = HashCodeGenerator.GetHashFromComplex(presentationLinkId, rootElement);
                                // A root whose label has no locator in the same link is skipped
                                // without error.
                                locator = FindLocator(GetFilteredIds(Keys_Locs_PresLinkId_Lable, keyCode), presentationLinkId, rootElement);
                                
                                if (locator != null)
                                {
                                    // Element_Href_Schema_Path keeps the href before the first
                                    // '#', so "schema.xsd#concept" gives "schema.xsd". Roots take
                                    // the base class's default preferred label role because no arc
                                    // points at them.
                                    rootElementBO = new PresentationBO()
                                    {
                                        Element_Label = rootElement,
                                        Href = GetHref(locator.Href),
                                        Element_Href_Schema_Path = locator.Href.Substring(0, locator.Href.IndexOf("#")),
                                        Element_Title = locator.Title,
                                        PreferredLabelRole = _labelRoleToDescriptionString,
                                        Children = new List<PresentationBO>()
                                    };

                                    // Children are attached before the root is added, so the whole
                                    // subtree already exists when it joins the link.
                                    FillPresentationChilds(rootElementBO, presentationLinkId);
                                    presentationLinkBO.Presentations.Add(rootElementBO);
                                }
                            }
                        }
                        presentationLinkbaseBO.PresentationLinks.Add(presentationLinkBO);
                    }
                }
			}

			return presentationLinkbaseBO;
		}

        /// <summary>
        /// Expands one node depth-first. The same concept can be placed by several locators with
        /// different labels, so it first gathers every locator of the link whose href ends with the
        /// node's Href. It then follows the parent-child arcs out of each of those labels, merging
        /// all their children under this node; each child is resolved to its locator, inserted by
        /// order and expanded recursively.
        /// </summary>
        private void FillPresentationChilds(PresentationBO presentationBO, int presentationLinkId)
        {
            int keyCode = HashCodeGenerator.GetHashFromInt(presentationLinkId);
            List<Locator> locators = FindLocators_LikeHref(GetFilteredIds(Keys_Locs_PresLinkId, keyCode), presentationLinkId, presentationBO.Href);
            // A node may arrive without a list; one is created so the ordered inserts below always
            // have a target.
            if (presentationBO.Children == null)
            {
                presentationBO.Children = new List<PresentationBO>();
            }
            if (locators.Count > 0)
            {
                Locator locator;
                PresentationBO childBO;
                List<PresentationArc> presentationArcs;
                for (int i = 0; i < locators.Count; i++)
                {
                    locator = locators[i];
                    // The key combines link id, this locator's label and the parent-child arcrole,
                    // matching the key written in SetPresentationArcsSerachKeys.
                    keyCode = HashCodeGenerator.GetHashFromComplex(presentationLinkId, locator.Label, ARC_ROLE_PARENT_CHILD_STRING);
                    presentationArcs = FindPresentationArcs(GetFilteredIds(Keys_PresArcs_PresLinkId_From_ArcRole, keyCode), presentationLinkId, locator.Label, ARC_ROLE_PARENT_CHILD_STRING);
                    if (presentationArcs.Count > 0)
                    {
                        PresentationArc presentationArc;
                        for (int j = 0; j < presentationArcs.Count; j++)
                        {
                            presentationArc = presentationArcs[j];

                            // Arcs whose use equals the prohibit string from the base class add no
                            // child. They are only skipped here and do not remove a child added
                            // through another arc.
                            if (!string.Equals(presentationArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                            {
                                keyCode = HashCodeGenerator.GetHashFromComplex(presentationLinkId, presentationArc.To);
                                // The outer locator variable is reused for the child's locator;
                                // the outer loop reloads it from the list on each pass.
                                locator = FindLocator(GetFilteredIds(Keys_Locs_PresLinkId_Lable, keyCode), presentationLinkId, presentationArc.To);
                                if (locator != null)
                                {
                                    childBO = new PresentationBO()
                                    {
                                        Element_Label = presentationArc.To,
                                        Href = GetHref(locator.Href),
                                        Element_Href_Schema_Path = locator.Href.Substring(0, locator.Href.IndexOf("#")),
                                        Element_Title = locator.Title,
                                        Show = presentationArc.Weight,
                                        Title = presentationArc.Title,
                                        PreferredLabelRole = presentationArc.PreferredLabel,
                                        Children = new List<PresentationBO>()
                                    };
                                    // For example, "2.5" parses invariantly as 2.5. "1,5" fails
                                    // the invariant parse because Float allows no thousands
                                    // separator, and the retry leaves it unchanged, so its value
                                    // then depends on the current culture's separators.
                                    double num;
                                    // The first parse uses the invariant culture. If that fails,
                                    // '.' is swapped for ',' and the current culture is tried. If
                                    // both fail, Order keeps its default.
                                    if (!double.TryParse(presentationArc.Order, NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                                    {
                                        if (double.TryParse(presentationArc.Order.Replace(".", ","), out num))
                                        {
                                            childBO.Order = num;
                                        }
                                    }
                                    else
                                    {
                                        childBO.Order = num;
                                    }

                                    // An arc without a preferredLabel attribute, or with a blank
                                    // one, falls back to the same default role as the roots.
                                    if (string.IsNullOrWhiteSpace(childBO.PreferredLabelRole))
                                    {
                                        childBO.PreferredLabelRole = _labelRoleToDescriptionString;
                                    }

                                    // Ordered insertion puts the child before the first existing
                                    // child with a strictly larger Order, otherwise at the end.
                                    // Equal orders keep arrival order: with children ordered 1, 2,
                                    // 2, a new 2 goes to the end and a new 1.5 goes to index 1.
                                    int childrenCount = presentationBO.Children.Count;
                                    bool inserted = false;
                                    for (int k = 0; k < childrenCount; k++)
                                    {
                                        if (childBO.Order < presentationBO.Children[k].Order)
                                        {
                                            presentationBO.Children.Insert(k, childBO);
                                            inserted = true;
                                            break;
                                        }
                                    }
                                    if (!inserted)
                                    {
                                        presentationBO.Children.Add(childBO);
                                    }
                                    // Recursion goes one level per parent-child arc, using the
                                    // child's locator href to find its own outgoing arcs.
                                    FillPresentationChilds(childBO, presentationLinkId);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects every locator of the link whose Href ends with the given text (ordinal,
        /// case-sensitive). The Parent_Id check drops ids from other links that share the bucket's
        /// hash.
        /// </summary>
        private List<Locator> FindLocators_LikeHref(List<int> locatorIds, int presentationLinkId, string href)
        {
            List<Locator> locators = new List<Locator>();
            Locator locator;
            for (int i = 0; i < locatorIds.Count; i++)
            {
                locator = _locators[locatorIds[i]];
                if (locator.Parent_Id.Equals(presentationLinkId) && locator.Href.EndsWith(href, StringComparison.Ordinal))
                {
                    locators.Add(locator);
                }
            }
            return locators;
        }

        /// <summary>
        /// Returns all candidate arcs of the link whose from and arcRole match exactly, in
        /// candidate order, or an empty list when none match.
        /// </summary>
        private List<PresentationArc> FindPresentationArcs(List<int> presAcrsIds, int presentationLinkId, string from, string arcRole)
        {
            List<PresentationArc> arcs = new List<PresentationArc>();
            PresentationArc presentationArc;
            for (int i = 0; i < presAcrsIds.Count; i++)
            {
                presentationArc = _presentationArcs[presAcrsIds[i]];
                if (presentationArc.PresentationLink_Id.Equals(presentationLinkId) && string.Equals(presentationArc.From, from, StringComparison.Ordinal)
                    && string.Equals(presentationArc.ArcRole, arcRole, StringComparison.Ordinal))
                {
                    arcs.Add(presentationArc);
                }
            }
            return arcs;
        }

        /// <summary>
        /// Uses the same first-match pattern as FindRoleRef: the first candidate whose Parent_Id
        /// equals the given id and whose label is ordinally equal, or null.
        /// </summary>
        private Locator FindLocator(List<int> locatorIds, int definitionLinkId, string lable)
        {
            Locator Locator = null;
            for (int i = 0; i < locatorIds.Count; i++)
            {
                Locator = _locators[locatorIds[i]];
                if (Locator.Parent_Id.Equals(definitionLinkId) && string.Equals(Locator.Label, lable, StringComparison.Ordinal))
                {
                    break;
                }
                Locator = null;
            }
            return Locator;
        }

        /// <summary>
        /// Makes a single forward pass over the file, using a stack of open element names to tell
        /// each handler what its parent is. presentationLink and roleRef are read only directly
        /// under an element whose name ends with "linkbase". loc and presentationArc are read only
        /// directly under a presentationLink, and the same local names elsewhere are ignored.
        /// </summary>
        private void FillMembers()
        {
            Stack<string> stack = new Stack<string>();
            string peekedValue = string.Empty;
            using (XmlTextReader reader = new XmlTextReader(_presentationLinkPath))
            {
                // With no resolver, the reader does not fetch external DTDs or entities referenced
                // by the file.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (string.Equals(reader.LocalName, "presentationLink", StringComparison.OrdinalIgnoreCase))
                        {
                            // Prefixed parents such as "link:linkbase" also pass because the test
                            // is a case-insensitive EndsWith. An empty presentationLink element is
                            // not stored, so no id is spent on it.
                            peekedValue = stack.Peek();
                            if (peekedValue.EndsWith("linkbase", StringComparison.OrdinalIgnoreCase)
                                && !reader.IsEmptyElement)
                            {
                                FillPresentationLinks(reader);
                            }
                        }
                        else if (string.Equals(reader.LocalName, "presentationArc", StringComparison.OrdinalIgnoreCase))
                        {
                            peekedValue = stack.Peek();
                            if (peekedValue.EndsWith("presentationLink", StringComparison.OrdinalIgnoreCase))
                            {
                                FillPresentationArcs(reader);
                            }
                        }
                        else if (string.Equals(reader.LocalName, "loc", StringComparison.OrdinalIgnoreCase))
                        {
                            peekedValue = stack.Peek();
                            if (peekedValue.EndsWith("presentationLink", StringComparison.OrdinalIgnoreCase))
                            {
                                FillLocators(reader);
                            }
                        }
                        else if (string.Equals(reader.LocalName, "roleRef", StringComparison.OrdinalIgnoreCase))
                        {
                            peekedValue = stack.Peek();
                            if (peekedValue.EndsWith("linkbase", StringComparison.OrdinalIgnoreCase))
                            {
                                FillRoleRefs(reader);
                            }
                        }

                        // The Fill handlers leave the reader on an attribute; moving back to the
                        // element makes IsEmptyElement and Name below refer to the element itself.
                        if (reader.NodeType != XmlNodeType.Element)
                        {
                            reader.MoveToElement();
                        }
                        // Only elements with content are pushed. An empty element such as a
                        // self-closing loc produces no EndElement, so it would stay on the stack
                        // and wrongly become the parent of its siblings.
                        if (reader.MoveToContent() != XmlNodeType.EndElement && !reader.IsEmptyElement)
                        {
                            // The qualified name with prefix is pushed, so it must match the
                            // EndElement's Name exactly.
                            stack.Push(reader.Name);
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        peekedValue = stack.Peek();
                        // The stack is popped only when the closing name equals the top, which
                        // keeps it in step with the nesting.
                        if (string.Equals(reader.Name, peekedValue, StringComparison.Ordinal))
                        {
                            stack.Pop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attributes are matched by local name, case-insensitively, so prefixed ones such as
        /// xlink:href are picked up. Unknown attributes are ignored and missing ones stay unset.
        /// The roleRef is stored under the next free id and then indexed by its role URI.
        /// </summary>
        private void FillRoleRefs(XmlTextReader reader)
        {
            RoleRef roleRef = new RoleRef();
            int roleRefsIndex = _roleRefs.Count;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "roleURI", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.RoleURI = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "href", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.Href = reader.Value;
                }
            }
            _roleRefs.Add(roleRefsIndex, roleRef);
            SetRoleRefsSearchKeys(roleRefsIndex, roleRef);
        }

        /// <summary>
        /// Adds the id to the bucket for this RoleURI's hash, creating the bucket on first use. The
        /// Contains check keeps an id from being listed twice in one bucket, and the locator and
        /// arc methods below follow the same pattern.
        /// </summary>
        private void SetRoleRefsSearchKeys(int roleRefIndex, RoleRef roleRef)
        {
            int keyCode = HashCodeGenerator.GetHashFromString(roleRef.RoleURI);

            List<int> roleRefIndexes;
            if (Keys_RoleRefs_RoleURI.TryGetValue(keyCode, out roleRefIndexes))
            {
                if (!roleRefIndexes.Contains(roleRefIndex))
                {
                    roleRefIndexes.Add(roleRefIndex);
                }
            }
            else
            {
                Keys_RoleRefs_RoleURI.Add(keyCode, new List<int> { roleRefIndex });
            }
        }

        /// <summary>
        /// The locator gets the next free id and the current link id as Parent_Id. It is then
        /// indexed both by link and label and by link alone.
        /// </summary>
        private void FillLocators(XmlTextReader reader)
        {
            Locator Locator = new Locator();
            int LocatorsIndex = _locators.Count;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    Locator.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "href", StringComparison.OrdinalIgnoreCase))
                {
                    Locator.Href = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "label", StringComparison.OrdinalIgnoreCase))
                {
                    Locator.Label = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "title", StringComparison.OrdinalIgnoreCase))
                {
                    Locator.Title = reader.Value;
                }
            }
            Locator.Parent_Id = _currentPresentationLink_Id;
            _locators.Add(LocatorsIndex, Locator);
            SetLocatorsSearchKeys(LocatorsIndex, Locator, _currentPresentationLink_Id);
        }

        /// <summary>
        /// Two buckets are written so that a locator can be found either by exact label within its
        /// link or by scanning all of the link's locators.
        /// </summary>
        private void SetLocatorsSearchKeys(int locatorIndex, Locator locator, int presentationLink_Id)
        {
            int keyCode = HashCodeGenerator.GetHashFromComplex(presentationLink_Id, locator.Label);

            List<int> locatorIndexes;
            if (Keys_Locs_PresLinkId_Lable.TryGetValue(keyCode, out locatorIndexes))
            {
                if (!locatorIndexes.Contains(locatorIndex))
                {
                    locatorIndexes.Add(locatorIndex);
                }
            }
            else
            {
                Keys_Locs_PresLinkId_Lable.Add(keyCode, new List<int> { locatorIndex });
            }

            locatorIndexes = null;
            keyCode = HashCodeGenerator.GetHashFromInt(presentationLink_Id);
            if (Keys_Locs_PresLinkId.TryGetValue(keyCode, out locatorIndexes))
            {
                if (!locatorIndexes.Contains(locatorIndex))
                {
                    locatorIndexes.Add(locatorIndex);
                }
            }
            else
            {
                Keys_Locs_PresLinkId.Add(keyCode, new List<int> { locatorIndex });
            }
        }

        /// <summary>
        /// Order and weight are kept as raw strings; Order becomes a number only when children are
        /// built. Attributes are matched with the same local-name, case-insensitive scheme as
        /// roleRefs.
        /// </summary>
        private void FillPresentationArcs(XmlTextReader reader)
        {
            PresentationArc presentationArc = new PresentationArc();
            int presentionArchIndex = _presentationArcs.Count;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "arcRole", StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.ArcRole = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "from", StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.From = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "to", StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.To = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "order", StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Order = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "weight", StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Weight = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "use", StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Use = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "priority", StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Priority = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "title", StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Title = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "preferredLabel", StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.PreferredLabel = reader.Value;
                }
            }
            presentationArc.PresentationLink_Id = _currentPresentationLink_Id;
            _presentationArcs.Add(presentionArchIndex, presentationArc);
            SetPresentationArcsSerachKeys(presentionArchIndex, presentationArc, _currentPresentationLink_Id);
        }

        private void SetPresentationArcsSerachKeys(int presentationArcIndex, PresentationArc presentationArc, int presentationLink_Id)
        {
            int keyCode = HashCodeGenerator.GetHashFromComplex(presentationLink_Id, presentationArc.From);

            List<int> presentationArcIndexes;
            if (Keys_PresArcs_PresLinkId_From.TryGetValue(keyCode, out presentationArcIndexes))
            {
                if (!presentationArcIndexes.Contains(presentationArcIndex))
                {
                    presentationArcIndexes.Add(presentationArcIndex);
                }
            }
            else
            {
                Keys_PresArcs_PresLinkId_From.Add(keyCode, new List<int> { presentationArcIndex });
            }

            presentationArcIndexes = null;
            // The arc is also indexed by link and to label, which root detection uses to test
            // whether a label is ever a target. The buckets below index it by link, from and
            // arcrole to find children, and by link alone to list the link's arcs.
            keyCode = HashCodeGenerator.GetHashFromComplex(presentationLink_Id, presentationArc.To);
            if (Keys_PresArcs_PresLinkId_To.TryGetValue(keyCode, out presentationArcIndexes))
            {
                if (!presentationArcIndexes.Contains(presentationArcIndex))
                {
                    presentationArcIndexes.Add(presentationArcIndex);
                }
            }
            else
            {
                Keys_PresArcs_PresLinkId_To.Add(keyCode, new List<int> { presentationArcIndex });
            }

            presentationArcIndexes = null;
            keyCode = HashCodeGenerator.GetHashFromComplex(presentationLink_Id, presentationArc.From, presentationArc.ArcRole);

            if (Keys_PresArcs_PresLinkId_From_ArcRole.TryGetValue(keyCode, out presentationArcIndexes))
            {
                if (!presentationArcIndexes.Contains(presentationArcIndex))
                {
                    presentationArcIndexes.Add(presentationArcIndex);
                }
            }
            else
            {
                Keys_PresArcs_PresLinkId_From_ArcRole.Add(keyCode, new List<int> { presentationArcIndex });
            }
            presentationArcIndexes = null;
            keyCode = HashCodeGenerator.GetHashFromInt(presentationLink_Id);
            if (Keys_PresArcs_PresLinkId.TryGetValue(keyCode, out presentationArcIndexes))
            {
                if (!presentationArcIndexes.Contains(presentationArcIndex))
                {
                    presentationArcIndexes.Add(presentationArcIndex);
                }
            }
            else
            {
                Keys_PresArcs_PresLinkId.Add(keyCode, new List<int> { presentationArcIndex });
            }
        }

        /// <summary>
        /// Sets the current link id before reading attributes, so every loc and arc read until the
        /// next presentationLink is stamped with this id. Ids follow document order, and the first
        /// stored link gets 0.
        /// </summary>
        private void FillPresentationLinks(XmlTextReader reader)
        {
            _currentPresentationLink_Id = _presentationLinks.Count;
            PresentationLink presentationLink = new PresentationLink();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    presentationLink.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "role", StringComparison.OrdinalIgnoreCase))
                {
                    presentationLink.Role = reader.Value;
                }
            }
            _presentationLinks.Add(_currentPresentationLink_Id, presentationLink);
        }

        /// <summary>
        /// Returns the first arc of the link whose to label equals the given label, or null;
        /// FindLablesRootElements only needs to know whether such an arc exists.
        /// </summary>
        private PresentationArc FindPresentationArc(List<int> presArcIds, int presentationLinkId, string to)
        {
            PresentationArc presArc = null;
            for (int i = 0; i < presArcIds.Count; i++)
            {
                presArc = _presentationArcs[presArcIds[i]];
                if (presArc.PresentationLink_Id.Equals(presentationLinkId) && string.Equals(presArc.To, to, StringComparison.Ordinal))
                {
                    break;
                }
                presArc = null;
            }
            return presArc;
        }

        /// <summary>
        /// A label is a root when it is the from of some arc in the link but never the to of any
        /// arc there, whatever the arcrole. For arcs A→B, B→C and A→D the result is [A]. Duplicates
        /// are dropped by ordinal comparison, and the order follows the candidate ids.
        /// </summary>
        private List<string> FindLablesRootElements(int presentationLinkId, List<int> presArcIds)
        {
            List<string> rootElements = new List<string>();
            PresentationArc presentationArc = null;
            for (int i = 0; i < presArcIds.Count; i++)
            {
                presentationArc = _presentationArcs[presArcIds[i]];
                int keyCode = HashCodeGenerator.GetHashFromComplex(presentationLinkId, presentationArc.From);
                if (FindPresentationArc(GetFilteredIds(Keys_PresArcs_PresLinkId_To, keyCode), presentationLinkId, presentationArc.From) == null)
                {
                    if (!rootElements.Exists(lb => string.Equals(lb, presentationArc.From, StringComparison.Ordinal)))
                    {
                        rootElements.Add(presentationArc.From);
                    }
                }
            }
            return rootElements;
        }

        /// <summary>
        /// Dispose only clears the in-memory collections; the XML reader used during parsing is
        /// already closed by its using block.
        /// </summary>
        public void Dispose()
        {
            ReInitMembers();
        }

        /// <summary>
        /// Empties every store and bucket and restarts ids at 0, so a new parse numbers links, arcs
        /// and locators from scratch.
        /// </summary>
        private void ReInitMembers()
        {
            Keys_PresArcs_PresLinkId_From.Clear();
            Keys_PresArcs_PresLinkId_To.Clear();
            Keys_PresArcs_PresLinkId_From_ArcRole.Clear();
            Keys_PresArcs_PresLinkId.Clear();
            Keys_Locs_PresLinkId_Lable.Clear();
            Keys_Locs_PresLinkId.Clear();
            Keys_RoleRefs_RoleURI.Clear();
            _presentationArcs.Clear();
            _presentationLinks.Clear();
            _locators.Clear();
            _roleRefs.Clear();
            _currentPresentationLink_Id = 0;
            _needReInit = false;
        }
        #endregion
    }
}
