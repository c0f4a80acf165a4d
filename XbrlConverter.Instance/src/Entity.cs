namespace XbrlConverter.Instance
{
    /// <summary>
    /// The xbrli:entity of a context: its identifier and an optional segment.
    /// </summary>
    public class Entity
    {
        public Entity(string scheme, string identifier)
        {
            Identifier = new Identifier(scheme, identifier);
        }

        public Identifier Identifier { get; set; }

        public Segment Segment { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Entity e && Equals(Identifier, e.Identifier) && ScenarioSegment.AreEqual(Segment, e.Segment);
        }

        public override int GetHashCode()
        {
            return (Identifier == null ? 0 : Identifier.GetHashCode()) * 31 + ScenarioSegment.HashOf(Segment);
        }
    }

    /// <summary>
    /// The xbrli:identifier of an entity: the scheme and the identifier value.
    /// </summary>
    public class Identifier
    {
        public Identifier(string scheme, string value)
        {
            Scheme = scheme;
            Value = value;
        }

        public string Scheme { get; set; }

        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Identifier i && Scheme == i.Scheme && Value == i.Value;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Scheme, Value);
        }
    }
}
