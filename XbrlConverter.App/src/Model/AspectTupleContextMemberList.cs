/*
 * Wraps an ordered list of AspectTupleContextMember so that two lists compare by their contents,
 * position by position, which lets them serve as value-based keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.Model
{
    class AspectTupleContextMemberList
    {
        /// <summary>
        /// Keeps the caller's list by reference, so changing that list afterwards changes the
        /// results of Equals and GetHashCode.
        /// </summary>
        public AspectTupleContextMemberList(List<AspectTupleContextMember> aspectList)
        {
            this.aspectList = aspectList;
        }

        List<AspectTupleContextMember> aspectList;

        internal List<AspectTupleContextMember> AspectList { get { return this.aspectList; } }

        /// <summary>
        /// Hash codes are compared first as a quick reject. Lists with equal hashes must then match
        /// element by element at the same positions, so the same members in another order are
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;
            if (obj == null)
                return false;
            if (obj.GetHashCode() != this.GetHashCode())
                return false;
            AspectTupleContextMemberList othruCtxList = obj as AspectTupleContextMemberList;
            if (othruCtxList != null)
            {
                if (othruCtxList.AspectList.Count != this.AspectList.Count)
                    return false;
                for (int i = 0; i < this.AspectList.Count; i++)
                {
                    if (!othruCtxList.AspectList[i].Equals(this.AspectList[i]))
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// An order-sensitive hash seeded with 7. For element hashes 1 then 2 it gives
        /// (7*31+1)*31+2 = 6760, and an empty list gives 7. Overflow wraps unless the build enables
        /// checked arithmetic.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 7;
            for (int i = 0; i < this.AspectList.Count; i++)
            {
                hash = hash * 31 + this.AspectList[i].GetHashCode();
            }
            return hash;
        }

    }
}
