/*
 * Settable holder for a package's NFOType, period end and OGRN.
 */
using System;

namespace XbrlConverter.Services
{
    public class PackageParameters
    {
        public string NFOType { get; set; }
        public DateTime PeriodEnd { get; set; }
        public string OGRN { get; set; }
    }
}
