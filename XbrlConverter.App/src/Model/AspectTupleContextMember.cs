/*
 * Holds one part of a fact's context, either a dimension with its explicit or typed member or a
 * period given as instant or start and end dates, tied to an aspect node. Equals and GetHashCode
 * both use all seven fields, so equal members hash alike and work as dictionary or set keys.
 * Fields stay mutable, so changing one after an instance is stored as a key breaks later lookups.
 */
using System;
using System.Collections.Generic;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model
{
    internal class AspectTupleContextMember : IEquatable<AspectTupleContextMember>
    {
        public AspectNode Aspect;

        public System.Xml.XmlQualifiedName    Dimension;
        public System.Xml.XmlQualifiedName    ExplicitMember;
        public string                         TypedMember;
        /// <summary>
        /// DateTime.MinValue marks an unset date, so two members with no period compare equal on
        /// all three dates.
        /// </summary>
        public DateTime DateInstant = DateTime.MinValue;
        public DateTime DateStart = DateTime.MinValue;
        public DateTime DateEnd = DateTime.MinValue;

        public override bool Equals(object? obj)
        {
            // The as cast gives null for any other type, and the typed overload returns false for
            // null.
            return Equals(obj as AspectTupleContextMember);
        }

        public bool Equals(AspectTupleContextMember? other)
        {
            return other != null &&
                   EqualityComparer<AspectNode>.Default.Equals(Aspect, other.Aspect)    &&
                   EqualityComparer<System.Xml.XmlQualifiedName>.Default.Equals(Dimension, other.Dimension) &&
                   EqualityComparer<System.Xml.XmlQualifiedName>.Default.Equals(ExplicitMember, other.ExplicitMember) &&
                   TypedMember  == other.TypedMember &&
                   DateInstant == other.DateInstant &&
                   DateStart  == other.DateStart &&
                   DateEnd == other.DateEnd;
        }
        
        public override int GetHashCode()
        {
            // Unchecked lets the multiplications wrap on overflow instead of throwing under a
            // checked build.
            unchecked
            {
                int hashCode = 32022707;
                hashCode = hashCode * -1521134295 + EqualityComparer<AspectNode>.Default.GetHashCode(Aspect);
                hashCode = hashCode * -1521134295 + EqualityComparer<System.Xml.XmlQualifiedName>.Default.GetHashCode(Dimension);
                hashCode = hashCode * -1521134295 + EqualityComparer<System.Xml.XmlQualifiedName>.Default.GetHashCode(ExplicitMember);
                // The default comparer hashes a null string to 0 rather than throwing.
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TypedMember);
                hashCode = hashCode * -1521134295 + DateInstant.GetHashCode();
                hashCode = hashCode * -1521134295 + DateStart.GetHashCode();
                hashCode = hashCode * -1521134295 + DateEnd.GetHashCode();
                return hashCode;
            }
        }
    }
}
