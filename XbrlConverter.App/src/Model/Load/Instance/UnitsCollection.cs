/*
 * Keeps units in insertion order and also groups them by id, so several units sharing an id are
 * held and looked up together; Add fills both views and Clear empties both.
 */
using System.Collections.Generic;

namespace XbrlConverter.Model.Load.Instance
{
    public class UnitsCollection
    {
        /// <summary>
        /// Dictionary keys cannot be null, so units without an id are grouped under this key.
        /// </summary>
        public const string NULL_UNIT_ID = "\0";
        private List<Unit> _units = new List<Unit>();
        public List<Unit> Units { get { return _units; } }
        private Dictionary<string, List<Unit>> _unitsById = new Dictionary<string, List<Unit>>();
        public Dictionary<string, List<Unit>> UnitsById { get { return _unitsById; } }

        /// <summary>
        /// Returns the unit it was given; a repeated id appends to the existing list instead of
        /// replacing it.
        /// </summary>
        public Unit Add(Unit unit)
        {
            Units.Add(unit);


            List<Unit> unitResult = null;
            string id = unit.Id ?? UnitsCollection.NULL_UNIT_ID;
            if (UnitsById.TryGetValue(id, out unitResult) == false)
            {
                unitResult = new List<Unit>();
                UnitsById.Add(id, unitResult);
            }
            unitResult.Add(unit);
            return unit;
        }
        public void Clear()
        {
            Units.Clear();
            // The loop enumerates a copy of the keys, so assigning through the indexer does not
            // invalidate the key enumeration.
            foreach (var key in new List<string>(UnitsById.Keys))
            {
                // Each per-id list is emptied first, so a caller still holding one sees it empty.
                UnitsById[key]?.Clear();
                UnitsById[key] = null;
            }
            UnitsById.Clear();
        }
    }
}
