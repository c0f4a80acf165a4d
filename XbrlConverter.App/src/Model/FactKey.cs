/*
 * An immutable key of five strings (element URI, element name, value, context ID, unit ID) that
 * compares and hashes by value. Two keys built from the same five strings are interchangeable as
 * dictionary or set keys, so facts that share all five collapse onto one entry.
 */
using System.Collections.Generic;
using XbrlConverter.Model.Load.Instance;


namespace XbrlConverter.Model
{
    /// <summary>
    /// 複数fact間をマージするための、事実のキー
    /// </summary>
    public class FactKey
    {
        public FactKey(string elementURI, string elementName, string value, string contextId, string unitId)
        {
            ElementURI = elementURI;
            ElementName = elementName;
            Value = value;
            ContextId = contextId;
            UnitId = unitId;
        }

        public string ElementURI { get; }
        public string ElementName { get; }
        public string Value { get; }
        public string ContextId { get; }
        public string UnitId { get; }

        /// <summary>
        /// True only when obj is a FactKey and all five strings match exactly with ordinal,
        /// case-sensitive comparison; a null field equals only null. Null or any other type gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FactKey key &&
                   ElementURI == key.ElementURI &&
                   ElementName == key.ElementName &&
                   Value == key.Value &&
                   ContextId == key.ContextId &&
                   UnitId == key.UnitId;
        }

        /// <summary>
        /// Hashes the same five fields that Equals compares, so equal keys always hash equally.
        /// EqualityComparer gives 0 for a null field instead of throwing. In the default unchecked
        /// context the multiplications wrap on overflow rather than raising an exception.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1532433936;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ElementURI);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ElementName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Value);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ContextId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UnitId);
            return hashCode;
        }
    }
}
