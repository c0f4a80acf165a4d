/*
 * Holds an ordered list of table headers that is filled through a nested builder and then
 * compared, hashed and printed as a whole. Callers take a fresh builder from Builder, add headers
 * in order with AddTableHeader and call Build; the built object hands out its headers only as a
 * copy.
 */
using System.Text;

namespace XbrlConverter.Model.Xlsx
{
    public class TableHeaders<T>
    {
        List<T> list;

        public static TableHeadersBuilder Builder
        {
            get { return new TableHeadersBuilder(); }
        }

        public List<T> List
        {
            get
            {
                // Returns a copy, so a caller that changes the list does not change this object's
                // headers or its hash.
                return new List<T>(list);
            }
        }

        TableHeaders(List<T> list)
        {
            this.list = list;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            if (obj == this) return true;
            TableHeaders<T>? ae = obj as TableHeaders<T>;
            if (ae == null) return false;
            // A hash mismatch rejects early, but the hash ignores order, so matching hashes still
            // need the ordered element-by-element check below.
            if (ae.GetHashCode() != this.GetHashCode())
                return false;

            if (ae.list.Count != list.Count)
                return false;

            for (int i = 0; i < list.Count; i++)
            {
                if (ae.list[i] == null)
                {
                    if (list[i] != null)
                        return false;
                }
                else if (!ae.list[i].Equals(list[i]))
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            int prime = 31;
            int result = prime;
            foreach (T t in list)
            {
                // Adds up the element hashes, with a null element counting as 1, so order does not
                // matter: hashes 2 and 5 give 31 + 62 + 155 = 248 either way.
                result += 31 * (t == null ? 1 : t.GetHashCode());
            }
            return result;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                // Null headers are skipped, and the slice below drops the final "->", so ["A",
                // null, "B"] prints "A->B".
                if (list[i] != null)
                {
                    sb.Append(list[i]?.ToString());
                    sb.Append("->");
                }
            }
            if (sb.Length > 0)
                return sb.ToString(0, sb.Length - 2);
            else
                return "";
        }

        public class TableHeadersBuilder
        {
            List<T> list = new List<T>();

            public TableHeadersBuilder AddTableHeader(T th)
            {
                list.Add(th);
                return this;
            }

            public TableHeaders<T> Build()
            {
                return new TableHeaders<T>(list);
            }
        }
    }
}
