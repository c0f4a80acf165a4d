/*
 * Collects the problems found for one schema: text for invalid, failed-download and missing files,
 * plus a list of undefined labels.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader
{
    [Serializable]
    public class XsdError
    {
        public string FileInvalid { get; set; }
        public string FileDownloadFailed { get; set; }
        public string FileNotFound { get; set; }
        public List<string> UndefinedLabels { get; set; }
    }
}
