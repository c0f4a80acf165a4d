/*
 * Holds the table linkbase built for one role, together with that role's z-axis header
 * combinations, as two plain settable properties.
 */
using System.Collections.Generic;

namespace XbrlConverter.Model
{
    public class TableStaticModel
    {
        private TableLinkbase tab;
        private IList<AxisZHeaderCombination> zHeaders;

        public IList<AxisZHeaderCombination> ZHeaders
        {
            get => zHeaders;
            set => zHeaders = value;
        }


        public TableLinkbase Tab
        {
            get => tab;
            set => tab = value;
        }
    }
}
