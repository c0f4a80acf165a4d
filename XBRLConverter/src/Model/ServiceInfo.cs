/*
 * A serializable data record for a service message: name, message type, list of files and report
 * date as text.
 */
using System;
using System.Collections.Generic;

namespace XBRLConverter.Model
{
    [Serializable]
    public class ServiceInfo
    {
        public string Name { get; set; }
        public string Type_Message { get; set; }
        public List<FileItem> Files { get; set; }
        public string ReportDate { get; set; }
    }
}
