namespace XbrlConverter.Instance
{
    /// <summary>
    /// An xbrli:context. Two contexts are equal when entity, period and scenario are equal; the id
    /// is not compared, so an instance keeps one context for each distinct content.
    /// </summary>
    public class Context
    {
        public string Id { get; set; }

        public Entity Entity { get; set; }

        public Period Period { get; set; }

        public Scenario Scenario { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Context c && Equals(Entity, c.Entity) && Equals(Period, c.Period) && ScenarioSegment.AreEqual(Scenario, c.Scenario);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Entity, Period, ScenarioSegment.HashOf(Scenario));
        }
    }
}
