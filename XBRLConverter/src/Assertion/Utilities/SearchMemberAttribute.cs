/*
 * Marks a class with the name of the property that StringNameLookupCollection reads as its string
 * key. Only one is allowed per class, and derived classes do not inherit it.
 */
using System;

namespace XBRLConverter.Assertion.Utilities
{
    [AttributeUsageAttribute(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class SearchMemberAttribute : Attribute 
    {
        private readonly string searchMemberName;

        public SearchMemberAttribute(string searchMemberName)
        {
            this.searchMemberName = searchMemberName;
        }

        public string SearchMemberName
        {
            get { return searchMemberName; }
        }
    }
}
