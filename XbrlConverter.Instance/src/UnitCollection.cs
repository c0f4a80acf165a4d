using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// The units of an instance, also reachable by their measure.
    /// </summary>
    public class UnitCollection : List<Unit>
    {
        public bool Contains(string measure)
        {
            return this.Any(u => u.Measure == measure);
        }

        public Unit this[string measure] => this.FirstOrDefault(u => u.Measure == measure);
    }
}
