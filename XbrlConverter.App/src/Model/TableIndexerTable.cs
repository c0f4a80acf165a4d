/*
 * Holds one table where an indexed cell appears: its role, its label and an optional ordered list
 * of z-header labels, created through the nested Builder. Equality and hashing use only the role
 * and the z-headers. HashSet entries therefore collapse when the same role and z-header
 * combination is recorded twice, even under different labels.
 */
namespace XbrlConverter.Model
{
    public class TableIndexerTable
    {
        private string role;
        private string name;
        private System.Collections.Generic.IList<string> zHeaders;
        private TableIndexerTable(string role, string name, System.Collections.Generic.IList<string> zHeaders) 
        { 
            // Role and name must be non-null. A null zHeaders list stands for a table without a z
            // axis.
            this.role = role ?? throw new System.ArgumentNullException(nameof(role)); 
            this.name = name ?? throw new System.ArgumentNullException(nameof(name));
            this.zHeaders = zHeaders; 
        }
        public string Role { get => this.role; }
        public string Name { get => this.name; }
        /// <summary>
        /// Returns a fresh copy each time, so callers cannot change the stored list; null stays
        /// null.
        /// </summary>
        public System.Collections.Generic.IList<string> ZHeaders
        {
            get
            {
                if (this.zHeaders != null)
                    return new System.Collections.Generic.List<string>(this.zHeaders);
                return null;
            }
        }
        public override bool Equals(object obj)
        {
            var other = obj as TableIndexerTable;
            // Two null lists match by reference. Otherwise the comparison is ordered, so ["A","B"]
            // and ["B","A"] are different tables. The name is not compared.
            return other is not null &&
                   this.role == other.role &&
                   (this.zHeaders == other.zHeaders ||
                    (this.zHeaders is not null && other.zHeaders is not null && this.zHeaders.SequenceEqual(other.zHeaders)));
        }
        public override int GetHashCode()
        {
            // Mixes the role, then each z-header label in order, which keeps the hash consistent
            // with Equals ignoring the name.
            var hashCode = 5201074;
            hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.role);
            if (this.zHeaders is not null)
            {
                foreach (var z in this.zHeaders)
                    hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(z);
            }
            return hashCode;
        }
        public class Builder
        {
            #region properties
            private string role;
            private string name;
            /// <summary>
            /// Stays null until AddZHeader is first called, so a builder with no z-headers produces
            /// a table with a null list.
            /// </summary>
            private System.Collections.Generic.List<string> zHeaders;
            #endregion
            #region constructors
            private Builder(string role, string name) { 
                this.role = role; 
                this.name = name; 
            }
            #endregion
            public static Builder Create(string role, string name)
            {
                return new Builder(role, name);
            }
            public Builder AddZHeader(string zHeader)
            {
                if (this.zHeaders == null)
                    this.zHeaders = new System.Collections.Generic.List<string>();

                this.zHeaders.Add(zHeader);
                return this;
            }
            public TableIndexerTable Build()
            {
                // The builder's own list is handed over, so calling AddZHeader on the same builder
                // after Build also changes the list of the table already built.
                return new TableIndexerTable(this.role, this.name, this.zHeaders);
            }
        }
    }
}
