/*
 * Represents a set of dimension members whose equality and hash do not depend on member order; it
 * is used inside TableIndexerXbrlCell keys. The hash is computed once in the constructor from the
 * members sorted by dimension QName. Equals compares that hash and the member count, then checks
 * that each member here has a matching explicit or typed member in the other context. The Builder
 * adds members in any order and leaves the list null when none are added.
 */
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.Model
{
    public class TableIndexerXbrlContext
    {
        /// <summary>
        /// The builder's own list, held by reference.
        /// </summary>
        private System.Collections.Generic.List<DimensionMember> members;

        private int hashCode;
        private TableIndexerXbrlContext(System.Collections.Generic.List<DimensionMember> members)
        {
            this.members = members;
            this.hashCode = 0;
            if (members is not null)
            {
                // Sorting by dimension name makes the hash independent of insertion order: members
                // for dimensions X and Y give the same value whether added as X,Y or Y,X.
                // Unchecked arithmetic lets the multiply-add wrap around instead of throwing.
                foreach (var m in members.OrderBy(p => p.DimensionQname.ToString()))
                {
                    this.hashCode = unchecked(this.hashCode * 31 + m.DimensionQname.GetHashCode());
                    if (m is DimensionExplicitMember mem)
                        this.hashCode = unchecked(this.hashCode * 31 + mem.Qname.GetHashCode());
                    else if (m is DimensionTypedMember dtm)
                        this.hashCode = unchecked(this.hashCode * 31 + dtm.Name.GetHashCode());
                }
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as TableIndexerXbrlContext;

            if (other is { })
            {
                // Two contexts without members are equal before any hash check. A null list has
                // hash 0 and is unequal to any non-null list.
                if (other.members is null && this.members is null)
                    return true;

                // The hash comparison is a quick early exit; equal hashes still go through the
                // member match below.
                if (other.hashCode != this.hashCode)
                    return false;

                if (other.members == null && this.members is not null)
                    return false;

                if (other.members is not null && this.members is null)
                    return false;

                if (other.members?.Count != this.members?.Count)
                    return false;


                // Each member must find a partner of the same kind with the same dimension and the
                // same member QName or typed name. A member that is neither explicit nor typed
                // never causes a mismatch.
                return !this.members.Any(p =>
                {
                    if (p is DimensionExplicitMember pdem)
                    {
                        if (!other.members.Any(pp1 => {
                            if (pp1 is DimensionExplicitMember pdem1)
                                return pdem1.DimensionQname.Equals(p.DimensionQname) && pdem1.Qname.Equals(pdem.Qname);
                            return false;
                        }))
                            return true;
                    }
                    else if (p is DimensionTypedMember pdtm)
                    {
                        if (!other.members.Any(pp2 => {
                            if (pp2 is DimensionTypedMember dtm2)
                                return dtm2.DimensionQname.Equals(pdtm.DimensionQname) && dtm2.Name.Equals(pdtm.Name);
                            return false;
                        }))
                            return true;
                    }
                    return false;
                });
            }

            return false;
        }

        /// <summary>
        /// The value is fixed at construction and does not follow later changes to the member list.
        /// </summary>
        public override int GetHashCode()
        {
            return this.hashCode;
        }
        public class Builder
        {
            #region properties
            private System.Collections.Generic.List<DimensionMember> members;
            #endregion
            #region constructors
            private Builder()
            {
            }
            #endregion
            public static Builder Create()
            {
                return new Builder();
            }
            /// <summary>
            /// Members are appended without de-duplication, so adding the same member twice gives a
            /// count that differs from a context holding it once.
            /// </summary>
            public Builder AddDimensionMember(DimensionMember member)
            {
                if (this.members is null)
                    this.members = new System.Collections.Generic.List<DimensionMember>();

                this.members.Add(member);
                return this;
            }
            public TableIndexerXbrlContext Build()
            {
                return new TableIndexerXbrlContext(this.members);
            }
        }
    }
}
