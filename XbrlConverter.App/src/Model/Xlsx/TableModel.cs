/*
 * PeriodLevel holds a start and end date and formats them as a yyyy-MM-dd range label.
 * XbrlReportRole forwards a label and role to TableModel's constructor.
 */
using System;

namespace XbrlConverter.Model.Xlsx
{
    public class PeriodLevel
    {
        public DateTime PeriodStart { get; set; }
        public DateTime PeriodEnd { get; set; }

        public string Label => $"{PeriodStart:yyyy-MM-dd} - {PeriodEnd:yyyy-MM-dd}";
    }

    public class XbrlReportRole : TableModel
    {
        public XbrlReportRole(string label, string role) : base(label, role)
        {
        }
    }
}
