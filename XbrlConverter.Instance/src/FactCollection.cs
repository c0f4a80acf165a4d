using System;
using System.Collections.Generic;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// The facts of an instance. NewUnitAdded is raised with the measure of a fact that is added
    /// with a measure the instance has no unit for, so the owner can supply that unit.
    /// </summary>
    public class FactCollection : List<Fact>
    {
        public event Action<string> NewUnitAdded;

        internal void OnNewUnitAdded(string measure)
        {
            NewUnitAdded?.Invoke(measure);
        }
    }
}
