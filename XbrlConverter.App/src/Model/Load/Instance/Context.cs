using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XbrlConverter.Model.Load.Instance
{
    /// <summary>
    /// A context as read from the source. Two contexts are equal when entity, period and
    /// dimension members are equal; the id is not compared, so duplicates under other ids are found.
    /// </summary>
    public class Context
    {
        public string Id { get; set; }

        public Entity Entity { get; set; }

        public Period Period { get; set; } = new Period();

        public Scenario Scenario { get; set; }

        /// <summary>
        /// Set while reading when the element could not be parsed.
        /// </summary>
        public bool Invalid { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Context c && Equals(Entity?.Identifier?.Scheme, c.Entity?.Identifier?.Scheme)
                && Equals(Entity?.Identifier?.Value, c.Entity?.Identifier?.Value)
                && Equals(Period, c.Period)
                && Equals(Entity?.Segment?.DimensionMembers, c.Entity?.Segment?.DimensionMembers)
                && Equals(Scenario?.DimensionMembers, c.Scenario?.DimensionMembers);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Entity?.Identifier?.Value, Period, Entity?.Segment?.DimensionMembers, Scenario?.DimensionMembers);
        }
    }

    public class Entity
    {
        public Identifier Identifier { get; set; }

        public Segment Segment { get; set; }
    }

    public class Identifier
    {
        public string Scheme { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Instant is DateTime.MinValue for a duration period.
    /// </summary>
    public class Period
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public DateTime Instant { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Period p && StartDate == p.StartDate && EndDate == p.EndDate && Instant == p.Instant;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(StartDate, EndDate, Instant);
        }
    }

    public class Scenario
    {
        public DimensionMembers DimensionMembers { get; } = new DimensionMembers();

        public void AddDimensionMember(DimensionMember member)
        {
            DimensionMembers.Members.Add(member);
        }
    }

    public class Segment : Scenario
    {
    }

    /// <summary>
    /// Equal when the same members are present, in any order.
    /// </summary>
    public class DimensionMembers
    {
        public List<DimensionMember> Members { get; } = new List<DimensionMember>();

        public override bool Equals(object obj)
        {
            return obj is DimensionMembers d && Members.Count == d.Members.Count && !Members.Except(d.Members).Any();
        }

        public override int GetHashCode()
        {
            return Members.Distinct().Aggregate(0, (hash, member) => hash ^ member.GetHashCode());
        }
    }

    public abstract class DimensionMember
    {
        public XmlQualifiedName Dimension { get; set; }
    }

    public class ExplicitMember : DimensionMember
    {
        public ExplicitMember(XmlQualifiedName dimension, XmlQualifiedName value)
        {
            Dimension = dimension;
            Value = value;
        }

        public XmlQualifiedName Value { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ExplicitMember m && Equals(Dimension, m.Dimension) && Equals(Value, m.Value);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Dimension, Value);
        }
    }

    public class TypedMember : DimensionMember
    {
        public TypedMember(XmlQualifiedName dimension, XmlQualifiedName domain, string value)
        {
            Dimension = dimension;
            Domain = domain;
            Value = value;
        }

        public XmlQualifiedName Domain { get; set; }

        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            return obj is TypedMember m && Equals(Dimension, m.Dimension) && Equals(Domain, m.Domain) && Value == m.Value;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Dimension, Value);
        }
    }
}
