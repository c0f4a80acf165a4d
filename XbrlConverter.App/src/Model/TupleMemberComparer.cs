/*
 * Compares TupleMember values so that two nulls are equal and a null never equals a non-null;
 * otherwise it defers to the members' own Equals, and a null hashes to 0.
 */
using System.Collections.Generic;

namespace XbrlConverter.Model {
	internal class TupleMemberComparer : IEqualityComparer<TupleMember> {
		public bool Equals(TupleMember x, TupleMember y) {
			if (ReferenceEquals(x, y)) {
				return true;
			}
			if (x == null || y == null) {
				return false;
			}
			return x.Equals((object)y);
		}

		public int GetHashCode(TupleMember tupleMember) {
			if (tupleMember == null) {
				return 0;
			}
			return tupleMember.GetHashCode();
		}
	}
}
