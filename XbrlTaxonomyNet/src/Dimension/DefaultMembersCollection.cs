/*
 * Keeps at most one default member per dimension, keyed by the dimension's qualified name. Callers
 * register defaults with AddMember, then look one up or test a candidate member against it, and
 * Clear empties the map for reuse.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XbrlTaxonomyNet.Dimension;

public class DefaultMembersCollection
    {
        private Dictionary<XmlQualifiedName, XmlQualifiedName> _dictDefAxisToMember = new Dictionary<XmlQualifiedName, XmlQualifiedName>();

        public Dictionary<XmlQualifiedName, XmlQualifiedName> AxisToMember
        {
            get
            {
                return _dictDefAxisToMember;
            }
        }

        /// <summary>
        /// Returns null when the dimension has no registered default, because TryGetValue leaves
        /// the out value at its default.
        /// </summary>
        public XmlQualifiedName GetDefaultMember(XmlQualifiedName qname)
        {
            _dictDefAxisToMember.TryGetValue(qname, out XmlQualifiedName res);
            return res;
        }

        /// <summary>
        /// True only when a default exists and equals memberQname by XmlQualifiedName equality,
        /// which compares name and namespace.
        /// </summary>
        public bool CheckMember(XmlQualifiedName dimensionQname, XmlQualifiedName memberQname)
        {
            _dictDefAxisToMember.TryGetValue(dimensionQname, out XmlQualifiedName memQname);
            return memQname != null && memQname == memberQname;
        }

        /// <summary>
        /// Registering the same pair twice is accepted silently. Registering a different member for
        /// a dimension that already has one throws.
        /// </summary>
        public void AddMember(XmlQualifiedName dimensionQname, XmlQualifiedName memberQname)
        {
            var findMember = FindMember(dimensionQname, memberQname);

            if (!findMember) throw new Exception($"Повторное добавление элемента по умолчанию для {memberQname} оси {dimensionQname}  TooManyDefaultMembersError");
        }

        public void Clear()
        {
            this._dictDefAxisToMember.Clear();
        }



        /// <summary>
        /// When the dimension is new, adds the pair and returns true. Otherwise leaves the map
        /// unchanged and reports whether the stored member matches.
        /// </summary>
        private bool FindMember(XmlQualifiedName dimensionQname, XmlQualifiedName memberQname)
        {
            _dictDefAxisToMember.TryGetValue(dimensionQname, out XmlQualifiedName member);

            if (member == null)
            {
                this._dictDefAxisToMember.Add(dimensionQname, memberQname);
            }

            return member == null || member.Equals(memberQname);
        }
    }
