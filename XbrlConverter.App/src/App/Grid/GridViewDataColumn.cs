/*
 * Abstract column base adding ValueIndex, the position in a row's values that a column shows, and
 * DataMemberBinding, another name for Binding.
 */
using Avalonia.Data;

namespace XbrlConverter.App.Grid
{
    public abstract class GridViewDataColumn : GridViewColumn
    {
        public int ValueIndex { get; set; }

        public IBinding DataMemberBinding
        {
            get { return Binding; }
            set { Binding = value; }
        }

        public IBinding Binding { get; set; }
        public string ObjectMemberBinding { get; set; }

        protected GridViewDataColumn()
        {
        }
    }
}
