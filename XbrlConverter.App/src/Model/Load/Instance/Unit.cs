using System;

namespace XbrlConverter.Model.Load.Instance
{
    /// <summary>
    /// A unit as read from the source; two units with the same measure are equal whatever their ids.
    /// </summary>
    public class Unit
    {
        public string Id { get; set; }

        public string Measure { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Unit u && Measure == u.Measure;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Measure);
        }
    }

    /// <summary>
    /// A fact as read from the source: the concept name and namespace and the references as written.
    /// </summary>
    public class Fact
    {
        public string Id { get; set; }

        public string ElementName { get; set; }

        public string ElementUri { get; set; }

        public string ContextRef { get; set; }

        public string UnitRef { get; set; }

        public string Decimals { get; set; }

        public string Value { get; set; }
    }
}
