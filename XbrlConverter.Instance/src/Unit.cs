namespace XbrlConverter.Instance
{
    /// <summary>
    /// An xbrli:unit. Measure holds the measure as written in the instance, e.g. "iso4217:RUB";
    /// a divide unit is held as "numerator/denominator", e.g. "iso4217:RUB/xbrli:shares".
    /// Equality is by measure only, as units are compared in XBRL; the id is ignored.
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// For XmlSerializer (package files and the list of units).
        /// </summary>
        public Unit()
        {
        }

        public Unit(string id, string measure)
        {
            Id = id;
            Measure = measure;
        }

        public string Id { get; set; }

        public string Measure { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Unit unit && Measure == unit.Measure;
        }

        public override int GetHashCode()
        {
            return Measure == null ? 0 : Measure.GetHashCode();
        }

        public override string ToString()
        {
            return Measure;
        }
    }
}
