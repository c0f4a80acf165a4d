/*
 * Holds an ordered list of header values that a nested builder assembles, and gives it value
 * equality, hashing and an arrow-joined text form. Callers take a fresh builder from Builder,
 * append headers in order with AddTableHeader and call Build. Equality then compares position by
 * position, so header chains built from equal items in the same order are equal and hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace XBRLConverter.Model.Xlsx
{
    public class TableHeaders<T>
    {
        private List<T> list;
        public static TableHeadersBuilder Builder
        {
            get
            {
                return new TableHeadersBuilder();
            }
        }
        /// <summary>
        /// Returns a copy, so callers cannot change the stored headers or their order through it.
        /// </summary>
        public List<T> List
        {
            get
            {
                return new List<T>(list);
            }
        }
        private TableHeaders(List<T> list)
        {
            this.list = list;
        }
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;
            if (obj == this) // If the objects are reference equal
                return true;
            var tableHeaders = obj as TableHeaders<T>;
            if (tableHeaders == null)
                return false;
            //Hash code comparison to prevent iterating through the whole list
            if (tableHeaders.GetHashCode() != GetHashCode())
                return false;
            if (tableHeaders.list.Count != this.list.Count)
                return false;
            for (int i = 0; i < this.list.Count; i++)
            {
                if (tableHeaders.list[i] == null)
                {
                    if (this.list[i] != null)
                        return false;
                    continue;
                }
                else if (!tableHeaders.list[i].Equals(this.list[i]))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Adds 31 times each item's hash to a start value of 31, with 1 used for nulls; for items
        /// hashing to 2 and 5 that gives 31 + 62 + 155 = 248. The sum ignores order, so the same
        /// items in a different order collide, and Equals must still compare positions.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 31;

            foreach (var item in list)
            {
                int itemHashCode = 1;
                if (item != null)
                    itemHashCode = item.GetHashCode();
                result += 31 * itemHashCode;
            }

            return result;
        }
        /// <summary>
        /// Joins the non-null items with "-&gt;" and cuts off the trailing arrow, so ["A", null,
        /// "B"] gives "A-&gt;B"; an empty or all-null list gives an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.list.Count; i++)
            {
                if (this.list[i] != null)
                {
                    sb.Append(this.list[i]?.ToString());
                    sb.Append("->");
                }
            }
            if (sb.Length > 0)
                return sb.ToString(0, sb.Length - 2);
            return "";
        }
        public class TableHeadersBuilder
        {
            private List<T> list = new List<T>();
            public TableHeadersBuilder AddTableHeader(T th)
            {
                list.Add(th);
                return this;
            }
            /// <summary>
            /// The new instance keeps this builder's own list rather than a copy, so headers added
            /// to the builder after Build also appear in it.
            /// </summary>
            public TableHeaders<T> Build()
            {
                return new TableHeaders<T>(list);
            }

        }
    }
}
