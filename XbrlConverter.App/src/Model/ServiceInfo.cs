/*
 * A plain Serializable record holding a name, a message type, a list of FileItem entries, and a
 * report date kept as a string rather than a DateTime. Every property can be set freely.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;

using System.Security.Permissions;
using XbrlConverter.Services;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace XbrlConverter.Model
{
    [Serializable]
    public class ServiceInfo
    {
        #region Properties

        public string Name { get; set; }

        public string Type_Message { get; set; }

        public List<FileItem> Files { get; set; }

        public string ReportDate { get; set; }

        #endregion Properties
    }
}
