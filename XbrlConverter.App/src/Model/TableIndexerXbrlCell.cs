/*
 * Serves as the dictionary key for TableIndexerLight and combines a concept QName, a dimensional
 * context, a begin date and an end date. Null dates are stored as DateTime.MinValue, so a key
 * built with null dates equals one built with explicit MinValue dates. Equals and GetHashCode
 * cover all four fields. The context part relies on TableIndexerXbrlContext's member-based
 * equality and precomputed hash.
 */
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.Model
{
    public class TableIndexerXbrlCell
    {
        private System.Xml.XmlQualifiedName conceptQname;
        private TableIndexerXbrlContext context;
        private DateTime dateBegin;
        private DateTime dateEnd;
        public TableIndexerXbrlCell(System.Xml.XmlQualifiedName conceptQname, TableIndexerXbrlContext context, DateTime? dateBegin = default, DateTime? dateEnd = default)
        {
            // Concept and context are required; a null for either throws ArgumentNullException.
            this.conceptQname = conceptQname ?? throw new System.ArgumentNullException(nameof(conceptQname));
            this.context = context ?? throw new System.ArgumentNullException(nameof(context));
            this.dateBegin = dateBegin ?? DateTime.MinValue;
            this.dateEnd = dateEnd ?? DateTime.MinValue;
        }

        public System.Xml.XmlQualifiedName ConceptQname { get => conceptQname; }
        public TableIndexerXbrlContext Context { get => context; }

        public override bool Equals(object obj)
        {
            var other = obj as TableIndexerXbrlCell;
            // The dates are compared first, then the concept, then the context, whose member match
            // is the most expensive check.
            return other is not null &&
                   global::System.Collections.Generic.EqualityComparer<DateTime>.Default.Equals(this.dateBegin, other.dateBegin) &&
                   global::System.Collections.Generic.EqualityComparer<DateTime>.Default.Equals(this.dateEnd, other.dateEnd) &&
                   global::System.Collections.Generic.EqualityComparer<System.Xml.XmlQualifiedName>.Default.Equals(this.conceptQname, other.conceptQname) &&
                   this.context.Equals(other.context);
        }

        public override int GetHashCode()
        {
            var hashCode = 2085579171;
            hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<System.Xml.XmlQualifiedName>.Default.GetHashCode(this.conceptQname);
            hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<DateTime>.Default.GetHashCode(this.dateBegin);
            hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<DateTime>.Default.GetHashCode(this.dateEnd);
            // The default comparer calls the context's overridden GetHashCode, so the precomputed,
            // order-independent member hash feeds into this value.
            hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<TableIndexerXbrlContext>.Default.GetHashCode(this.context);
            return hashCode;
        }
    }
}
