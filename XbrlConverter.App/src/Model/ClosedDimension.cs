/*
 * Models closed dimensions and their members, each identified by an XML qualified name and a
 * target role. A dimension looks up its members by qualified name through a dictionary built on
 * first use. ClosedDimensionKey pairs a dimension name with a role and has value equality, so it
 * can key dictionaries or sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XbrlConverter.Model
{
    public class ClosedDimension
    {
        /// <summary>
        /// Built once on the first GetMember call, so members added to the list afterwards are not
        /// found by lookup.
        /// </summary>
        private Dictionary<XmlQualifiedName, ClosedDimensionMember> memDict;
        public ClosedDimension(XmlQualifiedName dimQname, string targetRole, string displayName, string id, IList<ClosedDimensionMember> members)
        {
            DimQname = dimQname;
            TargetRole = targetRole;
            DisplayName = displayName;
            Id = id;
            Members = members;
        }
        public XmlQualifiedName DimQname { get; private set; }

        public string Id { get; private set; }
        public string TargetRole { get; private set; }
        public string DisplayName { get; private set; }
        public IList<ClosedDimensionMember> Members { get; private set; } = new List<ClosedDimensionMember>();
        public ClosedDimensionMember GetMember(XmlQualifiedName qname)
        {
            if (memDict == null)
            {
                // ToDictionary throws if two members share the same qualified name.
                memDict = Members.ToDictionary(p => p.MemQname, p => p);
            }

            // An unknown name yields null rather than an exception.
            if (memDict.TryGetValue(qname, out ClosedDimensionMember memb))
            {
                return memb;
            }
            return null;
        }
    }
    public class ClosedDimensionKey
    {
        public ClosedDimensionKey(XmlQualifiedName dimQname, string targetRole)
        {
            DimQname = dimQname;
            TargetRole = targetRole;
        }
        public XmlQualifiedName DimQname { get; private set; }
        public string TargetRole { get; private set; }
        public override bool Equals(object obj)
        {
            // Both parts must match; the role is compared as an ordinal string, so two null roles
            // are equal.
            return obj is ClosedDimensionKey key &&
                   EqualityComparer<XmlQualifiedName>.Default.Equals(DimQname, key.DimQname) &&
                   TargetRole == key.TargetRole;
        }

        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares, so equal keys hash alike.
            return HashCode.Combine(DimQname, TargetRole);
        }
    }
    /// <summary>
    /// One member of a closed dimension, with its own target role, display name and id.
    /// </summary>
    public class ClosedDimensionMember
    {
        public ClosedDimensionMember(XmlQualifiedName memQname, string targetRole, string displayName, string id)
        {
            MemQname = memQname;
            TargetRole = targetRole;
            DisplayName = displayName;
            Id = id;
        }
        public XmlQualifiedName MemQname { get; private set; }
        public string Id { get; private set; }
        public string TargetRole { get; private set; }
        public string DisplayName { get; private set; }
    }
}
