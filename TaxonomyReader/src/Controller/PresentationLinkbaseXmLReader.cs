/*
 * Reads an XBRL presentation linkbase file into a tree of presentation objects that is returned to
 * the caller. FillMembers streams the XML once and records presentation links, arcs, locators and
 * role references in dictionaries keyed by sequential ids. It also builds hash-keyed search
 * indexes over those ids. BuildPresentationLinkbaseObject then uses the indexes to find the root
 * elements of each link and recursively attach children along parent-child arcs, sorted by their
 * order attribute. All of this state lives in instance fields and is cleared before a repeated
 * read or on Dispose.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using TaxonomyReader.Helper;
using TaxonomyReader.Hash;
using TaxonomyReader.Model.XmlObject;

namespace TaxonomyReader.Controller
{
    /// <summary>
    /// Keeps the parsed linkbase state between FillMembers and the build step, so one instance
    /// serves one file path and reuses its collections across reads.
    /// </summary>
    internal class PresentationLinkbaseXmlReader : LinkbaseXmlReaderBase, IDisposable
    {
        #region Constants

        /// <summary>
        /// Only arcs whose arcrole matches this value exactly are followed as parent-child edges
        /// when children are attached.
        /// </summary>
        private const string ARC_ROLE_PARENT_CHILD_STRING = "http://www.xbrl.org/2003/arcrole/parent-child";
        /// <summary>
        /// A locator href is cut at the first occurrence of this character to get the schema path,
        /// for example "schema.xsd#elem" becomes "schema.xsd".
        /// </summary>
        private const string SHARP_STRING                  = "#";

        #endregion

        #region Members

        /// <summary>
        /// False until the first read; any later read must clear the collections first, or the
        /// entries of the earlier read would remain alongside the new ones.
        /// </summary>
        private bool _needReInit;

        /// <summary>
        /// Id of the most recently opened presentation link; locators and arcs parsed after it are
        /// stamped with this id as their owner.
        /// </summary>
        private int _currentPresentationLink_Id;

        /// <summary>
        /// Each dictionary is keyed by an id equal to its Count at insertion time, so ids run 0, 1,
        /// 2, … and stay unique until ReInitMembers clears them.
        /// </summary>
        private Dictionary<int, PresentationLink> _presentationLinks = new Dictionary<int, PresentationLink>();
        private Dictionary<int, PresentationArc> _presentationArcs = new Dictionary<int, PresentationArc>();
        private Dictionary<int, Locator>         _locators         = new Dictionary<int, Locator>();
        private Dictionary<int, RoleRef>         _roleRefs         = new Dictionary<int, RoleRef>();

        /// <summary>
        /// Search indexes mapping a hash of one or more fields to the ids that produced it; because
        /// different values can share a hash, every lookup rechecks the real fields of each
        /// candidate.
        /// </summary>
        private HashTable<int, List<int>> Keys_PresArcs_PresLinkId_From           = new HashTable<int, List<int>>();
        private HashTable<int, List<int>> Keys_PresArcs_PresLinkId_To             = new HashTable<int, List<int>>();
        private HashTable<int, List<int>> Keys_PresArcs_PresLinkId_From_ArcRole  = new HashTable<int, List<int>>();
        private HashTable<int, List<int>> Keys_PresArcs_PresLinkId                = new HashTable<int, List<int>>();
        private HashTable<int, List<int>> Keys_Locs_PresLinkId_Lable              = new HashTable<int, List<int>>();
        private HashTable<int, List<int>> Keys_Locs_PresLinkId                    = new HashTable<int, List<int>>();
        private HashTable<int, List<int>> Keys_RoleRefs_RoleURI                   = new HashTable<int, List<int>>();

        /// <summary>
        /// Path of the linkbase file; its last backslash-separated segment becomes the Href of the
        /// result.
        /// </summary>
        private readonly string _presentationLinkPath = string.Empty;

        #endregion

        internal PresentationLinkbaseXmlReader(string presentationLinkPath)
        {
            // Null, empty or whitespace-only paths are all rejected here with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(presentationLinkPath))
            {
                throw new ArgumentNullException(nameof(presentationLinkPath));
            }

            _presentationLinkPath = presentationLinkPath;
        }


        #region Fill Members

        /// <summary>
        /// Resets state if a previous read happened, parses the file, then builds the result; the
        /// flag is set to true on both branches, so every call after the first clears the earlier
        /// data.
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


        #region Verification like XBRL

        /// <summary>
        /// Returns the first candidate whose RoleURI matches exactly, or null; the variable is
        /// nulled after each mismatch so a miss on the last candidate does not leak out as a
        /// result.
        /// </summary>
        private RoleRef FindRoleRef(List<int> roleRefIds, string roleURI)
        {
            RoleRef roleRef = null;

            for(int i = 0; i<roleRefIds.Count; i++)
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

        #endregion

        #region Build Representation Object Model

        /// <summary>
        /// Builds one PresentationLinkBO per link whose role is declared by a roleRef, or equals
        /// the default role, and fills each link with its root elements and their subtrees.
        /// </summary>
        private PresentationLinkbaseBO BuildPresentationLinkbaseObject()
        {
            PresentationLinkbaseBO presentationLinkbaseObject = new PresentationLinkbaseBO()
            {
                PresentationLinks = new List<PresentationLinkBO>()
            };

            // Splitting on backslash and taking the last part yields the file name, e.g.
            // "C:\tax\pre.xml" gives "pre.xml"; a path without backslashes is used whole.
            string[] sourcefolders = _presentationLinkPath.Split('\\');


            presentationLinkbaseObject.Href = sourcefolders[sourcefolders.Length - 1];

            if (_presentationLinks.Count > 0)
            {
                int id;

                PresentationLinkBO presentationLinkBO = null;
                PresentationLink presentationLink = null;
                RoleRef roleRef = null;
                List<string> rootLables = null;

                PresentationBO presentationBO = null;
                Locator locator = null;

                // Dictionary keys are visited in enumeration order.
                foreach (int presentationLink_Id in _presentationLinks.Keys)
                {
                    presentationLink = _presentationLinks[presentationLink_Id];

                    // The role is hashed to narrow the roleRef candidates, and FindRoleRef
                    // confirms the exact URI.
                    id = HashCodeGenerator.GetHashFromString(presentationLink.Role);
                    roleRef = FindRoleRef(GetFilteredIds(Keys_RoleRefs_RoleURI, id), presentationLink.Role);

                    // Links with an undeclared, non-default role are dropped entirely; for the
                    // default role without a roleRef, Href stays null.
                    if (roleRef != null || string.Equals(presentationLink.Role, ROLE_REF_DEFAULT_STRING, StringComparison.Ordinal))
                    {
                        presentationLinkBO = new PresentationLinkBO()
                        {
                            ExtendedLinkRole = presentationLink.Role,
                            Href = roleRef?.Href,
                            Presentations = new List<PresentationBO>()
                        };

                        // All arcs of this link are scanned to find labels that appear as a From
                        // but never as a To, i.e. the tree roots.
                        id = HashCodeGenerator.GetHashFromInt(presentationLink_Id);
                        rootLables = FindLablesRootElements(presentationLink_Id, GetFilteredIds(Keys_PresArcs_PresLinkId, id));

                        if (rootLables.Count > 0)
                        {
                            for (int i = 0; i < rootLables.Count; i++)
                            {
                                string lable = rootLables[i];
                                // The locator for each root is looked up by link id plus label;
                                // roots with no matching locator are skipped silently.
                                id = HashCodeGenerator.GetHashFromComplex(presentationLink_Id, lable);
                                locator = FindLocator(GetFilteredIds(Keys_Locs_PresLinkId_Lable, id), presentationLink_Id, lable);

                                if (locator != null)
                                {
                                    // Root nodes get no order, weight or arc title because no arc
                                    // points to them; their preferred label role is the base-class
                                    // default.
                                    presentationBO = new PresentationBO()
                                    {
                                        Element_Label = lable,
                                        Href = GetHref(locator.Href),
                                        Element_Href_Schema_Path = locator.Href.Substring(0, locator.Href.IndexOf(SHARP_STRING)),
                                        Element_Title = locator.Title,
                                        PreferredLabelRole = _labelRoleToDescriptionString,
                                        Children = new List<PresentationBO>()
                                    };

                                    // Children are attached before the root is added, so each root
                                    // arrives at the link fully populated.
                                    FillPresentationChilds(presentationBO, presentationLink_Id);
                                    presentationLinkBO.Presentations.Add(presentationBO);                                    
                                }

                            }
                        }

                        // Links that pass the role check are added even when they have no roots,
                        // giving an empty Presentations list.
                        presentationLinkbaseObject.PresentationLinks.Add(presentationLinkBO);
                    }
                }
            }
            return presentationLinkbaseObject;
        }

        /// <summary>
        /// Recursively attaches the children of presentationBO within one link. Every locator in
        /// the link whose href ends with the node's Href is taken as an occurrence of that element.
        /// Each parent-child arc leaving such a locator's label adds a child node, which is then
        /// filled in turn.
        /// </summary>
        private void FillPresentationChilds(PresentationBO presentationBO, int presentationLinkId)
        {            
            int hashCode = HashCodeGenerator.GetHashFromInt(presentationLinkId);
            // Matching by href suffix rather than by label picks up every locator of the same
            // element, so arcs starting from any of them contribute children.
            List<Locator> locators = FindLocators_LikeHref(GetFilteredIds(Keys_Locs_PresLinkId, hashCode), presentationLinkId, presentationBO.Href);

            // Guards against a caller passing a node without a list; nodes built in this class
            // already have one.
            if (presentationBO.Children == null)
            {
                presentationBO.Children = new List<PresentationBO>();
            }

            if (locators.Count > 0)
            {
                Locator locator;
                List<PresentationArc> presentationArcs;
                
                for (int i = 0; i < locators.Count; i++)
                {
                    locator = locators[i];

                    // Candidates are narrowed by a hash of link id, From label and arcrole, then
                    // FindPresentationArcs rechecks all three fields.
                    hashCode = HashCodeGenerator.GetHashFromComplex(presentationLinkId, locator.Label, ARC_ROLE_PARENT_CHILD_STRING);
                    presentationArcs = FindPresentationArcs(GetFilteredIds(Keys_PresArcs_PresLinkId_From_ArcRole, hashCode), presentationLinkId, locator.Label, ARC_ROLE_PARENT_CHILD_STRING);
                    if (presentationArcs.Count > 0)
                    {
                        PresentationArc presentationArc;
                        PresentationBO  childPresentationBO;
                        for (int j = 0; j < presentationArcs.Count; j++)
                        {
                            presentationArc = presentationArcs[j];
                            // Arcs whose Use equals the base class's prohibit value are skipped,
                            // so they add no child.
                            if (!string.Equals(presentationArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                            {
                                // The arc's To label is resolved to a locator in the same link; an
                                // arc pointing to an unknown label adds nothing.
                                hashCode = HashCodeGenerator.GetHashFromComplex(presentationLinkId, presentationArc.To);
                                locator  = FindLocator(GetFilteredIds(Keys_Locs_PresLinkId_Lable, hashCode), presentationLinkId, presentationArc.To);

                                if (locator != null)
                                {
                                    childPresentationBO = new PresentationBO()
                                    {
                                        Element_Label = presentationArc.To,
                                        Href = GetHref(locator.Href),
                                        Element_Href_Schema_Path = locator.Href.Substring(0, locator.Href.IndexOf(SHARP_STRING)),
                                        Element_Title = locator.Title,
                                        Show = presentationArc.Weight,
                                        Title = presentationArc.Title,
                                        PreferredLabelRole = presentationArc.PreferredLabel,
                                        Children =  new List<PresentationBO>()
                                    };

                                    double order;
                                    // Order is read with the invariant culture first.
                                    if (!double.TryParse(presentationArc.Order, NumberStyles.Float, CultureInfo.InvariantCulture, out order))
                                    {
                                        // When the invariant parse fails, the order is retried
                                        // culture-sensitively with '.' replaced by ','. If both
                                        // parses fail, Order keeps its default value.
                                        if (double.TryParse(presentationArc.Order.Replace(".", ","), out order))
                                        {
                                            childPresentationBO.Order = order;
                                        }
                                    }
                                    else
                                    {
                                        childPresentationBO.Order = order;
                                    }


                                    // Arcs without a preferredLabel fall back to the same default
                                    // role used for roots.
                                    if (string.IsNullOrWhiteSpace(childPresentationBO.PreferredLabelRole))
                                    {
                                        childPresentationBO.PreferredLabelRole = _labelRoleToDescriptionString;
                                    }

                                    // Inserts before the first existing child with a strictly
                                    // greater Order, keeping the list ascending; equal orders keep
                                    // arrival order, e.g. orders 1, 2, 3 plus a new 2 put it at
                                    // index 2, after the old 2. With no children yet the loop does
                                    // not run and Add appends.
                                    int count = presentationBO.Children.Count;
                                    bool added = false;
                                    for (int k = 0; k < count; k++)
                                    {
                                        if(childPresentationBO.Order < presentationBO.Children[k].Order)
                                        {
                                            presentationBO.Children.Insert(k, childPresentationBO);
                                            added = true;
                                            break;
                                        }                                        
                                    }

                                    if(!added)
                                    {
                                        presentationBO.Children.Add(childPresentationBO);
                                    }
                                    
                                    // The child is placed in the list before recursing, so its own
                                    // subtree is built depth-first after its position is fixed.
                                    FillPresentationChilds(childPresentationBO, presentationLinkId);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters candidate locators to those owned by the given link whose href ends with the
        /// given string, compared ordinally; returns an empty list when none match.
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
        /// Returns all candidate arcs matching link id, From label and arcrole exactly, preserving
        /// the order of the ids list; empty if none match.
        /// </summary>
        private List<PresentationArc> FindPresentationArcs(List<int> presAcrsIds, int presentationLinkId, string from, string arcRole)
        {
            List<PresentationArc> presentationArcs = new List<PresentationArc>();
            PresentationArc presentationArc;

            for(int i = 0; i<presAcrsIds.Count; i++)
            {
                presentationArc = _presentationArcs[presAcrsIds[i]];

                if (presentationArc.PresentationLink_Id.Equals(presentationLinkId)
                                && string.Equals(presentationArc.From, from, StringComparison.Ordinal)
                                && string.Equals(presentationArc.ArcRole, arcRole, StringComparison.Ordinal))
                {
                    presentationArcs.Add(presentationArc);
                }
            }
            
            return presentationArcs;
        }

        /// <summary>
        /// Returns the first candidate in the given link with the exact label, or null; resetting
        /// to null after each miss keeps a final mismatch from being returned.
        /// </summary>
        private Locator FindLocator(List<int> locatorIds, int definitionLinkId, string lable)
        {
            Locator locator = null;

            for(int i = 0; i < locatorIds.Count; i++)
            {
                locator = _locators[locatorIds[i]];

                if (locator.Parent_Id.Equals(definitionLinkId) && string.Equals(locator.Label, lable, StringComparison.Ordinal))
                {
                    break;
                }
                locator = null;
            }

            return locator;
        }
        #endregion

        #region Fill Methods

        /// <summary>
        /// Streams the file once, keeping a stack of open element names so each link, arc, locator
        /// and roleRef is recorded only when its direct parent is the expected element. Child
        /// elements are dispatched while their parent is still on the stack, because an element is
        /// pushed only after its own handling.
        /// </summary>
        private void FillMembers()
        {
            Stack<string> stackTags = new Stack<string>();
            string parrent_Element = string.Empty;

            using (XmlTextReader reader = new XmlTextReader(_presentationLinkPath))
            {
                // With no resolver, the reader does not fetch external resources such as DTDs
                // referenced by the document.
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Local names are compared ignoring case, and parent names use EndsWith,
                        // so prefixed names such as "link:presentationLink" inside "link:linkbase"
                        // still match.
                        if (string.Equals(reader.LocalName, nameof(PresentationLink), StringComparison.OrdinalIgnoreCase))
                        {
                            parrent_Element = stackTags.Peek();

                            // Empty presentation link elements are not recorded, so no id is
                            // allocated for a link that cannot contain arcs or locators.
                            if (parrent_Element.EndsWith("linkbase", StringComparison.OrdinalIgnoreCase) && !reader.IsEmptyElement)
                            {
                                FillPresentationLinks(reader);
                            }
                        }
                        else if (string.Equals(reader.LocalName, nameof(PresentationArc), StringComparison.OrdinalIgnoreCase))
                        {
                            parrent_Element = stackTags.Peek();

                            // Arcs and locators are recorded only directly under a presentation
                            // link; their owner is whatever link id was set most recently.
                            if (parrent_Element.EndsWith(nameof(PresentationLink), StringComparison.OrdinalIgnoreCase))
                            {
                                FillPresentationArcs(reader);
                            }
                        }
                        else if (string.Equals(reader.LocalName, "loc", StringComparison.OrdinalIgnoreCase))
                        {
                            parrent_Element = stackTags.Peek();

                            if (parrent_Element.EndsWith(nameof(PresentationLink), StringComparison.OrdinalIgnoreCase))
                            {
                                FillLocators(reader);
                            }
                        }
                        else if (string.Equals(reader.LocalName, nameof(RoleRef), StringComparison.OrdinalIgnoreCase))
                        {
                            parrent_Element = stackTags.Peek();

                            if (parrent_Element.EndsWith("linkbase", StringComparison.OrdinalIgnoreCase))
                            {
                                FillRoleRefs(reader);
                            }
                        }

                        // The fill methods leave the reader on an attribute; moving back to the
                        // element makes Name and IsEmptyElement below refer to the element itself.
                        if (reader.NodeType != XmlNodeType.Element)
                        {
                            reader.MoveToElement();
                        }

                        // Only non-empty elements are pushed, since empty ones produce no
                        // EndElement that would pop them.
                        if (reader.MoveToContent() != XmlNodeType.EndElement && !reader.IsEmptyElement)
                        {
                            stackTags.Push(reader.Name);
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        // Pops only when the closing name equals the top of the stack, keeping
                        // pushes and pops paired by qualified name.
                        parrent_Element = stackTags.Peek();
                        if (string.Equals(reader.Name, parrent_Element, StringComparison.Ordinal))
                        {
                            stackTags.Pop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies roleURI, type and href by local name, ignoring case, so prefixed attributes such
        /// as "xlink:href" match; other attributes are ignored and missing ones leave the property
        /// at its default.
        /// </summary>
        private void FillRoleRefs(XmlTextReader reader)
        {   
            // The next id is the current count, which stays unique because entries are only ever
            // added until a full clear.
            int roleRef_Id = _roleRefs.Count;
            RoleRef roleRef = new RoleRef();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                if (string.Equals(reader.LocalName, "roleURI", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.RoleURI = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(RoleRef.Type), StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "href", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.Href = reader.Value;
                }
            }

            _roleRefs.Add(roleRef_Id, roleRef);
            SetRoleRefsSearchKeys(roleRef_Id, roleRef);
        }

        /// <summary>
        /// Indexes the roleRef id under the hash of its RoleURI, creating the list on first use and
        /// skipping an id already present.
        /// </summary>
        private void SetRoleRefsSearchKeys(int roleRefIndex, RoleRef roleRef)
        {
            int hash = HashCodeGenerator.GetHashFromString(roleRef.RoleURI);
            if (Keys_RoleRefs_RoleURI.TryGetValue(hash, out var usedKeys))
            {
                if (!usedKeys.Contains(roleRefIndex))
                {
                    usedKeys.Add(roleRefIndex);
                }
            }
            else
            {
                Keys_RoleRefs_RoleURI.Add(hash, new List<int>() { roleRefIndex });
            }

        }

        /// <summary>
        /// Reads the locator's type, href, label and title attributes by local name, ignoring case,
        /// and stamps it with the current link id.
        /// </summary>
        private void FillLocators(XmlTextReader reader)
        {

            int locator_Id = _locators.Count;
            Locator locator = new Locator();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                if (string.Equals(reader.LocalName, nameof(locator.Type), StringComparison.OrdinalIgnoreCase))
                {
                    locator.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(locator.Href), StringComparison.OrdinalIgnoreCase))
                {
                    locator.Href = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(locator.Label), StringComparison.OrdinalIgnoreCase))
                {
                    locator.Label = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(locator.Title), StringComparison.OrdinalIgnoreCase))
                {
                    locator.Title = reader.Value;
                }
            }

            // The owner is the link opened most recently in document order, which is the enclosing
            // link because locators are filled only directly under one.
            locator.Parent_Id = _currentPresentationLink_Id;
            _locators.Add(locator_Id, locator);
            SetLocatorsSearchKeys(locator_Id, locator, _currentPresentationLink_Id);
        }

        /// <summary>
        /// Adds the locator id to two indexes: by link id plus label, for resolving arc endpoints,
        /// and by link id alone, for the href-suffix scan in FillPresentationChilds.
        /// </summary>
        private void SetLocatorsSearchKeys(int locatorIndex, Locator locator, int presentationLink_Id)
        {
            int hash = HashCodeGenerator.GetHashFromComplex(presentationLink_Id, locator.Label);
            if (Keys_Locs_PresLinkId_Lable.TryGetValue(hash, out var usedKeys))
            {
                if (!usedKeys.Contains(locatorIndex))
                {
                    usedKeys.Add(locatorIndex);
                }
            }
            else
            {
                Keys_Locs_PresLinkId_Lable.Add(hash, new List<int>() { locatorIndex });
            }

            usedKeys = null;
            hash = HashCodeGenerator.GetHashFromInt(presentationLink_Id);            
            if (Keys_Locs_PresLinkId.TryGetValue(hash, out usedKeys))
            {
                if (!usedKeys.Contains(locatorIndex))
                {
                    usedKeys.Add(locatorIndex);
                }
            }
            else
            {
                Keys_Locs_PresLinkId.Add(hash, new List<int>() { locatorIndex });
            }
        }

        /// <summary>
        /// Reads all known arc attributes by local name, ignoring case; order, weight and priority
        /// are kept as raw strings, with order parsed only when the tree is built.
        /// </summary>
        private void FillPresentationArcs(XmlTextReader reader)
        {
            int presentationArc_Id = _presentationArcs.Count;
            PresentationArc presentationArc = new PresentationArc();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                if (string.Equals(reader.LocalName, nameof(presentationArc.Type), StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(presentationArc.ArcRole), StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.ArcRole = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(presentationArc.From), StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.From = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(presentationArc.To), StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.To = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(presentationArc.Order), StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Order = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(presentationArc.Use), StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Use = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(presentationArc.Weight), StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Weight = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(presentationArc.Title), StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Title = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(presentationArc.Priority), StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.Priority = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(presentationArc.PreferredLabel), StringComparison.OrdinalIgnoreCase))
                {
                    presentationArc.PreferredLabel = reader.Value;
                }
            }

            // As with locators, the arc belongs to the link opened most recently.
            presentationArc.PresentationLink_Id = _currentPresentationLink_Id;
            _presentationArcs.Add(presentationArc_Id, presentationArc);
            SetPresentationArcsSerachKeys(presentationArc_Id, presentationArc, _currentPresentationLink_Id);
        }

        /// <summary>
        /// Indexes the arc id four ways: by link and From, by link and To, by link, From and
        /// arcrole, and by link alone. The build step uses the To index to detect roots, the
        /// From-plus-arcrole index to find children, and the link-only index to list all arcs of a
        /// link.
        /// </summary>
        private void SetPresentationArcsSerachKeys(int presentationArcIndex, PresentationArc presentationArc, int presentationLink_Id)
        {
            int hash = HashCodeGenerator.GetHashFromComplex(presentationLink_Id, presentationArc.From);
            if (Keys_PresArcs_PresLinkId_From.TryGetValue(hash, out var usedKeys))
            {
                if (!usedKeys.Contains(presentationArcIndex))
                {
                    usedKeys.Add(presentationArcIndex);
                }
            }
            else
            {
                Keys_PresArcs_PresLinkId_From.Add(hash, new List<int>() { presentationArcIndex });
            }

            usedKeys = null;
            hash = HashCodeGenerator.GetHashFromComplex(presentationLink_Id, presentationArc.To);
            if (Keys_PresArcs_PresLinkId_To.TryGetValue(hash, out usedKeys))
            {
                if (!usedKeys.Contains(presentationArcIndex))
                {
                    usedKeys.Add(presentationArcIndex);
                }
            }
            else
            {
                Keys_PresArcs_PresLinkId_To.Add(hash, new List<int>() { presentationArcIndex });
            }

            usedKeys = null;
            hash = HashCodeGenerator.GetHashFromComplex(presentationLink_Id, presentationArc.From, presentationArc.ArcRole);
            if (Keys_PresArcs_PresLinkId_From_ArcRole.TryGetValue(hash, out usedKeys))
            {
                if (!usedKeys.Contains(presentationArcIndex))
                {
                    usedKeys.Add(presentationArcIndex);
                }
            }
            else
            {
                Keys_PresArcs_PresLinkId_From_ArcRole.Add(hash, new List<int>() { presentationArcIndex });
            }

            usedKeys = null;
            hash = HashCodeGenerator.GetHashFromInt(presentationLink_Id);
            if (Keys_PresArcs_PresLinkId.TryGetValue(hash, out usedKeys))
            {
                if (!usedKeys.Contains(presentationArcIndex))
                {
                    usedKeys.Add(presentationArcIndex);
                }
            }
            else
            {
                Keys_PresArcs_PresLinkId.Add(hash, new List<int>() { presentationArcIndex });
            }
        }

        /// <summary>
        /// Starts a new link: its id becomes the current id so that the arcs and locators that
        /// follow are attached to it.
        /// </summary>
        private void FillPresentationLinks(XmlTextReader reader)
        {
            // Because the id equals the count before insertion, the first link gets 0, matching
            // the reset value set by ReInitMembers.
            _currentPresentationLink_Id = _presentationLinks.Count;
            PresentationLink presentationLink = new PresentationLink();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                if (string.Equals(reader.LocalName, nameof(PresentationLink.Type), StringComparison.OrdinalIgnoreCase))
                {
                    presentationLink.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, nameof(presentationLink.Role), StringComparison.OrdinalIgnoreCase))
                {
                    presentationLink.Role = reader.Value;
                }
            }

            // Only type and role are kept; the role later decides whether the link appears in the
            // output at all.
            _presentationLinks.Add(_currentPresentationLink_Id, presentationLink);
        }

        /// <summary>
        /// Returns the first candidate arc in the link whose To equals the given label, or null;
        /// FindLablesRootElements uses it only as an existence test.
        /// </summary>
        private PresentationArc FindPresentationArc(List<int> presArcIds, int presentationLinkId, string to)
        {
            PresentationArc presentationArc = null;

            for (int i = 0; i < presArcIds.Count; i++)
            {
                presentationArc = _presentationArcs[presArcIds[i]];

                if (presentationArc.PresentationLink_Id.Equals(presentationLinkId) && string.Equals(presentationArc.To, to, StringComparison.Ordinal))
                {
                    break;
                }
                presentationArc = null;
            }

            return presentationArc;
        }

        /// <summary>
        /// Collects, once each, every From label in the link that no arc in the same link points to
        /// with its To. For arcs A→B and B→C the result is just A. The order follows the order of
        /// the arc ids list.
        /// </summary>
        private List<string> FindLablesRootElements(int presentationLinkId, List<int> presArcIds)
        {
            List<string> lables = new List<string>();
            PresentationArc presentationArc = null;

            int id;
            for (int i = 0; i < presArcIds.Count; i++)
            {
                presentationArc = _presentationArcs[presArcIds[i]];

                id = HashCodeGenerator.GetHashFromComplex(presentationLinkId, presentationArc.From);

                // Any arc role counts here, so a label that is the target of any arc in the link
                // is not treated as a root.
                if (FindPresentationArc(GetFilteredIds(Keys_PresArcs_PresLinkId_To, id), presentationLinkId, presentationArc.From) == null)
                {
                    // Ordinal duplicate check keeps a root that starts several arcs from appearing
                    // more than once.
                    if (!lables.Exists((string lb) => string.Equals(lb, presentationArc.From, StringComparison.Ordinal)))
                    {
                        lables.Add(presentationArc.From);
                    }
                }
            }

            return lables;
            
        }

        #endregion

        #region Dispose Method
        /// <summary>
        /// Clears all parsed data and indexes; the path is kept, so the instance can still read
        /// again afterwards.
        /// </summary>
        public void Dispose()
        {
            ReInitMembers();
        }
        #endregion

        /// <summary>
        /// Empties every dictionary and index and resets the link id and the reinit flag, returning
        /// the instance to its freshly constructed state apart from the path.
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

            // Resetting to 0 matters only as a starting value, since FillPresentationLinks sets it
            // from the link count before any arc or locator is stamped.
            _currentPresentationLink_Id = 0;
            _needReInit = false;
        }
    }
}
